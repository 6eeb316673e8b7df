/*
 * Declares the IUnknown-based COM interface of the host core, through which drivers reach its
 * device, event, network, license and database managers as COM interface pointers.
 */
using System;
using Jaldevan.Bastion.Com;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Jaldevan.Bastion.Com
{
    [System.Runtime.InteropServices.ComImport, System.Runtime.InteropServices.Guid("6e96690b-58d6-4188-8d95-00144fe7178f")]
    [System.Runtime.InteropServices.InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBCore
    {
        /// <summary>
        /// For an IUnknown-based interface the declaration order fixes the vtable slots, and the
        /// DispId numbers play no part in that, so these properties must stay in this order.
        /// </summary>
        [DispId(109)]
        IBDeviceManager DeviceManager { [MethodImpl(MethodImplOptions.InternalCall)][return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)]get; }
        [DispId(111)]
        IBEventManager EventManager { [MethodImpl(MethodImplOptions.InternalCall)][return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)]get; }
        [DispId(101)]
        IBNetManager NetManager { [MethodImpl(MethodImplOptions.InternalCall)][return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)]get; }
        [DispId(102)]
        IBLicenseManager LicenseManager { [MethodImpl(MethodImplOptions.InternalCall)][return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)]get; }
        [DispId(103)]
        IBDBManager DBManager { [MethodImpl(MethodImplOptions.InternalCall)][return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.Interface)]get; }
    }

}
