/*
 * Interfaces the base driver classes use on each other: instances can be reloaded and told of
 * driver-list changes, and a driver class exposes license settings and its local instances.
 */
using Jaldevan.Bastion.Com; 

namespace TelnoLio.Drivers.BaseDrv
{
    public interface IBaseDrvInst
    {            
        void Reload();

        void OnUpdateDrvList(ushort aDrvOperation, bool aNoReload);
    }


    public interface IBaseDrvClass
    {
        uint DriverCID { get; set; }
        
        int LicDevType { get; set; }

        int LicDevType2 { get; set; }

        int LocalDrvCount { get; }

        IBCustomDevice LocalDrv(int index);
    }
}
