// Заглушка: ядро «Бастиона» (хост-программа, которая загружает драйвер), которого здесь нет.
// Держит дерево устройств из файла, печатает события, состояния и рассылки, доставляет сетевые
// сообщения классу драйвера, отвечает на запросы к персоналу по файлу персон; лицензию всегда отклоняет.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Jaldevan.Bastion.Com;
using TelnoLio.Bastion.IKDv2;
using TelnoLio.Bastion.IKDv2.Devices;
using TelnoLio.Bastion.IKDv2.OPSGroup.Config;
using TelnoLio.Bastion.IKDv2.Utils;

namespace BastionHost
{
    public class TCoreStub : IBCore2, IBDeviceManager, IBDeviceManager2, IBEventManager, IBNetManager, IBLicenseManager,
                             IBDBManager, IBChangeManager, IBPersonInfoManager, IBOPSGroupConfig
    {
        public readonly TextWriter Output;
        public readonly List<TSubDeviceStub> Roots = new List<TSubDeviceStub>();
        public readonly List<IBPersInfoChangeSubscriber> Subscribers = new List<IBPersInfoChangeSubscriber>();
        public readonly List<IBCustomDevice> Instances = new List<IBCustomDevice>();
        public IBCustomDeviceClass DriverClass;
        public bool DBConnected = true;
        private readonly TPersonsStub FPersons;
        private readonly Dictionary<uint, uint> FLicenseLists = new Dictionary<uint, uint>();
        private readonly Dictionary<int, THWGroupInfo> FHWGroups = new Dictionary<int, THWGroupInfo>();
        private readonly BlockingCollection<Tuple<string, int>> FNetQueue = new BlockingCollection<Tuple<string, int>>();
        private int FNetPending;
        private uint FLastLicenseList;
        private int FNextSDN;

        public TCoreStub(string ATreeFile, string APersonsFile, TextWriter AOutput)
        {
            Output = TextWriter.Synchronized(AOutput);
            foreach (var LElement in XDocument.Load(ATreeFile).Root.Elements("Device"))
                Roots.Add(LoadDevice(LElement, null, 0));
            FPersons = new TPersonsStub(APersonsFile);
            new Thread(DeliverNetMessages) { IsBackground = true, Name = "NetManager" }.Start();
        }

        private TSubDeviceStub LoadDevice(XElement AElement, TSubDeviceStub AParent, int ADeviceNo)
        {
            var LDevice = new TSubDeviceStub(Output)
            {
                SDN = (int)AElement.Attribute("SDN"),
                DevType = (int)AElement.Attribute("DevType"),
                Address = (int?)AElement.Attribute("Address") ?? 0,
                Name = (string)AElement.Attribute("Name") ?? "",
                DeviceNo = (int?)AElement.Attribute("DeviceNo") ?? ADeviceNo,
                DRIVERID = (int?)AElement.Attribute("DRIVERID") ?? AParent?.DRIVERID ?? 0
            };
            foreach (var LParam in AElement.Elements("Param"))
                LDevice.Params[(string)LParam.Attribute("ID")] = LParam.Value;
            LDevice.ParentDevice = AParent;
            foreach (var LChild in AElement.Elements("Device"))
                LoadDevice(LChild, LDevice, LDevice.DeviceNo);
            return LDevice;
        }

        public IEnumerable<TSubDeviceStub> AllDevices()
        {
            return Roots.SelectMany(x => x.All());
        }

        /// <summary>
        /// Печать дерева устройств ядра
        /// </summary>
        public void PrintTree()
        {
            foreach (var LRoot in Roots)
                PrintDevice(LRoot, 0);
        }

        private void PrintDevice(TSubDeviceStub ADevice, int ALevel)
        {
            Output.WriteLine("{0}[{1}] {2} тип={3} адрес={4}{5}", new string(' ', ALevel * 2), ADevice.SDN, ADevice.Name, ADevice.DevType,
                ADevice.Address, string.Concat(ADevice.Params.Select(x => " " + x.Key + "=" + x.Value)));
            foreach (TSubDeviceStub LChild in (IEnumerable<object>)ADevice.Childs)
                PrintDevice(LChild, ALevel + 1);
        }

        #region IBCore2
        public IBDeviceManager DeviceManager { get { return this; } }
        public IBEventManager EventManager { get { return this; } }
        public IBNetManager NetManager { get { return this; } }
        public IBLicenseManager LicenseManager { get { return this; } }
        public IBDBManager DBManager { get { return this; } }
        public IBChangeManager ChangeManager { get { return this; } }
        public IBPersonInfoManager PersonInfoManager { get { return this; } }
        public IBOPSGroupConfig OPSGroupConfig { get { return this; } }
        #endregion

        #region Менеджер устройств
        public IBSubDevice GetSubDeviceBySdn(int ASDN)
        {
            return AllDevices().FirstOrDefault(x => x.SDN == ASDN);
        }

        public IBSubDevice GetDriverDevice(int APort)
        {
            return Roots.FirstOrDefault(x => x.DeviceNo == APort);
        }

        public object LogicDeviceList
        {
            get
            {
                var LResult = new UnknownList();
                LResult.AddRange(Roots);
                return LResult;
            }
        }

        public object LogicDeviceListByDriverID(int ADriverID)
        {
            var LResult = new UnknownList();
            LResult.AddRange(Roots.Where(x => x.DRIVERID == ADriverID));
            return LResult;
        }

        public IBUnknownList CloneLogicDevices(IBUnknownList ADevices, CloneFlags AFlags)
        {
            var LResult = new UnknownList();
            for (var i = 0; i < ADevices.Count; i++)
                LResult.Add(Clone((TSubDeviceStub)ADevices[i], null));
            return LResult;
        }

        private TSubDeviceStub Clone(TSubDeviceStub ASource, TSubDeviceStub AParent)
        {
            var LCopy = new TSubDeviceStub(Output)
            {
                SDN = ASource.SDN, DeviceNo = ASource.DeviceNo, Socket = ASource.Socket, DRIVERID = ASource.DRIVERID,
                Address = ASource.Address, Name = ASource.Name, DevType = ASource.DevType
            };
            foreach (var LParam in ASource.Params)
                LCopy.Params[LParam.Key] = LParam.Value;
            LCopy.ParentDevice = AParent;
            foreach (TSubDeviceStub LChild in (IEnumerable<object>)ASource.Childs)
                Clone(LChild, LCopy);
            return LCopy;
        }

        /// <summary>
        /// Новое устройство под клоном родителя, со свободным SDN; в дереве ядра его ещё нет
        /// </summary>
        public IBSubDevice CreateLogicDevice(IBSubDevice AParent, int ADevType)
        {
            var LParent = (TSubDeviceStub)AParent;
            if (FNextSDN == 0)
                FNextSDN = AllDevices().Select(x => x.SDN).DefaultIfEmpty(0).Max() + 1;
            var LDevice = new TSubDeviceStub(Output)
            {
                SDN = FNextSDN++, DevType = ADevType, DeviceNo = LParent?.DeviceNo ?? 0, Socket = LParent?.Socket ?? 0,
                DRIVERID = LParent?.DRIVERID ?? 0, Name = ""
            };
            LDevice.ParentDevice = LParent;
            return LDevice;
        }

        /// <summary>
        /// Запись клона в дерево ядра: устройство с тем же SDN получает имя, адрес, тип, родителя и параметры клона;
        /// если его нет - создаётся под родителем с SDN родителя клона
        /// </summary>
        public void SaveLogicDevice(IBSubDevice ADevice)
        {
            var LClone = (TSubDeviceStub)ADevice;
            var LDevice = (TSubDeviceStub)GetSubDeviceBySdn(LClone.SDN);
            var LParent = LClone.Parent == null ? null : (TSubDeviceStub)GetSubDeviceBySdn(LClone.Parent.SDN);
            var LIsNew = LDevice == null;
            if (LIsNew)
            {
                LDevice = new TSubDeviceStub(Output) { SDN = LClone.SDN, DeviceNo = LClone.DeviceNo, Socket = LClone.Socket, DRIVERID = LClone.DRIVERID };
                LDevice.ParentDevice = LParent;
                if (LParent == null)
                    Roots.Add(LDevice);
            }
            else if (LParent != null && LDevice.Parent != LParent)
                LDevice.ParentDevice = LParent;
            LDevice.Name = LClone.Name;
            LDevice.Address = LClone.Address;
            LDevice.DevType = LClone.DevType;
            LDevice.Params.Clear();
            foreach (var LParam in LClone.Params)
                LDevice.Params[LParam.Key] = LParam.Value;
            Output.WriteLine("{0} [{1}] {2} тип={3} адрес={4} родитель={5}", LIsNew ? "СОЗДАНО" : "ЗАПИСАНО", LDevice.SDN, LDevice.Name,
                LDevice.DevType, LDevice.Address, LDevice.Parent?.SDN);
        }

        /// <summary>
        /// Удаление устройства с тем же SDN из дерева ядра вместе с дочерними
        /// </summary>
        public void DeleteLogicDevice(IBSubDevice ADevice)
        {
            var LDevice = (TSubDeviceStub)GetSubDeviceBySdn(ADevice.SDN);
            if (LDevice == null)
                return;
            if (LDevice.Parent != null)
                LDevice.ParentDevice = null;
            else
                Roots.Remove(LDevice);
            Output.WriteLine("УДАЛЕНО [{0}] {1}", LDevice.SDN, LDevice.Name);
        }
        #endregion

        #region Менеджер событий
        public IBMsgRecord CreateMessage(int ASDN, int AMessageCode)
        {
            return new TMsgRecordStub { SDN = ASDN, Code = AMessageCode };
        }

        public void ProcessMessage(IBMsgRecord AMsgRecord)
        {
            var LRecord = (TMsgRecordStub)AMsgRecord;
            Output.WriteLine("СОБЫТИЕ SDN={0} код={1} время={2:dd.MM.yyyy HH:mm:ss} карта={3} ExtStr1={4} ExtStr2={5}",
                LRecord.SDN, LRecord.Code, LRecord.Time, LRecord.FULLCARDCODE, LRecord.ExtStr1, LRecord.ExtStr2);
        }
        #endregion

        #region Сетевой менеджер
        public void BroadcastMessage(string AMessage, int ADriverId, int AId, bool AEcho)
        {
            Output.WriteLine("РАССЫЛКА драйвер={0} id={1}: {2}", ADriverId, AId, AMessage);
            Post(AMessage, ADriverId, AId);
        }

        public void SendMessage(string AMessage, int ASocket, int ADriverId, int AId)
        {
            Output.WriteLine("СООБЩЕНИЕ драйвер={0} сокет={1} id={2}: {3}", ADriverId, ASocket, AId, AMessage);
            Post(AMessage, ADriverId, AId);
        }

        private void Post(string AMessage, int ADriverId, int AId)
        {
            if (DriverClass == null || DriverClass.DRIVERID != ADriverId)
                return;
            Interlocked.Increment(ref FNetPending);
            FNetQueue.Add(new Tuple<string, int>(AMessage, AId));
        }

        private void DeliverNetMessages()
        {
            foreach (var LMessage in FNetQueue.GetConsumingEnumerable())
            {
                try
                {
                    DriverClass?.ReceiveNetString(LMessage.Item1, LMessage.Item2);
                }
                catch (Exception LE)
                {
                    Output.WriteLine("ОШИБКА доставки сообщения: " + LE.Message);
                }
                Interlocked.Decrement(ref FNetPending);
            }
        }

        /// <summary>
        /// Ждёт, пока все сетевые сообщения доставлены
        /// </summary>
        public bool WaitNetIdle(int ATimeoutMs = 10000)
        {
            return SpinWait.SpinUntil(() => Volatile.Read(ref FNetPending) == 0, ATimeoutMs);
        }
        #endregion

        #region Менеджер лицензий: всегда отказывает
        public uint RegisterModule(uint ALicenseId, uint ADeviceNo)
        {
            FLicenseLists[++FLastLicenseList] = ADeviceNo;
            return FLastLicenseList;
        }

        public void UnRegisterModule(uint ALicenseEntitiesList)
        {
            FLicenseLists.Remove(ALicenseEntitiesList);
        }

        /// <summary>
        /// Список лицензий, выданный устройству драйвера
        /// </summary>
        public uint LicenseListOf(int ADeviceNo)
        {
            return FLicenseLists.First(x => x.Value == ADeviceNo).Key;
        }

        public void ClearEntitiesList(uint AEntitiesListId) { }
        public void AddEntitiyToList(uint AEntitiesListId, uint AEntitiy) { }

        public void GetLicense(uint AEntitiesListId)
        {
            uint LDeviceNo;
            if (!FLicenseLists.TryGetValue(AEntitiesListId, out LDeviceNo))
                return;
            Output.WriteLine("ЛИЦЕНЗИЯ: отказ, список {0}", AEntitiesListId);
            foreach (var LInstance in Instances.Where(x => x.Port == LDeviceNo).ToList())
                LInstance.ReceiveLimit(AEntitiesListId, 0);
        }

        public void UpdateDriversLicense(uint ALicenseId) { }
        #endregion

        public bool IsDBConnected { get { return DBConnected; } }

        public void Subscribe(IBPersInfoChangeSubscriber ASubscriber) { Subscribers.Add(ASubscriber); }
        public void UnSubscribe(IBPersInfoChangeSubscriber ASubscriber) { Subscribers.Remove(ASubscriber); }

        public XDocument GetPersonInfoEx(string ARequest)
        {
            return FPersons.Query(XDocument.Parse(ARequest), AllDevices());
        }

        public IBDriverInstHWGroupInfo GetDriverInstHWGroupInfo(int ADeviceNo)
        {
            THWGroupInfo LInfo;
            if (!FHWGroups.TryGetValue(ADeviceNo, out LInfo))
                FHWGroups[ADeviceNo] = LInfo = new THWGroupInfo();
            return LInfo;
        }
    }

    /// <summary>
    /// Запись события ядра
    /// </summary>
    public class TMsgRecordStub : IBMsgRecord
    {
        public int SDN;
        public int Code;
        public DateTime Time { get; set; }
        public string FULLCARDCODE { get; set; }
        public string ExtStr1 { get; set; }
        public string ExtStr2 { get; set; }
    }
}
