/*
 * Base for a driver's class object. It holds the host core and the device manager cached from it,
 * the driver id and license class id, and two lists of per-port instances: local devices and
 * network drivers. The host sets Core first, and the driver then adds instances to the lists.
 * Reload, list updates, remote control and client teardown are all resolved by walking those lists
 * and matching Port and Socket. DoneDriverClass drops both lists and the core, after which the
 * list-based members cannot be used.
 */
namespace TelnoLio.Drivers.BaseDrv
{
    using System.Collections.Generic;
    using System.Linq;

    using TelnoLio.Bastion.IKDv2;

    using Jaldevan.Bastion.Com;
 
    public abstract class BaseDrvClass  : IBCustomDeviceClass, IBaseDrvClass
    {
        private IBCore FCore = null;
        private IBDeviceManager FDeviceManager = null;
        private int FDriverID = 0;
        private uint FDriverCID = 0;

        /// <summary>
        /// These names are static fields, so every instance of this class and of all its subclasses
        /// in the process reads and writes the same two values.
        /// </summary>
        private static string FDriverName = "";
        private static string FRibbonName = "";

        /// <summary>
        /// Both lists are created in the constructor and set to null only by DoneDriverClass.
        /// </summary>
        private List<IBCustomDevice> FLocalInstanceList = null;
        private List<IBNetDriver> FNetInstanceList = null;


        public abstract IBNetDriver CreateClient(int aPort, int aSocket);
        public abstract void DrvWindows(int AAction);
        public abstract string GetHelpFileName();
        public abstract string GetNetActionListName(int aPort, int aSocket);
        public abstract void InitDriverClass();
        public abstract void OnDBConnectionLost();
        public abstract void OnDBConnectionRestore();
        public abstract void OnDrvServerConnectionLost(int aPort, int aSocket);
        public abstract void OnDrvServerConnectionRestore(int aPort, int aSocket);
        public abstract void ReceiveNetString(string aStr, int aId);
        public abstract void UpdateLicenseObject(int AObjectID, bool aFlag);

        protected BaseDrvClass()
        {
            this.FLocalInstanceList = new List<IBCustomDevice>();
            this.FNetInstanceList = new List<IBNetDriver>();

            this.FDriverCID = 0;

            this.LicDevType = 0;
            this.LicDevType2 = 0;
        }



        #region Реализация IBaseDrvClass

        public IBDeviceManager DeviceManager
        {
            get
            {
                return this.FDeviceManager;
            }
        }

        public string DriverName
        {
            get
            {
                return BaseDrvClass.FDriverName;
            }
            set
            {
                BaseDrvClass.FDriverName = value;
            }
        }

        public string RibbonName
        {
            get
            {
                return BaseDrvClass.FRibbonName;
            }
            set
            {
                BaseDrvClass.FRibbonName = value;
            }
        }
        

        public List<IBCustomDevice> LocalInstanceList 
        { 
            get
            {
                return this.FLocalInstanceList;
            }
        }

        public List<IBNetDriver> NetInstanceList
        {
            get
            {
                return this.FNetInstanceList;
            }
        }



        public void AddNetDriver(IBNetDriver aBNetDriver)
        {
            this.FNetInstanceList.Add(aBNetDriver);
        }

        public void AddLocalDriver(IBCustomDevice aBCustomDevice)
        {
            this.FLocalInstanceList.Add(aBCustomDevice);
        }
        #endregion

        #region Реализация IBCustomDeviceClass

        public virtual object Core { 
            get
            {
                return this.FCore;
            }
            set
            {
                this.FCore = (dynamic)value;

                // The device manager is read only when a non-null core is set. Setting null clears
                // the core but leaves the previously cached manager in place.
                if(this.FCore != null)
                {
                    this.FDeviceManager = this.FCore.DeviceManager;                
                }
                                
            }
        }        

        public virtual int DRIVERID 
        {
            get
            {
                return this.FDriverID;
            }
            set
            {
                this.FDriverID = value;
            }
        }

        public virtual object CreateInst(int aPort, int aSocket) 
        {
            return null; 
        }


        /// <summary>
        /// Only the first network instance whose Port and Socket both match is finished and
        /// removed. When none matches, nothing happens.
        /// </summary>
        public virtual void DestroyClient(int aPort, int aSocket) 
        {
            if (this.FNetInstanceList != null)
            {
                var tempItem = this.FNetInstanceList.FirstOrDefault<IBNetDriver>(x => (x.Port == aPort) && (x.Socket == aSocket));
                if (tempItem != null)
                {
                    tempItem.DestroyDone();                    
                    //Remove объект из списка в самом конце
                    //Иначе при ето методе для следующего объекта его порт и сокет могут уже измениться и он просто не удалится 
                    this.FNetInstanceList.Remove(tempItem);
                }
            }            
        }
                

        public virtual void DoneDriverClass() 
        {
            // The instances are only dropped from the lists, and DestroyDone is not called on them
            // here. After this runs, OnUpdateDrvList, ReloadConfig, LocalDrvCount and LocalDrv
            // find null lists and must not be called.
            if (this.FLocalInstanceList != null)
            {
                this.FLocalInstanceList.Clear();
                this.FLocalInstanceList = null;
            }

            if (this.FNetInstanceList != null)
            {
                //Так как, инициализация нетдрайвер происходит в драйвере сервера 
                //что бы записать для драйвера сервера в класс FNetInstanceList нетдрайвера мы заполняем этот класс в драйвере сервера
                // то корректно удалять элементы из списка здесь
                this.FNetInstanceList.Clear();                
                this.FNetInstanceList = null;
            }

            this.FDeviceManager = null;
            this.FCore = null;                        
        }


        /// <summary>
        /// Scans the logical device list in order and returns the DeviceNo of the first sub-device
        /// whose DRIVERID equals this driver's id. With no manager, no list or no match, the result
        /// is 0.
        /// </summary>
        public virtual int GetDeviceNoForMenu() 
        {
            if (this.FDeviceManager != null)
            {
                var tempDevices = this.FDeviceManager.LogicDeviceList as IBUnknownList;
                if (tempDevices != null)
                {
                    for (int t = 0; t < tempDevices.Count; t++)
                    {
                        var tempSubDev = tempDevices[t] as IBSubDevice;
                        if (tempSubDev.DRIVERID == this.FDriverID)
                        {
                            return tempSubDev.DeviceNo;
                        }
                    }
                }
            }

            return 0; 
        }

        public virtual bool GetIsSingleDriverMenu() 
        {
            return true; 
        }

        public virtual void OnUpdateDrvList(ushort aDrvOperation, bool aNoReload) 
        {
            // Each local instance is cast to IBaseDrvInst, so every entry added through
            // AddLocalDriver is expected to implement that interface, as BaseDrvInst does.
            this.FLocalInstanceList.ForEach(x => (x as IBaseDrvInst).OnUpdateDrvList(aDrvOperation, aNoReload));            
        }

        public virtual void ReloadConfig(int aDeviceNo) 
        {
            // A value of -1 reloads every local instance. Any other value reloads only the
            // instances whose Port equals it: for example, 3 reloads the instances for port 3, and
            // none if no instance has that port.
            if (aDeviceNo == -1)
            {
                this.FLocalInstanceList.ForEach(x => (x as IBaseDrvInst).Reload());
            }
            else
            {
                this.FLocalInstanceList.Where(y => y.Port == aDeviceNo).ToList().ForEach(x => (x as IBaseDrvInst).Reload());
            }

            // After the reload, licensing is refreshed for DriverCID, so Core must already be set.
            this.FCore.LicenseManager.UpdateDriversLicense(this.FDriverCID);
        }


        /// <summary>
        /// aDevice is resolved as a sub-device number. The command goes to the network instance
        /// whose Port equals that device's DeviceNo and whose Socket equals its Socket. The result
        /// is false when the manager, the device or that instance is missing.
        /// </summary>
        public virtual bool RemoteControlDevice(int aDevice, int aDevType, int aActionCode, string aUserName, TControlSource aAsource, string AParamValue)
        {
            if (this.FDeviceManager != null)
            {
                IBSubDevice tempDev = this.FDeviceManager.GetSubDeviceBySdn(aDevice);
                if (tempDev != null)
                {
                    var tempNet = this.FNetInstanceList.FirstOrDefault<IBNetDriver>(x => (x.Port == tempDev.DeviceNo) && (x.Socket == tempDev.Socket));
                    if (tempNet != null)
                    {
                        return tempNet.ControlDevice(aDevice, aDevType, aActionCode, aUserName, aAsource, AParamValue);
                    }
                }
            }

            return false;
        }

        #endregion


        #region Реализация IBaseDrvClass
        public uint DriverCID
        {
            get
            {
                return this.FDriverCID;
            }
            set
            {
                this.FDriverCID = value;
            }
        }

        /// <summary>
        /// Both license types start at 0. BaseDrvInst.UpdateLicenseLimit reads them to choose which
        /// devices count toward the license.
        /// </summary>
        public int LicDevType { get; set; }

        public int LicDevType2 { get; set; }

        public int LocalDrvCount {
            get
            {
                return this.FLocalInstanceList.Count;
            }
        }

        public IBCustomDevice LocalDrv(int index)
        {
            // An index outside 0 to Count-1 returns null instead of throwing. With three
            // instances, index 2 gives the last one, while 3 or -1 give null.
            if ((index <= this.FLocalInstanceList.Count - 1) && (index >= 0))
            {
                return this.FLocalInstanceList[index];
            }
            return null;
        }
        #endregion
    }
}
