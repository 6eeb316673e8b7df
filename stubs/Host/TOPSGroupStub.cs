// Заглушка: конфигурация аппаратных групп охраны-неохраны ядра «Бастиона», которой здесь нет.
using System.Collections.Generic;
using Jaldevan.Bastion.Com;
using TelnoLio.Bastion.IKDv2.OPSGroup.Config;

namespace BastionHost
{
    public class THWGroupInfo : IBDriverInstHWGroupInfo, IBHWOPSGroupList
    {
        private readonly List<IBHWOPSGroup> FGroups = new List<IBHWOPSGroup>();

        public IBHWOPSGroupList HWOPSGroupList { get { return this; } }
        public int Count { get { return FGroups.Count; } }
        public IBHWOPSGroup this[int AIndex] { get { return FGroups[AIndex]; } }

        public IBHWOPSGroup Add(int AAddress, bool ACanModify)
        {
            var LGroup = new THWGroup(AAddress, ACanModify);
            FGroups.Add(LGroup);
            return LGroup;
        }

        public void DeleteGroup(IBHWOPSGroup AGroup)
        {
            FGroups.Remove(AGroup);
        }
    }

    public class THWGroup : IBHWOPSGroup, IBDeviceInfoList
    {
        private readonly List<TDeviceInfo> FDevices = new List<TDeviceInfo>();

        public THWGroup(int AAddress, bool ACanModify)
        {
            Address = AAddress;
            CanModify = ACanModify;
        }

        public int Address { get; private set; }
        public string Name { get; set; }
        public bool CanModify { get; private set; }
        public IBDeviceInfoList DeviceInfoList { get { return this; } }
        public int Count { get { return FDevices.Count; } }
        public IBDeviceInfo this[int AIndex] { get { return FDevices[AIndex]; } }
        public void Clear() { FDevices.Clear(); }
        public void Add(IBSubDevice ADevice, bool ACanDisarm) { FDevices.Add(new TDeviceInfo { Device = ADevice, CanDisarm = ACanDisarm }); }
    }

    public class TDeviceInfo : IBDeviceInfo
    {
        public IBSubDevice Device { get; set; }
        public bool CanDisarm { get; set; }
    }
}
