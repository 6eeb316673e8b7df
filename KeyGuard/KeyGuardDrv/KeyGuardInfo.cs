/*
 * Fills in this driver's registration data in a COM-visible info object: display name, driver ID
 * 267, the CLSID of KeyGuardClass, the last entry of TParameters.DriverVersionList as the current
 * version, and the whole list as version history.
 */
using System.Linq;
using System.Runtime.InteropServices;
using Jaldevan.Bastion.Com;
using TelnoLio.Drivers.BaseDrv;

namespace KeyGuardDrv
{
    [Guid("2D653BCC-2C45-46A9-B927-BA1BB39B34CC")]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IBDriverInfo))]
    public sealed class KeyGuardInfo : BaseDrvInfo
    {
        public KeyGuardInfo()
        {
            DriverName = "Драйвер СКУД \"KeyGuard\"";
            DRIVERID = 267;
            DriverClassCLSID = typeof(KeyGuardClass).GUID;
            VERSION = TParameters.DriverVersionList.Last();
            VersionHistoryList.AddRange(TParameters.DriverVersionList);
        }
    }
}
