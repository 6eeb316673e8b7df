/*
 * Declares the native network-driver client that IBCustomDeviceClass.CreateClient returns for a
 * port and socket. Like IBCustomDevice, it has CreateInit, DestroyDone, Port, Socket, OwnerClass
 * and ControlDevice. These members sit in a different slot order, so the two interfaces cannot
 * stand in for each other even where signatures match. It also receives license object updates and
 * limits.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Jaldevan.Bastion.Com
{
    [ComImport]
    [Guid("40DBBBEC-7ABE-4E7F-A930-DCBC53E1B9A0")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBNetDriver
    {
        /// <summary>
        /// The driver class is passed in as a raw IUnknown, while OwnerClass below returns a typed
        /// IBCustomDeviceClass.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CreateInit([In] [MarshalAs(UnmanagedType.I4)] int aPort, [In] [MarshalAs(UnmanagedType.I4)] int aSocket, [In] [MarshalAs(UnmanagedType.IUnknown)] object aDriverClass);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DestroyDone();

        /// <summary>
        /// Port and Socket are getters only, so the pair cannot be changed through this interface
        /// after creation.
        /// </summary>
        [DispId(103)]
        int Port
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        [DispId(104)]
        int Socket
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// Same parameters and marshaling as IBCustomDevice.ControlDevice, with the bool result
        /// returned as VARIANT_BOOL.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool ControlDevice([In] [MarshalAs(UnmanagedType.I4)] int aDevice, [In] [MarshalAs(UnmanagedType.I4)] int aDevType, [In] [MarshalAs(UnmanagedType.I4)] int aActionCode, [In] [MarshalAs(UnmanagedType.BStr)] string aUserName, [In] TControlSource aAsource, [In] [MarshalAs(UnmanagedType.BStr)] string AParamValue);

        [DispId(106)]
        Jaldevan.Bastion.Com.IBCustomDeviceClass OwnerClass
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void UpdateLicenseObject([In] [MarshalAs(UnmanagedType.I4)] int AObjectID, [In] bool aFlag);

        /// <summary>
        /// Unlike IBCustomDevice.ReceiveLimit, which takes an unsigned list id, the first argument
        /// here is a signed I4 module id.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ReceiveLimit([In] [MarshalAs(UnmanagedType.I4)] int AModuleCID, [In] [MarshalAs(UnmanagedType.I4)] int aCount);
    }
}
