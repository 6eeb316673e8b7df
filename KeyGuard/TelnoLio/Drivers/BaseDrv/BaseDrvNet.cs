/*
 * Base for a network-side driver instance. CreateInit records the port, socket and owning driver
 * class, and everything else is left to subclasses. BaseDrvClass finds these objects by the Port
 * and Socket set here, both to route remote control and in DestroyClient.
 */
namespace TelnoLio.Drivers.BaseDrv
{
    using TelnoLio.Addons.NDebug.Common;
    using Jaldevan.Bastion.Com;

    public abstract class BaseDrvNet : IBNetDriver
    {
        private int FPort = 0;
        private int FSocket = 0;
        private IBCustomDeviceClass FOwnerDriverClass = null;
        private static string FDriverName = "";

        public abstract bool ControlDevice(int aDevice, int aDevType, int aActionCode, string aUserName,
                                           TControlSource aAsource, string AParamValue);
        public abstract void ReceiveLimit(int AModuleCID, int aCount);
        public abstract void UpdateLicenseObject(int AObjectID, bool aFlag);

        #region Реализация IBaseDrvNet
        public string DriverName
        {
            get
            {
                return BaseDrvNet.FDriverName;
            }
            set
            {
                BaseDrvNet.FDriverName = value;
            }
        }

        
        public int Port
        {
            get
            {
                return this.FPort;
            }
        }

        public int Socket
        {
            get
            {
                return this.FSocket;
            }
        }

        public IBCustomDeviceClass OwnerClass
        {
            get
            {
                return this.FOwnerDriverClass;
            }
        }

        public void CreateInit(int aPort, int aSocket, object aDriverClass)
        {
            this.FPort = aPort; 
            this.FSocket = aSocket;
            this.FOwnerDriverClass = aDriverClass as IBCustomDeviceClass; 
        }

        /// <summary>
        /// Only the owner link is cleared. Port and Socket keep their values, so a finished object
        /// still matches the same port and socket.
        /// </summary>
        public void DestroyDone()
        {
            this.FOwnerDriverClass = null;
        }
        #endregion
    }
}
