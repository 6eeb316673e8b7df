/*
 * Declares the COM view of a sub-device in the host, laid out on IUnknown. Through it the driver
 * reads identifiers (SDN, device number, socket, driver id), reads and writes address, name and
 * type, and only writes state and parent. Specific parameters and the child list come back as COM
 * objects.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Jaldevan.Bastion.Com
{
    [ComImport]
    [Guid("8B2A1F43-5C6D-4E7F-9A01-2B3C4D5E6F71")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBSubDevice
    {
        [DispId(101)]
        int SDN
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(102)]
        int DeviceNo
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(103)]
        int Socket
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(104)]
        int DRIVERID
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// Address is both readable and writable, and the setter marshals its value in.
        /// </summary>
        [DispId(105)]
        int Address
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            set;
        }

        [DispId(106)]
        string Name
        {
            // Strings cross the COM boundary as BSTR in both directions.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(107)]
        int DevType
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            set;
        }

        /// <summary>
        /// State has only a setter, so the driver can push a device state but cannot read one back
        /// through this interface.
        /// </summary>
        [DispId(108)]
        int State
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            set;
        }

        /// <summary>
        /// The parent is only assignable, and it is passed as a COM interface pointer.
        /// </summary>
        [DispId(109)]
        IBSubDevice ParentDevice
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        /// <summary>
        /// Specific parameters come back as a raw IUnknown object, which the caller must cast to
        /// the interface it needs.
        /// </summary>
        [DispId(110)]
        object SpecificParams
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.IUnknown)]
            get;
        }

        [DispId(111)]
        TelnoLio.Bastion.IKDv2.IBUnknownList Childs
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
