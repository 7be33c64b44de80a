/*
 * Wraps a COM graph object with indexed getters for row names, column types, cell values and row
 * and column totals, plus drill-down calls that return Lists. Every member is forwarded to the
 * underlying COM object by its dispatch id.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace TDAPIOLELib
{
    [ComImport]
    [Guid("8CEB0A26-08A1-4110-A851-6BB50278BF94")]
    [ClassInterface(ClassInterfaceType.None)]
    public class GraphClass : Graph, IGraph
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string get_RowName([In] int Row);
        /// <summary>
        /// Hidden in the type library, so browsers do not list it, but it can still be called.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        public virtual extern short get_ColType([In] int Col);
        /// <summary>
        /// The column index comes before the row index here, so passing them in the other order
        /// reads a different cell.
        /// </summary>
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int get_Data([In] int Col, [In] int Row);
        /// <summary>
        /// Both area arguments are marshaled as VARIANTs, and the result arrives as an interface
        /// pointer wrapped as a List.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(7)]
        public virtual extern List DrillDown([In][MarshalAs(UnmanagedType.Struct)] object pAreas, [In][MarshalAs(UnmanagedType.Struct)] object mAreas);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        public virtual extern int get_RowTotal([In] int Row);
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int get_ColTotal([In] int Col);
        /// <summary>
        /// Unlike DrillDown, this call takes a single VARIANT of areas.
        /// </summary>
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern List MultiDrillDown([In][MarshalAs(UnmanagedType.Struct)] object Areas);
    }
}
