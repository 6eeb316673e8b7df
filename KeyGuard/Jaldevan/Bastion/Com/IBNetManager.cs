/*
 * Declares a native interface for sending BSTR messages tagged with a driver id and a message id,
 * either broadcast with an echo flag or sent to one socket number.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Jaldevan.Bastion.Com
{
    [ComImport]
    [Guid("43FC3F7C-FD59-41A9-B4A1-91CE847267F8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBNetManager
    {
        /// <summary>
        /// BroadcastMessage takes no socket, while SendMessage puts the socket ahead of the driver
        /// id and message id, so argument positions differ between the two.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void BroadcastMessage([In] [MarshalAs(UnmanagedType.BStr)] string aMessage, [In] [MarshalAs(UnmanagedType.I4)] int aDriverId, [In] [MarshalAs(UnmanagedType.I4)] int aId, [In] bool aEcho);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SendMessage([In] [MarshalAs(UnmanagedType.BStr)] string aMessage, [In] [MarshalAs(UnmanagedType.I4)] int aSocket, [In] [MarshalAs(UnmanagedType.I4)] int aDriverId, [In] [MarshalAs(UnmanagedType.I4)] int aId);
    }
}
