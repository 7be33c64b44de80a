/*
 * Wraps a COM graph builder whose calls line up: CreateGraphDefinition returns an IDispatch
 * object, which is the form BuildGraph takes back in, and BuildMultipleGraphs takes one VARIANT
 * and returns a List.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace TDAPIOLELib
{
    [ComImport]
    [Guid("771F8212-D6CE-48A1-9F3A-87EF3E6E4CD5")]
    [ClassInterface(ClassInterfaceType.None)]
    public class GraphBuilderClass : GraphBuilder, IGraphBuilder
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object CreateGraphDefinition([In] int Module, [In] int GraphType);
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        public virtual extern object BuildGraph([In][MarshalAs(UnmanagedType.IDispatch)] object pGraphDef);
        /// <summary>
        /// GraphDefs is marshaled as a VARIANT, so any value that converts to one can be passed,
        /// including an array, which becomes a SAFEARRAY.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern List BuildMultipleGraphs([In][MarshalAs(UnmanagedType.Struct)] object GraphDefs);
    }
}
