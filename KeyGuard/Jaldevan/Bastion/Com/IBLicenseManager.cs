/*
 * Declares a native license interface. RegisterModule takes a license id and a device number and
 * returns an unsigned 32-bit value. The other methods unregister, clear, extend or fetch a list by
 * id and update drivers by license id, with every id crossing as an unsigned 32-bit integer.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Jaldevan.Bastion.Com
{
    [ComImport]
    [Guid("6E17B433-F17C-4839-B7AB-2C2FF9CB197C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBLicenseManager
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        uint RegisterModule([In] uint aLicenseId, [In] uint aDeviceNo);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void UnRegisterModule([In] uint aLicenseEntitiesList);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ClearEntitiesList([In] uint aEntitiesListId);

        /// <summary>
        /// Renaming this method or its parameters would not break the native call, since binding is
        /// by slot, but moving it would.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void AddEntitiyToList([In] uint aEntitiesListId, [In] uint aEntitiy);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void GetLicense([In] uint aEntitiesListId);

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void UpdateDriversLicense([In] uint aLicenseId);
    }
}
