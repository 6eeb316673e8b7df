/*
 * Declares a native message record, the type IBEventManager creates and processes. It has
 * read-write properties for a time, a card code string and two extra strings, and each getter and
 * setter occupy adjacent vtable slots, getter first.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Jaldevan.Bastion.Com
{
    [ComImport]
    [Guid("6684A4FB-F186-4780-A1E0-F10B0943C58B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBMsgRecord
    {
        /// <summary>
        /// Time crosses as an OLE Automation DATE, a double of days with the time of day as the
        /// fraction.
        /// </summary>
        [DispId(115)]
        DateTime Time
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            set;
        }

        /// <summary>
        /// The value is a BSTR in both directions, and assigning null sends a null BSTR pointer.
        /// </summary>
        [DispId(122)]
        string FULLCARDCODE
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// ExtStr1 and ExtStr2 carry consecutive dispatch ids 130 and 131, but only the declaration
        /// order decides their slots.
        /// </summary>
        [DispId(130)]
        string ExtStr1
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(131)]
        string ExtStr2
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
