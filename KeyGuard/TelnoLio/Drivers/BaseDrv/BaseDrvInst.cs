/*
 * Base for one per-port device instance of a driver. CreateInit binds it to its owning driver
 * class, port and socket, takes the core from that owner and registers a license module.
 * UpdateLicenseLimit later works on that module's id, and DestroyDone releases it. Child-device
 * queries walk the host's device tree, and the remaining IBCustomDevice members supply permissive
 * defaults that subclasses can override.
 */
namespace TelnoLio.Drivers.BaseDrv
{
    using System;

    using TelnoLio.Bastion.IKDv2;
    using TelnoLio.Bastion.IKDv2.Utils;

    using Jaldevan.Bastion.Com;
    using System.Runtime.CompilerServices;
    using Microsoft.CSharp.RuntimeBinder;

    public abstract class BaseDrvInst : IBCustomDevice, IBaseDrvInst
    {
        private int FPort = 0;
        private int FSocket = 0;
        private IBCustomDeviceClass FOwnerDriverClass = null;
        private IBCore FCore = null;
        private uint FLicenseEntitiesListID = 0;
        /// <summary>
        /// These names are static fields, so all instances of every subclass share one driver name
        /// and one ribbon name, and GetActionListName returns that shared ribbon name.
        /// </summary>
        private static string FDriverName = "";
        private static string FRibbonName = "";
        
        
        public abstract bool ControlDevice(int aDevice, int aDevType, int aActionCode, string aUserName, TControlSource aAsource, string AParamValue);        
        public abstract void OnReloadGlobals();
        public abstract void Wait();
        public abstract void Restore();
        public abstract void SetDate(DateTime aDate);
        public abstract void Synchronize();
        public abstract void ReceiveLimit(uint aEntitiesListId, int aCount);        
        public abstract void Reload();
        public abstract void OnUpdateDrvList(ushort aDrvOperation, bool aNoReload);



        #region Реализация IBaseDrvInst

        public string DriverName
        {
            get
            {
                return BaseDrvInst.FDriverName;
            }
            set
            {
                BaseDrvInst.FDriverName = value;
            }
        }

        public string RibbonName
        {
            get
            {
                return BaseDrvInst.FRibbonName;
            }
            set
            {
                BaseDrvInst.FRibbonName = value;
            }
        }

       
        public IBCore Core
        {
            get
            {
                return this.FCore;
            }
            set
            {
                this.FCore = value;
            }
        }

        public uint LicenseEntitiesListID
        {
            get
            {
                return this.FLicenseEntitiesListID;
            }
            set
            {
                this.FLicenseEntitiesListID = value;
            }
        }

        public int Port
        {
            get
            {
                return this.FPort;
            }
            set
            {
                this.FPort = value;
            }
        }

        public int Socket
        {
            get
            {
                return this.FSocket;
            }
            set
            {
                this.FSocket = value;
            }
        }

        public IBCustomDeviceClass OwnerClass
        {
            get
            {
                return this.FOwnerDriverClass;
            }
            set
            {
                this.FOwnerDriverClass = value;
            }
        }

        /// <summary>
        /// ALevel picks the depth collected: 0 or 1 gives direct children, 2 gives grandchildren,
        /// and so on. An AChildDevType of -1 keeps every type, while any other value keeps only
        /// that DevType. Each call fills a new list.
        /// </summary>
        public IBUnknownList GetChildDeviceList(IBSubDevice ADevice, int AChildDevType = -1, byte ALevel = 0)
        {
            IBUnknownList tempResult = new UnknownList();
            RecurseFillChildList(ADevice, AChildDevType, ALevel, ref tempResult);
            return tempResult;
        }
        #endregion


        private void RecurseFillChildList(IBSubDevice aDevice, int aChildDevType, int aLevel, ref IBUnknownList aResultList)
        {
            // Each step down lowers the level by one until it reaches 1, where the children of the
            // current device are collected. A device with no children adds nothing.
            if(aLevel > 1)
            {
                IBUnknownList tempUnk = aDevice.Childs;
                for(int i = 0; i< tempUnk.Count; i++)
                {                    
                    this.RecurseFillChildList((IBSubDevice)tempUnk[i], aChildDevType, aLevel - 1, ref aResultList);
                }
            }
            else
            {
                IBUnknownList tempUnk = aDevice.Childs;
                for (int i = 0; i < tempUnk.Count; i++)
                {
                    IBSubDevice tempItem = tempUnk[i] as IBSubDevice;
                    if (aChildDevType == -1)
                    {
                        aResultList.Add(tempItem);
                    }
                    else
                    {
                        if (tempItem.DevType == aChildDevType)
                        {
                            aResultList.Add(tempItem);
                        }
                    }
                }
            }
        }


        #region Реализация IBCustomDevice
        public virtual void CreateInit(int aPort, int aSocket, object aOwnerClass)
        {
            this.FOwnerDriverClass = aOwnerClass as IBCustomDeviceClass;
            this.FPort = aPort;
            this.FSocket = aSocket;
            // The owner's Core is taken as IBCore2 and used at once below. So the owner must
            // already have Core set, its core must support IBCore2, and the owner must implement
            // IBaseDrvClass to supply DriverCID.
            this.FCore = this.FOwnerDriverClass.Core as IBCore2;

            // The module is registered under the owner's DriverCID and this port. The returned id
            // is kept because UpdateLicenseLimit and DestroyDone both work on it.
            this.FLicenseEntitiesListID = this.FCore.LicenseManager.RegisterModule(
                                                                ((this.FOwnerDriverClass as IBaseDrvClass).DriverCID),
                                                                                            (uint)this.FPort);                
        }

        public virtual void DestroyDone()
        {
            // This must follow CreateInit and run only once: it unregisters the module through the
            // core and then drops the core, so a second call has no core to use.
            this.FCore.LicenseManager.UnRegisterModule(this.FLicenseEntitiesListID);                
            
            this.FOwnerDriverClass = null;
            this.FCore = null;
        }

        /// <summary>
        /// These defaults allow every control action, accept any port deletion or update, and
        /// report state 0 for any device.
        /// </summary>
        public virtual bool CanControlDevice(int aDeviceNo, int aActionCode, string AParams)
        {
            return true;
        }

        public virtual bool DeletePort(int aPort, int aSocketNo)
        {
            return true;
        }

        public virtual string GetActionListName()
        {
            return BaseDrvInst.FRibbonName;
        }

        public virtual SByte GetDeviceState(int aDevice)
        {
            return 0;
        }


        /// <summary>
        /// Rebuilds the entity list. It is cleared, then filled with the SDN of every device under
        /// this port's driver device (the driver device included) whose type is the owner's
        /// LicDevType or LicDevType2, and only then is the license requested. Without a driver
        /// device for the port, the list stays empty and no license is requested.
        /// </summary>
        public virtual void UpdateLicenseLimit(uint aEntitiesListId)
        {
            this.FCore.LicenseManager.ClearEntitiesList(this.FLicenseEntitiesListID);

            IBSubDevice tempDriverDev = this.FCore.DeviceManager.GetDriverDevice(this.FPort);
            if (tempDriverDev != null)
            {
                var tempMainDevsList = BaseDrvCommon.GetChildsRecursive(tempDriverDev, new int[] { (this.FOwnerDriverClass as IBaseDrvClass).LicDevType });
                var tempAddDevsList = BaseDrvCommon.GetChildsRecursive(tempDriverDev, new int[] { (this.FOwnerDriverClass as IBaseDrvClass).LicDevType2 });

                foreach (var xItem in tempMainDevsList)
                {
                    this.FCore.LicenseManager.AddEntitiyToList(this.FLicenseEntitiesListID, (uint)xItem.SDN);
                }

                foreach (var xItem in tempAddDevsList)
                {
                    this.FCore.LicenseManager.AddEntitiyToList(this.FLicenseEntitiesListID, (uint)xItem.SDN);
                }



                this.FCore.LicenseManager.GetLicense(this.FLicenseEntitiesListID);
            }
        }

        public virtual bool UpdatePort(int aPort, int aSocketNo)
        {
            return true;
        }

        #endregion
    }
}
