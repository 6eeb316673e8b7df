/*
 * Declares a native lookup interface for devices. A sub-device can be found by an SDN number or by
 * port, and each comes back as a typed IBSubDevice. Lists of logic devices can be fetched in full
 * or by driver id, and both lists come back as raw IUnknown objects that callers must query for a
 * usable interface.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Jaldevan.Bastion.Com
{
    [ComImport]
    [Guid("E75EE7D2-1328-41DA-8572-9B6F35B35B73")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBDeviceManager
    {
        /// <summary>
        /// A null native result surfaces as a null IBSubDevice; only a failing HRESULT raises an
        /// exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IBSubDevice GetSubDeviceBySdn([In] [MarshalAs(UnmanagedType.I4)] int ASDN);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IBSubDevice GetDriverDevice([In] [MarshalAs(UnmanagedType.I4)] int aPort);

        [DispId(105)]
        object LogicDeviceList
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.IUnknown)]
            get;
        }

        /// <summary>
        /// The driver id is passed as a signed 32-bit I4, the same type DRIVERID has on
        /// IBCustomDeviceClass and IBDriverInfo.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object LogicDeviceListByDriverID([In] [MarshalAs(UnmanagedType.I4)] int aDriverID);
    }
}
