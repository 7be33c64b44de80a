/*
 * Gives .NET code a COM coclass to create and call. Every method here is an extern stub marked
 * InternalCall, so the runtime sends each call to the native object and no managed body runs. The
 * object is reached through its four listed interfaces. Field names and text cross as BSTRs, field
 * values as VARIANTs and object arguments as IDispatch pointers.
 */
namespace TDAPIOLELib
{
   using System.Runtime.CompilerServices;
   using System.Runtime.InteropServices;

   /// <summary>
   /// The Guid is the class identifier the runtime uses to create the native object when this class
   /// is constructed. FCanCreate marks the coclass as creatable, and ClassInterfaceType.None means
   /// no class interface is generated.
   /// </summary>
   [ComImport, Guid("37BE6869-B2DD-44AD-A899-91DF7269314C"), TypeLibType(TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None)]
   public class WsdlOperationDependencyClass : IBaseField, WsdlOperationDependency, _IBaseField, IBaseField2
   {
      
      /// <summary>
      /// The DispIds on these first five members are the numbers a late-bound IDispatch caller uses
      /// to invoke them.
      /// </summary>
      [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern bool LockObject();
      [DispId(3), MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void UnLockObject();
      [DispId(6), MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void Post();
      [DispId(7), MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void Refresh();
      [DispId(8), MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void Undo();
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void _SetNeighborhood_([In]  int Vector, [In]  int Index);
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void _BeforePost_([Out, MarshalAs(UnmanagedType.BStr)]  out string pVal, [In, MarshalAs(UnmanagedType.IDispatch)]  object pObject);
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void _DoPost_([In, MarshalAs(UnmanagedType.BStr)]  string Data, [Out, MarshalAs(UnmanagedType.BStr)]  out string Result);
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void _AfterPost_([In, MarshalAs(UnmanagedType.BStr)]  string Key, [In, MarshalAs(UnmanagedType.IDispatch)]  object pObject);
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void _SetRequired_([In, MarshalAs(UnmanagedType.BStr)]  string FieldName, [In]  bool Val);
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern bool _GetRequired_([In, MarshalAs(UnmanagedType.BStr)]  string FieldName);
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void _RestoreRequired_([In, MarshalAs(UnmanagedType.BStr)]  string FieldName);
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void _SetRoot_([In, MarshalAs(UnmanagedType.BStr)]  string FieldName, [In, MarshalAs(UnmanagedType.IDispatch)]  object Val);
      [MethodImpl(MethodImplOptions.InternalCall)]
      [return: MarshalAs(UnmanagedType.IDispatch)]
      public virtual extern object _GetRoot_([In, MarshalAs(UnmanagedType.BStr)]  string FieldName);
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void _RestoreRoot_([In, MarshalAs(UnmanagedType.BStr)]  string FieldName);
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void _put_Field([In, MarshalAs(UnmanagedType.BStr)]  string FieldName, [In, MarshalAs(UnmanagedType.Struct)]  object newVal);
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern bool _VerifyPutField([In, MarshalAs(UnmanagedType.BStr)]  string FieldName, [In, MarshalAs(UnmanagedType.Struct)]  object newVal);
      /// <summary>
      /// OldFieldValue crosses as an in/out VARIANT, so the native side can read what is passed and
      /// overwrite it. The Optional flag lets COM-aware callers leave it out.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern bool _IsFieldModified([In, MarshalAs(UnmanagedType.BStr)]  string FieldName, [In, Out, Optional, MarshalAs(UnmanagedType.Struct)]  ref object OldFieldValue);
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void _UndoField([In, MarshalAs(UnmanagedType.BStr)]  string FieldName);
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern bool _VerifyPutFieldWithErrorOnFail([In, MarshalAs(UnmanagedType.BStr)]  string FieldName, [In, MarshalAs(UnmanagedType.Struct)]  object newVal);
   }
}
