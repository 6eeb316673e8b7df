/*
 * Extends IBDriverInfo with a read-only DriverClassCLSID, returned as a GUID structure.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Jaldevan.Bastion.Com
{
    [ComImport]
    [Guid("6A4BC5DC-1FA4-4C09-B477-ED3267BC0902")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBDriverInfo2 : IBDriverInfo
    {
        /// <summary>
        /// COM interop does not carry base interface members into a derived interface's vtable, so
        /// the four IBDriverInfo members are declared again with new, in the same order and ahead
        /// of DriverClassCLSID, to keep the slots aligned.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        new string Version();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        new object GetVersionsHistory([In] [MarshalAs(UnmanagedType.BStr)] string aCurrentVersions);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        new object GetScriptForVersion([In] [MarshalAs(UnmanagedType.BStr)] string aVersion);

        [DispId(101)]
        new int DRIVERID
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// The Guid crosses as a 16-byte GUID struct, and its slot follows the four inherited ones.
        /// </summary>
        [DispId(201)]
        Guid DriverClassCLSID
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }
    }
}
