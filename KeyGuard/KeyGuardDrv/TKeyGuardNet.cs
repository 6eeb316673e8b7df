/*
 * Sets only a display name in the constructor and otherwise does nothing: every control request
 * returns false, and the limit and license-object calls have empty bodies.
 */
using Jaldevan.Bastion.Com;
using TelnoLio.Drivers.BaseDrv;

namespace KeyGuardDrv
{
    /// <summary>
    /// Сетевой драйвер клиентского рабочего места: оборудованием не управляет
    /// </summary>
    public sealed class TKeyGuardNet : BaseDrvNet
    {
        public TKeyGuardNet()
        {
            DriverName = "Драйвер СКУД \"KeyGuard\"";
        }

        public override bool ControlDevice(int ADevice, int ADevType, int AActionCode, string AUserName, TControlSource ASource, string AParamValue)
        {
            // False for any device, action or source; none of the arguments is read.
            return false;
        }

        public override void ReceiveLimit(int AModuleCID, int ACount) { }
        public override void UpdateLicenseObject(int AObjectID, bool AFlag) { }
    }
}
