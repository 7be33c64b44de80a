/*
 * Wraps a hidden COM factory coclass whose extern stubs all forward to the native object. Filters
 * go in as BSTRs, lists come back as List interfaces, and items come back as IDispatch objects.
 */
namespace TDAPIOLELib
{
   using System.Runtime.CompilerServices;
   using System.Runtime.InteropServices;

   /// <summary>
   /// FHidden hides the type from browsers. FCanCreate is not set, so the coclass is not marked
   /// creatable.
   /// </summary>
   [ComImport, TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None), Guid("16A2B8AA-C43F-4B5C-B0D5-C623A7F5774C")]
   public class WsdlOperationParamFactoryClass : IBaseFactory, WsdlOperationParamFactory, _IBaseFactory, IBaseFactory2
   {
      
      [return: MarshalAs(UnmanagedType.Interface)]
      [DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern List NewList([MarshalAs(UnmanagedType.BStr)]  string Filter);
      /// <summary>
      /// ItemData crosses as a VARIANT, and the result is an IDispatch pointer typed as object that
      /// the caller casts.
      /// </summary>
      [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.IDispatch)]
      public virtual extern object AddItem([MarshalAs(UnmanagedType.Struct)]  object ItemData);
      [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void RemoveItem([MarshalAs(UnmanagedType.Struct)]  object ItemKey);
      /// <summary>
      /// The get and set accessors share DispId 7 and SpecialName, so they form one short-valued
      /// property indexed by FieldName.
      /// </summary>
      [DispId(7), MethodImpl(MethodImplOptions.InternalCall), SpecialName]
      public virtual extern short get_FetchLevel([In, MarshalAs(UnmanagedType.BStr)]  string FieldName);
      [DispId(7), MethodImpl(MethodImplOptions.InternalCall), SpecialName]
      public virtual extern void set_FetchLevel([In, MarshalAs(UnmanagedType.BStr)]  string FieldName, [In]  short pVal);
      /// <summary>
      /// NewObjectsArray is an out VARIANT returned as a plain object.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void ListRefresh([In, MarshalAs(UnmanagedType.BStr)]  string Filter, [MarshalAs(UnmanagedType.Struct)]  out object NewObjectsArray);
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void RemoveCachedList([In, MarshalAs(UnmanagedType.BStr)]  string Filter);
      /// <summary>
      /// pList returns as an interface pointer wrapped by the runtime as List.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void GetCachedList([In, MarshalAs(UnmanagedType.BStr)]  string Filter, [MarshalAs(UnmanagedType.Interface)]  out List pList);
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void PutCachedList([In, MarshalAs(UnmanagedType.BStr)]  string Filter, [In, MarshalAs(UnmanagedType.Interface)]  List pList);
   }
}
