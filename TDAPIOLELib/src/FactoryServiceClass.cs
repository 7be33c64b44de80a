/*
 * Declares a COM import class whose methods each ask the COM server for an entity factory tied to
 * a parent object. None of the methods has a managed body, so every call crosses into the server
 * through the runtime-callable wrapper. The class holds no fields, and each method works on its
 * own, handing back a late-bound reference that the caller keeps until its wrapper is released.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace TDAPIOLELib
{
    /// <summary>
    /// All factory methods share one shape: owner type and owner key pick the parent, and the
    /// factory comes back through an out parameter as IDispatch.
    /// </summary>
    [ComImport]
    [Guid("FFE9510B-3E30-4F08-B6F7-73F428A24D18")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public class FactoryServiceClass : FactoryService, IFactoryService, ICITFactoryService, ISOAFactoryService
    {
        /// <summary>
        /// OwnerKey is marshaled as a VARIANT, so its type must be one the server accepts for the
        /// given OwnerType. IsVirtualFather is passed through unchanged. The result is late-bound,
        /// so cast it to the expected factory interface before use.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateReqCoverageFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        /// <summary>
        /// Because the method is extern and marked InternalCall, the runtime routes the call to the
        /// COM object through the interface this method maps to. A failing HRESULT then surfaces as
        /// a COMException rather than as a return code.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateApplicationEntityFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        /// <summary>
        /// A boxed int passed as OwnerKey travels as a VT_I4 VARIANT, so a key of 42 reaches the
        /// server as the integer 42. A null OwnerKey arrives as VT_EMPTY.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateApplicationImpactFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        /// <summary>
        /// In COM interop the bool parameter is marshaled as a VARIANT_BOOL, so true reaches the
        /// server as -1 and false as 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateChangeEntityFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        /// <summary>
        /// Because ppFactory is an out parameter, the caller's variable is overwritten on return,
        /// and any value stored in it before the call is never sent to the server.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateApplicationConfigurationFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        /// <summary>
        /// The returned object is a runtime-callable wrapper. Casting it to a factory interface
        /// performs QueryInterface, and an interface the object does not support throws
        /// InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateApplicationComponentFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateApplicationClientFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        /// <summary>
        /// Each returned factory holds a COM reference until its wrapper is collected or released
        /// with Marshal.ReleaseComObject, so the server-side object lives at least that long.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateApplicationFieldMappingFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateApplicationFieldValueMappingFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateApplicationSyncEntityFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        /// <summary>
        /// Same calling shape as the other factory methods. The class implements several
        /// factory-service interfaces, so these methods can be reached through any of them.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateServiceFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        /// <summary>
        /// OwnerType is not checked on the managed side, so an unsupported value is rejected, if at
        /// all, only by the server during the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateServiceFolderFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateServiceGroupFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateWsdlOperationFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        /// <summary>
        /// OwnerKey is typed as object, so any value compiles. A key whose VARIANT type does not
        /// suit the given OwnerType fails inside the call, not at build time.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateWsdlOperationParamFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateServiceChangeFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateServiceDependencyFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateWsdlOperationDependencyFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        /// <summary>
        /// The IDispatch marshaling of ppFactory means the result can also be used late-bound
        /// through dynamic, without first casting it to an interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateServiceAspectFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        /// <summary>
        /// Policy factories follow the same owner-type and owner-key contract as the service
        /// factories above.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreatePolicyRuleFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
        /// <summary>
        /// Like every method here, this one returns void, so the factory is reachable only through
        /// ppFactory, which is null if the server hands back no object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreatePolicyAlertFactory([In] int OwnerType, [In][MarshalAs(UnmanagedType.Struct)] object OwnerKey, [In] bool IsVirtualFather, [MarshalAs(UnmanagedType.IDispatch)] out object ppFactory);
    }
}
