/*
 * Declares a native interface for event messages. CreateMessage returns an IBMsgRecord for an SDN
 * and a message code, and ProcessMessage accepts such a record.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Jaldevan.Bastion.Com
{
    [ComImport]
    [Guid("1C9C495E-8615-4F80-B70F-FA0809653711")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBEventManager
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ProcessMessage([In] [MarshalAs(UnmanagedType.Interface)] IBMsgRecord aMsgRecord);

        /// <summary>
        /// The record type this method returns is the type ProcessMessage accepts, so a caller can
        /// fill in the result and pass it straight on.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IBMsgRecord CreateMessage([In] [MarshalAs(UnmanagedType.I4)] int ASDN, [In] [MarshalAs(UnmanagedType.I4)] int aMessageCode);
    }
}
