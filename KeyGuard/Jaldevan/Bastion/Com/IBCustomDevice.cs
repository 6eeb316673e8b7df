/*
 * Declares a COM interface, bound by vtable slot rather than by name, for a native device object
 * tied to a port and socket pair. CreateInit passes in the port, the socket and an owner as a raw
 * IUnknown. The Port, Socket and OwnerClass getters expose a port, a socket and an owner typed as
 * IBCustomDeviceClass. The other members pass device numbers, action codes, dates and BSTR strings
 * to the native object, and the interface itself imposes no order on these calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Jaldevan.Bastion.Com
{
    /// <summary>
    /// Because the interface derives from IUnknown only, each member maps to a vtable slot by its
    /// position in this declaration, so reordering, inserting or removing members would call the
    /// wrong native function.
    /// </summary>
    [ComImport]
    [Guid("313959D9-23EF-473B-A874-7AD3F992FEF5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBCustomDevice
    {
        /// <summary>
        /// InternalCall with the Runtime code type lets the runtime supply the body as a COM call.
        /// PreserveSig is not set, so a failing HRESULT is thrown as an exception and any non-void
        /// result is taken from the hidden retval parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void CreateInit([In] [MarshalAs(UnmanagedType.I4)] int aPort, [In] [MarshalAs(UnmanagedType.I4)] int aSocket, [In] [MarshalAs(UnmanagedType.IUnknown)] object aOwnerClass);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void DestroyDone();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool CanControlDevice([In] [MarshalAs(UnmanagedType.I4)] int aDeviceNo, [In] [MarshalAs(UnmanagedType.I4)] int aActionCode, [In] [MarshalAs(UnmanagedType.BStr)] string AParams);

        /// <summary>
        /// bool results come back as VARIANT_BOOL under default COM marshaling, and the
        /// TControlSource argument is passed by value as declared.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool ControlDevice([In] [MarshalAs(UnmanagedType.I4)] int aDevice, [In] [MarshalAs(UnmanagedType.I4)] int aDevType, [In] [MarshalAs(UnmanagedType.I4)] int aActionCode, [In] [MarshalAs(UnmanagedType.BStr)] string aUserName, [In] TControlSource aAsource, [In] [MarshalAs(UnmanagedType.BStr)] string AParamValue);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool DeletePort([In] [MarshalAs(UnmanagedType.I4)] int aPort, [In] [MarshalAs(UnmanagedType.I4)] int aSocketNo);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        bool UpdatePort([In] [MarshalAs(UnmanagedType.I4)] int aPort, [In] [MarshalAs(UnmanagedType.I4)] int aSocketNo);

        /// <summary>
        /// The sbyte return marshals as a signed one-byte value, so a state lies between -128 and
        /// 127.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        sbyte GetDeviceState([In] [MarshalAs(UnmanagedType.I4)] int aDevice);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Restore();

        /// <summary>
        /// DateTime crosses as an OLE Automation DATE, a double counting whole days with the time
        /// of day as the fraction, so noon adds 0.5.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void SetDate([In] DateTime aDate);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Synchronize();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void Wait();

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void OnReloadGlobals();

        /// <summary>
        /// DispId only matters to IDispatch callers, and through this IUnknown-based interface the
        /// getter is reached by its slot position.
        /// </summary>
        [DispId(120)]
        int Port
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        [DispId(121)]
        int Socket
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        /// <summary>
        /// The owner returns as a typed IBCustomDeviceClass interface pointer, while CreateInit
        /// accepted it only as a plain IUnknown.
        /// </summary>
        [DispId(122)]
        IBCustomDeviceClass OwnerClass
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetActionListName();

        /// <summary>
        /// The list id here is an unsigned 32-bit value, whereas the count in ReceiveLimit below is
        /// a signed I4.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void UpdateLicenseLimit([In] uint aEntitiesListId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void ReceiveLimit([In] uint aEntitiesListId, [In] [MarshalAs(UnmanagedType.I4)] int aCount);
    }
}
