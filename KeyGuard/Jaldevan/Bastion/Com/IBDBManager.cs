/*
 * COM interface, laid out on IUnknown, that reports whether the host's database connection is up.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Jaldevan.Bastion.Com
{
    [ComImport]
    [Guid("0D4E6B21-9F3A-4C58-8E17-6A2B5C9D3E40")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBDBManager
    {
        [DispId(101)]
        bool IsDBConnected
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }
    }
}
