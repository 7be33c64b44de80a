/*
 * Wraps a COM class that has Name as its default member, and each method here has no managed body
 * and is answered by the underlying COM object.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace TDAPIOLELib
{
    [ComImport]
    [Guid("37B25CC5-C319-4DAD-A57D-05A8D1201EE0")]
    [ClassInterface(ClassInterfaceType.None)]
    [DefaultMember("Name")]
    public class FileDataClass : FileData, IFileData
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern short Type();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        public virtual extern int Size();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern DateTime ModifyDate();
        /// <summary>
        /// The result comes back as a COM interface pointer, which the runtime wraps in a managed
        /// object exposing List.
        /// </summary>
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern List Items();
    }
}
