/*
 * Declares two COM-visible interfaces with the same method signature, one for COM callers and one
 * for .NET callbacks, each under its own fixed GUID.
 */
using System;
using System.Runtime.InteropServices;
namespace KeyGuardDrv
{
    // =======================================================
    // COM - интерфейс
    [ComVisible(true),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        Guid("4648D3E6-0F1B-461A-A27B-80006E384B85")]
    public interface IKeyGuardInt 
    {
        /// <summary>
        /// As an IUnknown interface, member order fixes the vtable layout, so reordering or
        /// inserting members breaks compiled COM clients.
        /// </summary>
        bool ReceiveNetString(string AStr, int AID);
    }

    // =======================================================
    // Интерфейс .NET - обратного вызова
    [ComVisible(true),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
        GuidAttribute("D1EF2DFF-787C-4ED0-8436-0B64BDA5E039")]
    public interface IKeyGuardNet
    {
        /// <summary>
        /// Same signature as IKeyGuardInt, but its distinct GUID makes it a separate COM type.
        /// </summary>
        bool ReceiveNetString(string AStr, int AID);
    }
}
