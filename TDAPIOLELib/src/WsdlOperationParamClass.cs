/*
 * Gives .NET code a hidden but creatable COM coclass. All of its members are extern InternalCall
 * stubs, so each call runs in the native object and not in managed code. Callers use the four
 * interfaces it lists, because no class interface is generated. Strings cross as BSTRs, field
 * values as VARIANTs and object arguments as IDispatch pointers.
 */
namespace TDAPIOLELib
{
   using System.Runtime.CompilerServices;
   using System.Runtime.InteropServices;

   /// <summary>
   /// The flags combine with a bitwise OR: FHidden keeps the type out of type-library browsers,
   /// while FCanCreate still marks it creatable through its Guid.
   /// </summary>
   [ComImport, Guid("EE772E3C-C308-46DB-B386-FA151E3E4DFD"), TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FCanCreate), ClassInterface(ClassInterfaceType.None)]
   public class WsdlOperationParamClass : IBaseField, WsdlOperationParam, _IBaseField, IBaseField2
   {
      
      /// <summary>
      /// Only these first five members carry DispIds, which give late-bound IDispatch callers a
      /// fixed number for each call.
      /// </summary>
      [DispId(2), MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern bool LockObject();
      [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
      public virtual extern void UnLockObject();
      [MethodImpl(MethodImplOptions.InternalCall), DispId(6)]
      public virtual extern void Post();
      [MethodImpl(MethodImplOptions.InternalCall), DispId(7)]
      public virtual extern void Refresh();
      [DispId(8), MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void Undo();
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void _SetNeighborhood_([In]  int Vector, [In]  int Index);
      /// <summary>
      /// pVal is an out BSTR that the native side allocates; the marshaler turns it into a managed
      /// string and releases the BSTR.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void _BeforePost_([Out, MarshalAs(UnmanagedType.BStr)]  out string pVal, [In, MarshalAs(UnmanagedType.IDispatch)]  object pObject);
      /// <summary>
      /// Data is copied to a BSTR for the call, and Result comes back as a new managed string.
      /// </summary>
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
      /// <summary>
      /// Val must be a COM-visible object, because it is marshaled as an IDispatch pointer.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void _SetRoot_([In, MarshalAs(UnmanagedType.BStr)]  string FieldName, [In, MarshalAs(UnmanagedType.IDispatch)]  object Val);
      [return: MarshalAs(UnmanagedType.IDispatch)]
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern object _GetRoot_([In, MarshalAs(UnmanagedType.BStr)]  string FieldName);
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void _RestoreRoot_([In, MarshalAs(UnmanagedType.BStr)]  string FieldName);
      /// <summary>
      /// newVal is marshaled as a VARIANT, so passing a managed type with no VARIANT form makes the
      /// marshaler throw before the call.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void _put_Field([In, MarshalAs(UnmanagedType.BStr)]  string FieldName, [In, MarshalAs(UnmanagedType.Struct)]  object newVal);
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern bool _VerifyPutField([In, MarshalAs(UnmanagedType.BStr)]  string FieldName, [In, MarshalAs(UnmanagedType.Struct)]  object newVal);
      /// <summary>
      /// OldFieldValue is an optional in/out VARIANT, so whatever the native side writes into it
      /// replaces the caller's value.
      /// </summary>
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern bool _IsFieldModified([In, MarshalAs(UnmanagedType.BStr)]  string FieldName, [In, Out, Optional, MarshalAs(UnmanagedType.Struct)]  ref object OldFieldValue);
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern void _UndoField([In, MarshalAs(UnmanagedType.BStr)]  string FieldName);
      [MethodImpl(MethodImplOptions.InternalCall)]
      public virtual extern bool _VerifyPutFieldWithErrorOnFail([In, MarshalAs(UnmanagedType.BStr)]  string FieldName, [In, MarshalAs(UnmanagedType.Struct)]  object newVal);
   }
}
