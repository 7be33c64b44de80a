/*
 * Wraps a COM class whose default member is UserLabel and adds one method that is forwarded, like
 * the inherited members, to the underlying COM object.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace TDAPIOLELib
{
    [ComImport]
    [Guid("B7E70913-D656-4DB9-8763-3812FC75BB46")]
    [ClassInterface(ClassInterfaceType.None)]
    [DefaultMember("UserLabel")]
    public class FieldPropertyClass : FieldProperty, IFieldProperty3
    {
        [DispId(1610874880)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool GetRequiredByType();
    }
}
