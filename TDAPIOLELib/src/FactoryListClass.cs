/*
 * Declares a COM-imported list class whose methods have no managed body, so the runtime forwards
 * each call to the underlying COM object by the dispatch id shown, and any argument typed object
 * travels as a VARIANT.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections;

namespace TDAPIOLELib
{
    /// <summary>
    /// Together with the Guid, ComImport makes new create the COM class with that CLSID, and
    /// ClassInterfaceType.None means no class interface is generated, so COM callers reach members
    /// through the implemented interfaces.
    /// </summary>
    [ComImport]
    [Guid("3F767372-C6D1-4F1B-8F27-1EABB614551C")]
    [ClassInterface(ClassInterfaceType.None)]
    public class FactoryListClass : FactoryList, IFactoryList
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern void Add([MarshalAs(UnmanagedType.Struct)] object vNew);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern void Remove(int Index);
        /// <summary>
        /// Dispatch id -4 is the standard enumerator id, and the custom marshaler wraps the
        /// returned IEnumVARIANT as an IEnumerator, which lets managed code run foreach over the
        /// list.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        public virtual extern IEnumerator GetEnumerator();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern void Insert(int Pos, [MarshalAs(UnmanagedType.Struct)] object vNew);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern void Swap(int Pos1, int Pos2);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern void Refresh();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern void Post();
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int get_Ratio([In] int Index);
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int IndexOfItem([MarshalAs(UnmanagedType.Struct)] object Item);
    }
}
