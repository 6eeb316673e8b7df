/*
 * Declares the native driver-class interface that makes per-port objects and fields driver-wide
 * requests. CreateInst returns an untyped IUnknown for a port and socket pair. CreateClient
 * returns an IBNetDriver for the same kind of pair, and DestroyClient takes such a pair. Core and
 * DRIVERID can be both read and written. The remaining members forward network strings, remote
 * control requests, license updates, reload requests and connection notices to the native side,
 * all early-bound by vtable position.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Jaldevan.Bastion.Com
{
    [ComImport]
    [Guid("43816960-021A-4891-A497-04FDC415F85E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBCustomDeviceClass
    {
        /// <summary>
        /// The result is marshaled as IUnknown only, so callers must cast or query it for a
        /// concrete interface, and a null pointer comes back as null.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object CreateInst([In] [MarshalAs(UnmanagedType.I4)] int aPort, [In] [MarshalAs(UnmanagedType.I4)] int aSocket);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void InitDriverClass();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void DoneDriverClass();

        /// <summary>
        /// Both accessors use IUnknown, so any COM-visible object can be assigned and the getter
        /// hands it back untyped; each accessor has its own slot, getter first.
        /// </summary>
        [DispId(104)]
        object Core
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.IUnknown)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: In]
            [param: MarshalAs(UnmanagedType.IUnknown)]
            set;
        }

        /// <summary>
        /// aId has no MarshalAs, but as an int it still crosses as a 32-bit signed value, the same
        /// as the I4 parameters elsewhere.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ReceiveNetString([In] [MarshalAs(UnmanagedType.BStr)] string aStr, [In] int aId);

        /// <summary>
        /// RemoteControlDevice has the same parameter list, in the same order, as ControlDevice on
        /// IBCustomDevice and IBNetDriver, so one request's arguments can be passed unchanged to
        /// any of the three.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool RemoteControlDevice([In] [MarshalAs(UnmanagedType.I4)] int aDevice, [In] [MarshalAs(UnmanagedType.I4)] int aDevType, [In] [MarshalAs(UnmanagedType.I4)] int aActionCode, [In] [MarshalAs(UnmanagedType.BStr)] string aUserName, [In] TControlSource aAsource, [In] [MarshalAs(UnmanagedType.BStr)] string AParamValue);

        /// <summary>
        /// The getter and setter occupy separate vtable slots in the order they are declared here.
        /// </summary>
        [DispId(107)]
        int DRIVERID
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [param: In]
            set;
        }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void DrvWindows([In] [MarshalAs(UnmanagedType.I4)] int AAction);

        /// <summary>
        /// CreateClient hands back a typed IBNetDriver, while CreateInst returns a plain IUnknown
        /// for the same port and socket inputs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Jaldevan.Bastion.Com.IBNetDriver CreateClient([In] [MarshalAs(UnmanagedType.I4)] int aPort, [In] [MarshalAs(UnmanagedType.I4)] int aSocket);

        /// <summary>
        /// The client is identified only by its port and socket, so that pair is the key a caller
        /// must pass to DestroyClient.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void DestroyClient([In] [MarshalAs(UnmanagedType.I4)] int aPort, [In] [MarshalAs(UnmanagedType.I4)] int aSocket);

        /// <summary>
        /// aFlag is a bool and crosses as VARIANT_BOOL under default COM marshaling, so native code
        /// sees -1 for true and 0 for false.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void UpdateLicenseObject([In] [MarshalAs(UnmanagedType.I4)] int AObjectID, [In] bool aFlag);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetNetActionListName([In] [MarshalAs(UnmanagedType.I4)] int aPort, [In] [MarshalAs(UnmanagedType.I4)] int aSocket);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnDBConnectionLost();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnDBConnectionRestore();

        /// <summary>
        /// The driver-server connection notices take a port and socket, unlike the database notices
        /// above, which take no arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnDrvServerConnectionLost([In] [MarshalAs(UnmanagedType.I4)] int aPort, [In] [MarshalAs(UnmanagedType.I4)] int aSocket);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnDrvServerConnectionRestore([In] [MarshalAs(UnmanagedType.I4)] int aPort, [In] [MarshalAs(UnmanagedType.I4)] int aSocket);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetHelpFileName();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool GetIsSingleDriverMenu();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetDeviceNoForMenu();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ReloadConfig([In] [MarshalAs(UnmanagedType.I4)] int aDeviceNo);

        /// <summary>
        /// aDrvOperation is an unsigned 16-bit value, so an operation code lies between 0 and
        /// 65535.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnUpdateDrvList([In] ushort aDrvOperation, [In] bool aNoReload);
    }
}
