/*
 * Wraps a COM grouping manager that is marked creatable, so new constructs it through COM. Its
 * methods return Lists or act on the object's own state, and all of them are forwarded to the COM
 * object.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace TDAPIOLELib
{
    [ComImport]
    [Guid("F801F7A2-04DF-4DD3-8A5E-C0CC66E0595E")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class GroupingManagerClass : GroupingManager, IGroupingManager
    {
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern List GroupList();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(4)]
        public virtual extern List ItemList();
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Refresh();
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Clear();
        /// <summary>
        /// Under default COM marshaling, the returned bool is converted from a VARIANT_BOOL.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern bool IsClear();
    }
}
