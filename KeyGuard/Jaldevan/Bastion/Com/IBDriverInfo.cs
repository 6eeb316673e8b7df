/*
 * Declares a native interface that reports a driver's version as a BSTR, returns version history
 * and per-version scripts, and exposes a read-only DRIVERID.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Jaldevan.Bastion.Com
{
    [ComImport]
    [Guid("F0BE8550-7CEA-437D-A0AD-E2ACE4E8A615")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBDriverInfo
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string Version();

        /// <summary>
        /// UnmanagedType.Struct on an object return means a VARIANT, so the managed result can be a
        /// string, an array, a number or null, depending on what the native side stores in it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetVersionsHistory([In] [MarshalAs(UnmanagedType.BStr)] string aCurrentVersions);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetScriptForVersion([In] [MarshalAs(UnmanagedType.BStr)] string aVersion);

        [DispId(101)]
        int DRIVERID
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }
    }
}
