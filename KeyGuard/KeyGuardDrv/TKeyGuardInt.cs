/*
 * Connects the device tree to a protocol driver object. On init and on each reload, it reads the
 * server IP and port from the first group child and the controllers from the second, then starts
 * or restarts the protocol server. When a network command asks for a controller's full init, the
 * user data is gathered on demand from the person-info manager through XML requests.
 * Change-manager notifications are traced to the affected controllers through FAllKeys, and event
 * 41 is raised once for each of them. Config reloads are debounced by a one-shot timer. CreateInit
 * must run first, because it sets OwnerClass, Port, Core and the protocol driver that every other
 * member relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using System.Xml.Linq;
using BastionCommonConst;
using TelnoLio.Bastion.Utils;
using TelnoLio.Drivers.BaseDrv;
using Jaldevan.Bastion.Com;
using KeyGuardCommon;
using KeyGuardProt;
using IBUnknownList = TelnoLio.Bastion.IKDv2.IBUnknownList;
using IBSpecificParams = TelnoLio.Bastion.IKDv2.IBSpecificParams;

namespace KeyGuardDrv
{
    [Guid("727F90F3-6004-44EE-B6B7-E6B7B6EB5691")]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IKeyGuardInt))]
    public class TKeyGuardInt : BaseDrvInst, IKeyGuardInt, IEvents, TelnoLio.Bastion.IKDv2.IBPersInfoChangeSubscriber
    {
        /// <summary>
        /// This same value goes to the protocol driver constructor and to every StartServer call.
        /// </summary>
        private const string ProtocolKey = "<PROTOCOL_KEY>";

        /// <summary>
        /// It stays null until CreateInit finds the driver device. DestroyDone sets it back to
        /// null, and so does a license grant that falls short. While it is null, Reload, Wait,
        /// Restore, SetDate and the network commands do nothing.
        /// </summary>
        private TKeyGuardProtDrv FProtDrv;
        /// <summary>
        /// Holds the number of reader SDNs submitted by the last UpdateLicenseLimit. ReceiveLimit
        /// compares the granted count against it.
        /// </summary>
        private int FAskedForLicKeys;
        /// <summary>
        /// Holds (reader SDN, owning controller SDN) pairs and is rebuilt by every Reload. OnChange
        /// uses it to find the controller that a changed reader belongs to.
        /// </summary>
        private readonly List<Tuple<int, int>> FAllKeys = new List<Tuple<int, int>>();
        /// <summary>
        /// A 2500 ms timer that CreateInit makes one-shot, so a burst of ReloadedConfig calls
        /// produces a single Reload.
        /// </summary>
        private readonly System.Timers.Timer FReloadTimer = new System.Timers.Timer(2500);
        /// <summary>
        /// Turned off after the first StartServer, so every later reload stops the running server
        /// before starting it again.
        /// </summary>
        private bool FFirstRun = true;
        private TelnoLio.Bastion.IKDv2.IBChangeManager FChangeManager;

        public TKeyGuardInt()
        {
            DriverName = "Драйвер СКУД \"KeyGuard\"";
            RibbonName = "Драйвер СКУД \"KeyGuard\"";
        }

        /// <summary>
        /// Runs on the timer thread. It disables the timer first, so a ReloadedConfig call that
        /// arrives during the reload starts a new countdown. After reloading, it raises event 41 on
        /// the driver device.
        /// </summary>
        private void TimerCallback(object source, ElapsedEventArgs e)
        {
            FReloadTimer.Enabled = false;
            Reload();
            var device = (OwnerClass.Core as IBCore).DeviceManager.GetDriverDevice(Port);
            if (device != null)
                OnEvent(device.SDN, 41, DateTime.Now);
        }

        /// <summary>
        /// Инициализация интерфейсного объекта
        /// </summary>
        /// <param name="APort">Порт</param>
        /// <param name="ASocket">Сокет</param>
        /// <param name="AOwnerClass">Класс-обертка</param>
        public override void CreateInit(int APort, int ASocket, object AOwnerClass)
        {
            OwnerClass = AOwnerClass as IBCustomDeviceClass;
            Port = APort;
            Socket = ASocket;
            FReloadTimer.Elapsed += TimerCallback;
            FReloadTimer.AutoReset = false;
            if (OwnerClass != null)
                Core = OwnerClass.Core as TelnoLio.Bastion.IKDv2.IBCore2;
            // Subscribing here routes change notifications to OnChange. DestroyDone unsubscribes.
            FChangeManager = (Core as TelnoLio.Bastion.IKDv2.IBCore2).ChangeManager;
            FChangeManager.Subscribe(this);

            if (Core != null)
                LicenseEntitiesListID = Core.LicenseManager.RegisterModule(59, (uint)Port);

            var device = (OwnerClass.Core as IBCore).DeviceManager.GetDriverDevice(Port);
            if (device != null)
            {
                // The protocol driver exists only when the driver device was found. Without it,
                // the Reload below and all later commands do nothing.
                FProtDrv = new TKeyGuardProtDrv(this, ProtocolKey);
                if (FProtDrv == null)
                {
                    TLogCommonFunc.ErrorMes(TMessageConst.NoProt);
                    Environment.Exit(-1);
                }
                // FFirstRun is still true at this point, so this first Reload starts the server
                // without stopping one.
                Reload();
            }
        }

        /// <summary>
        /// Деинициализация общей части
        /// </summary>
        public override void DestroyDone()
        {
            // DestroyDone releases everything in reverse of CreateInit: the timer, then the
            // protocol driver, then the change subscription and the license module.
            FReloadTimer.Dispose();
            if (FProtDrv != null)
            {
                FProtDrv.DestroyAll();
                FProtDrv = null;
            }
            FChangeManager.UnSubscribe(this);
            Core.LicenseManager.UnRegisterModule(LicenseEntitiesListID);
        }

        /// <summary>
        /// Перезагрузка конфигурации драйвера
        /// </summary>
        public override void Reload()
        {
            // Expected tree: the driver device has group children. Group 0 holds IPServer and
            // PortServer, and group 1 holds the controllers. Each controller's first child holds
            // its readers, and each reader is one key.
            var device = (OwnerClass.Core as IBCore).DeviceManager.GetDriverDevice(Port);
            if (device != null && FProtDrv != null)
            {
                // Cleared first, so readers that have been removed disappear. If the method exits
                // early (fewer than two groups, or an empty IP), FAllKeys stays empty and OnChange
                // matches nothing.
                FAllKeys.Clear();
                var mainChild = GetChildDeviceList(device, TBastionDevTypes.tpGroup, 1);
                if (mainChild.Count > 1)
                {
                    var ip = ((mainChild[0] as IBSubDevice).SpecificParams as IBSpecificParams).ReadStr("IPServer", "");
                    // PortServer defaults to "8000". A non-numeric value makes int.Parse throw a
                    // FormatException.
                    var port = int.Parse(((mainChild[0] as IBSubDevice).SpecificParams as IBSpecificParams).ReadStr("PortServer", "8000"));
                    if (ip != "")
                    {
                        IBUnknownList controllers = (mainChild[1] as IBSubDevice).Childs;

                        var controllersInfo = new List<object[]>();
                        for (var i = 0; i < controllers.Count; i++)
                        {
                            var controller = controllers[i] as IBSubDevice;
                            var keys = new List<Tuple<int, int, int, string, string, string>>();

                            var readers = (controller.Childs[0] as IBSubDevice).Childs;
                            for (var j = 0; j < readers.Count; j++)
                            {
                                var reader = readers[j] as IBSubDevice;
                                var readerInfo = reader.SpecificParams as IBSpecificParams;
                                // Tuple layout: reader address, place number from "PlaceNubmer"
                                // (default 0), reader SDN, key number, room name, reader name.
                                // Text fields default to "0".
                                keys.Add(new Tuple<int, int, int, string, string, string>(reader.Address,
                                    int.Parse(readerInfo.ReadStr("PlaceNubmer", "0")), reader.SDN,
                                    readerInfo.ReadStr("KeyNumber", "0"), readerInfo.ReadStr("RoomName", "0"), reader.Name));
                                FAllKeys.Add(new Tuple<int, int>(reader.SDN, controller.SDN));
                            }

                            // Array layout passed to AddDevice: [0] controller SDN, [1] IP address
                            // (default empty), [2] WriteLog flag, [3] the list of reader tuples
                            // built above.
                            var controllerAllInfo = new object[4];
                            controllerAllInfo[0] = controller.SDN;
                            controllerAllInfo[1] = (controller.SpecificParams as IBSpecificParams).ReadStr("IPAddress", "");
                            bool writeLog;
                            // TryParse leaves writeLog false for any text other than "true" or
                            // "false" in any letter case.
                            bool.TryParse((controller.SpecificParams as IBSpecificParams).ReadStr("WriteLog", "false"), out writeLog);
                            controllerAllInfo[2] = writeLog;
                            controllerAllInfo[3] = keys;
                            controllersInfo.Add(controllerAllInfo);
                        }

                        // With zero controllers, nothing is stopped or started, so a server from
                        // an earlier reload keeps running.
                        if (controllersInfo.Count > 0)
                        {
                            if (!FFirstRun)
                            {
                                FProtDrv.StopServer();
                                // Blocks the calling thread for one second between stop and start.
                                // When the call comes from TimerCallback, that is the timer
                                // thread.
                                System.Threading.Thread.Sleep(1000);
                            }
                            FProtDrv.StartServer(ip, port, ProtocolKey);
                            FProtDrv.AddDevice(controllersInfo);
                            FFirstRun = false;
                        }
                    }
                    else
                        TLogCommonFunc.ErrorMes(TMessageConst.NoIP);
                }
            }
        }

        /// <summary>
        /// Only arms the timer. A call made while the timer is already counting is ignored, so
        /// Reload runs 2.5 s after the first call of a burst.
        /// </summary>
        public void ReloadedConfig()
        {
            if (!FReloadTimer.Enabled)
                FReloadTimer.Enabled = true;
        }

        public override void OnUpdateDrvList(ushort ADrvOperation, bool ANoReload)
        {
        }

        public override void OnReloadGlobals() { }
        public override void Synchronize() { }
        public override void Wait()
        {
            if (FProtDrv != null)
                FProtDrv.Wait();
        }

        public override void Restore()
        {
            if (FProtDrv != null)
                FProtDrv.Restore();
        }

        public override void SetDate(DateTime ADate)
        {
            if (FProtDrv != null)
                FProtDrv.SetDate(ADate);
        }

        /// <summary>
        /// No control action is handled: the method returns false for every request.
        /// </summary>
        public override bool ControlDevice(int ADevice, int ADevType, int AActionCode, string AUserName, TControlSource ASource, string AParamValue)
        {
            return false;
        }

        /// <summary>
        /// AStr carries a controller SDN as text. Replies are broadcast as "sdn;code" with 267, the
        /// driver ID also set in KeyGuardInfo. If parsing fails, TryParse has set sdn to 0, so the
        /// -1 reply and event 6 use SDN 0. AID values other than 3 and 4 return true without
        /// action.
        /// </summary>
        public bool ReceiveNetString(string AStr, int AID)
        {
            int sdn;
            if (!int.TryParse(AStr, out sdn))
            {
                TLogCommonFunc.ErrorMes("Некорректный SDN из формы инициализации");
                (OwnerClass.Core as IBCore).NetManager.BroadcastMessage(sdn + ";-1", 267, 5, false);
                OnEvent(sdn, 6, DateTime.Now);
                return false;
            }
            switch (AID)
            {
                case 3: // FullInit
                    {
                        if (FProtDrv != null)
                        {
                            (OwnerClass.Core as IBCore).NetManager.BroadcastMessage(sdn + ";-3", 267, 5, false);
                            OnEvent(sdn, 3, DateTime.Now);
                            var users = GetFullDataFromChangeManager(sdn);
                            // The || short-circuits, so FullInit is not called when users is null.
                            if (users == null || !FProtDrv.FullInit(sdn, users))
                            {
                                (OwnerClass.Core as IBCore).NetManager.BroadcastMessage(sdn + ";-2", 267, 5, false);
                                OnEvent(sdn, 6, DateTime.Now);
                                return false;
                            }
                        }
                        break;
                    }
                case 4: // Abort
                    {
                        if (FProtDrv != null)
                        {
                            // Event 6 is raised before StopInit is asked to abort the controller's
                            // init.
                            OnEvent(sdn, 6, DateTime.Now);
                            FProtDrv.StopInit(sdn);
                        }
                        break;
                    }
            }
            return true;
        }

        #region Лицензии

        /// <summary>
        /// Resets the counter, clears the entity list, and adds every reader SDN of every
        /// controller under driver child index 1. With fewer than two children, the list stays
        /// empty and no license is requested.
        /// </summary>
        public override void UpdateLicenseLimit(uint AEntitiesListId)
        {
            FAskedForLicKeys = 0;

            LicenseEntitiesListID = AEntitiesListId;
            var licenseManager = (OwnerClass.Core as IBCore).LicenseManager;
            if (licenseManager == null) return;
            licenseManager.ClearEntitiesList(LicenseEntitiesListID);
            var device = (OwnerClass.Core as IBCore).DeviceManager.GetDriverDevice(Port);
            if (device != null)
            {
                var mainChild = device.Childs;
                if (mainChild.Count > 1)
                {
                    IBUnknownList controllers = (mainChild[1] as IBSubDevice).Childs;
                    for (var i = 0; i < controllers.Count; i++)
                    {
                        var controller = controllers[i] as IBSubDevice;
                        var keys =
                            (controller.Childs[0] as IBSubDevice).Childs;
                        for (var j = 0; j < keys.Count; j++)
                        {
                            FAskedForLicKeys++;
                            licenseManager.AddEntitiyToList(LicenseEntitiesListID,
                                (uint) (keys[j] as IBSubDevice).SDN);
                        }
                    }

                    // Requested once, after all reader SDNs are added. The answer arrives through
                    // ReceiveLimit.
                    licenseManager.GetLicense(LicenseEntitiesListID);
                }
            }
        }

        /// <summary>
        /// Example: if 10 readers were submitted and 8 are granted, the protocol driver is
        /// destroyed. If 10 are granted, nothing changes. A different list ID is ignored. Nothing
        /// here recreates the driver afterwards.
        /// </summary>
        public override void ReceiveLimit(uint AEntitiesListId, int ACount)
        {
            if (AEntitiesListId == LicenseEntitiesListID && ACount < FAskedForLicKeys)
            {
                if (FProtDrv != null)
                {
                    FProtDrv.DestroyAll();
                    FProtDrv = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// Extra fields are filled only when both module and place are nonzero. Example: module 2
        /// with place 0 sets neither ExtStr1 nor ExtStr2. The card code is set only when it is
        /// non-empty.
        /// </summary>
        public void OnEvent(int ASDN, int AMsgID, DateTime ADateTime, string ACardNo = "", int AModuleNo = 0, int APlaceNo = 0)
        {
            var iBMsgRecord = (OwnerClass.Core as IBCore).EventManager.CreateMessage(ASDN, AMsgID);
            iBMsgRecord.Time = ADateTime;

            if (AModuleNo != 0 && APlaceNo != 0)
            {
                iBMsgRecord.ExtStr1 = AModuleNo.ToString();
                iBMsgRecord.ExtStr2 = APlaceNo.ToString();
            }
            if (ACardNo != "")
            {
                iBMsgRecord.FULLCARDCODE = ACardNo;
            }

            (OwnerClass.Core as IBCore).EventManager.ProcessMessage(iBMsgRecord);
        }

        /// <summary>
        /// An SDN that is not found is silently ignored.
        /// </summary>
        public void OnState(int ADevSDN, int AState)
        {
            var driverDevice = (OwnerClass.Core as IBCore).DeviceManager.GetSubDeviceBySdn(ADevSDN);
            if (driverDevice != null)
                driverDevice.State = AState;
        }

        /// <summary>
        /// Broadcasts "sdn;percent", or "sdn;True" when ANoData is set, since bool.ToString gives
        /// "True". A negative percent raises event 5, and 100 or more raises event 4. Example: SDN
        /// 12 at 50% only broadcasts "12;50".
        /// </summary>
        public void InitProgressAndResult(int ASDN, short APercent, bool ANoData = false)
        {
            if (!ANoData)
                (OwnerClass.Core as IBCore).NetManager.BroadcastMessage(ASDN + ";" + APercent, 267, 5, false);
            else
                (OwnerClass.Core as IBCore).NetManager.BroadcastMessage(ASDN + ";" + true, 267, 5, false);

            if (APercent < 0)
            {
                OnEvent(ASDN, 5, DateTime.Now);
            }
            else if (APercent >= 100)
            {
                OnEvent(ASDN, 4, DateTime.Now);
            }
        }

        /// <summary>
        /// Works in two phases. First, for each reader of the controller, it asks which access
        /// levels cover that reader on this DIN, building a map from level ID to reader SDNs. Then,
        /// for each level, it requests the cards and makes one TUser per card with that level's
        /// reader list. It returns null on any failed request or exception, and an empty list when
        /// the controller is unknown or has no readers.
        /// </summary>
        private List<TUser> GetFullDataFromChangeManager(int ASDN)
        {
            var result = new List<TUser>();
            try
            {
                var keysList = new List<int>();
                var controller = (OwnerClass.Core as IBCore).DeviceManager.GetSubDeviceBySdn(ASDN);
                if (controller != null && controller.Childs.Count > 0)
                {
                    var readers = (controller.Childs[0] as IBSubDevice).Childs;
                    for (int i = 0; i < readers.Count; i++)
                    {
                        keysList.Add((readers[i] as IBSubDevice).SDN);
                    }
                }

                var userDictionary = new Dictionary<int, List<int>>();
                foreach (var keySDN in keysList)
                {
                    string timeBlockRequestStr = "<?xml version='1.0' encoding='windows-1251'?>" +
                                                 "<info_request source='acc_levels'>" +
                                                 "  <acc_level>" +
                                                 "    <time_blocks>" +
                                                 "      <devices>" +
                                                 "        <device DIN='" + Port + "' SDN='" + keySDN + "'/>" +
                                                 "      </devices>" +
                                                 "    </time_blocks>" +
                                                 "  </acc_level>" +
                                                 "</info_request>";
                    XDocument timeBlockResult = CheckRequest(timeBlockRequestStr);
                    // A missing status attribute throws. The catch below then turns that into a
                    // null result. CheckRequest's status -1 also fails this check.
                    if (timeBlockResult.Root != null && Int32.Parse(timeBlockResult.Root.Attribute("status").Value) > 0)
                    {
                        foreach (var accLevel in timeBlockResult.Root.Elements("acc_level"))
                        {
                            if (accLevel.Attribute("id") != null)
                            {
                                // Example: if readers 101 and 102 are both in level 7,
                                // userDictionary[7] becomes [101, 102].
                                if (!userDictionary.ContainsKey(int.Parse(accLevel.Attribute("id").Value)))
                                    userDictionary.Add(int.Parse(accLevel.Attribute("id").Value), new List<int> { keySDN });
                                else
                                    userDictionary[int.Parse(accLevel.Attribute("id").Value)].Add(keySDN);
                            }
                        }
                    }
                    else
                        return null;
                }

                foreach (var levelKeys in userDictionary)
                {
                    string accLevelStr = "<?xml version='1.0' encoding='windows-1251'?>" +
                                         "<info_request source='cards'>" +
                                         "  <acc_level id='" + levelKeys.Key + "'>" +

                                         "  </acc_level>" +
                                         "  <user_profiles DriverID='" + 267 + "' TypeID='1'/>" +
                                         "</info_request>";
                    var userInfo = CheckRequest(accLevelStr);
                    if (userInfo.Root != null && Int32.Parse(userInfo.Root.Attribute("status").Value) > 0)
                    {
                        foreach (var card in userInfo.Root.Elements("card"))
                        {
                            //Фамилия
                            string name = card.Attribute("name")?.Value ?? "";

                            //Имя
                            string firstname = card.Attribute("firstname")?.Value ?? "";

                            //Отчество
                            string secondname = card.Attribute("secondname")?.Value ?? "";

                            var fullname = name;
                            // Example: surname "Surname", first name "Ann" and middle name "Beth"
                            // give "Surname A.B.". The initials are added only when both surname
                            // and first name are present.
                            if (name != "" && firstname != "")
                            {
                                fullname += " " + firstname[0] + ".";
                                if (secondname != "")
                                    fullname += secondname[0] + ".";
                            }

                            //PIN
                            var pinStr = card.Element("PIN").Value;
                            // Truncated to the first six characters. The log names the user but
                            // does not include the PIN.
                            if (pinStr.Length > 6)
                            {
                                pinStr = pinStr.Remove(6);
                                Logs.ErrorEvent("У пользователя " + fullname + " PIN больше 6 символов, что не поддерживается оборудованием. Записаны первые 6 символов.");
                            }

                            //FC
                            var fcBytes = BitConverter.GetBytes(long.Parse(card.Attribute("FC").Value, System.Globalization.NumberStyles.AllowHexSpecifier));

                            result.Add(new TUser(fullname, pinStr, fcBytes, levelKeys.Value));
                        }
                    }
                    else
                        return null;
                }
            }
            catch (Exception ex)
            {
                Logs.ErrorEvent("Общая ошибка запроса данных у ядра: " + ex.Message);
                return null;
            }
            return result;
        }

        /// <summary>
        /// A status other than "1" is only logged; the result is still returned. An exception is
        /// turned into a status -1 document, so callers' status &gt; 0 checks fail instead of
        /// throwing.
        /// </summary>
        private XDocument CheckRequest(string ARequest)
        {
            try
            {
                if (Logs.Debug)
                    Logs.DebugEvent("CheckRequest ARequest=" + (ARequest ?? "null"));
                // Both log lines pass through ResultForLog, so PIN values do not reach the debug
                // log.
                var result = (Core as TelnoLio.Bastion.IKDv2.IBCore2).PersonInfoManager.GetPersonInfoEx(ARequest);
                if (Logs.Debug)
                    Logs.DebugEvent("CheckRequest ARequest=" + (ARequest ?? "null") + " Result=" + ResultForLog(result));
                if ((result?.Root?.Attribute("status")?.Value ?? "0") != "1")
                {
                    Logs.ErrorEvent("CheckRequest Error: Ошибка при выполнении IBPersonInfoManager.GetPersonInfoEx");
                    Logs.ErrorEvent("CheckRequest Error: ARequest=" + (ARequest ?? "null") + " Result=" + ResultForLog(result));
                }
                return result;
            }
            catch (Exception ex)
            {
                Logs.ErrorEvent("CheckRequest: Exception при вызове IBPersonInfoManager.GetPersonInfoEx: " + ex.Message + " Source: " + ex.Source);
                return new XDocument(new XElement("request_result", new XAttribute("status", -1)));
            }
        }

        /// <summary>
        /// Works on a copy: every PIN element is removed from the copy, and the caller's document
        /// is left unchanged.
        /// </summary>
        private static string ResultForLog(XDocument AResult)
        {
            if (AResult == null)
                return "null";
            var copy = new XDocument(AResult);
            copy.Descendants("PIN").Remove();
            return copy.ToString();
        }

        #region События ChangeManager-а

        /// <summary>
        /// Equals the Port value that the XML requests embed as DIN.
        /// </summary>
        public int DIN { get { return Port; } }

        /// <summary>
        /// Gathers affected devices from three sources: paccl SUBDEVICENO values, explicitly listed
        /// access levels, and card ACCESSLEVEL values. Levels are then resolved to device SDNs
        /// through an acc_levels request for this DIN. Any parse error abandons the whole
        /// notification and only logs it.
        /// </summary>
        public void OnChange(string AChangeInfo)
        {
            try
            {
                var drv = (OwnerClass.Core as IBCore).DeviceManager.GetDriverDevice(Port);
                var xdoc = XDocument.Parse(AChangeInfo);
                if (Logs.Changes)
                    Logs.DebugEvent($"DrvSDN={drv.SDN} TKeyGuardInt.OnChange Changes={AChangeInfo}");

                if (xdoc.Root == null)
                {
                    Logs.ErrorEvent("TKeyGuardInt.OnChange Exception: wrong format changes: " + AChangeInfo);
                    return;
                }

                //Получаем устройства, у которых были изменения
                var changedDevices = new List<int>();
                foreach (var change in xdoc.Root.Elements("change"))
                {
                    foreach (var action in change.Elements("actions").Elements("action"))
                    {
                        if (action.Elements("paccls").Any())
                        {
                            foreach (var paccl in action.Elements("paccls").Elements("paccl"))
                            {
                                if (paccl.Attribute("SUBDEVICENO") != null)
                                    changedDevices.Add(int.Parse(paccl.Attribute("SUBDEVICENO").Value));
                            }
                        }
                    }
                }

                //Получаем список изменённых уровней доступа
                var changedLevels = new List<int>();
                foreach (var change in xdoc.Root.Elements("change"))
                {
                    foreach (var action in change.Elements("actions").Elements("action"))
                    {
                        if (action.Elements("acc_levels").Any())
                        {
                            foreach (var accLevel in action.Elements("acc_levels").Elements("acc_level"))
                            {
                                if (accLevel.Attribute("id") != null)
                                    changedLevels.Add(int.Parse(accLevel.Attribute("id").Value));
                            }
                        }
                    }
                }

                //Добавляем уровни доступа изменённых пропусков
                foreach (var change in xdoc.Root.Elements("change"))
                {
                    foreach (var action in change.Elements("actions").Elements("action"))
                    {
                        if (action.Elements("cards").Any())
                        {
                            foreach (var card in action.Elements("cards").Elements("card"))
                            {
                                if (card.Attribute("ACCESSLEVEL") != null)
                                    changedLevels.Add(int.Parse(card.Attribute("ACCESSLEVEL").Value));
                            }
                        }
                    }
                }

                // Distinct means each level is requested once, even when it is both listed and
                // referenced by several cards.
                changedLevels = changedLevels.Distinct().ToList();
                //Получаем уровни доступа, актуальные для нашего драйвера
                foreach (var levelID in changedLevels)
                {
                    string timeBlockRequestStr = "<?xml version='1.0' encoding='windows-1251'?>" +
                                                 "<info_request source='acc_levels'>" +
                                                 "  <acc_level id='" + levelID + "'>" +
                                                 "    <time_blocks>" +
                                                 "      <devices>" +
                                                 "        <device DIN='" + Port + "'/>" +
                                                 "      </devices>" +
                                                 "    </time_blocks>" +
                                                 "  </acc_level>" +
                                                 "</info_request>";
                    XDocument timeBlockResult = CheckRequest(timeBlockRequestStr);
                    // A level whose request fails is skipped here, whereas
                    // GetFullDataFromChangeManager gives up entirely in that case.
                    if (timeBlockResult.Root != null && Int32.Parse(timeBlockResult.Root.Attribute("status").Value) > 0)
                    {
                        //Добавляем устройства нашего драйвера, входящие в изменённые уровни доступа
                        foreach (var device in timeBlockResult.Root.Elements("acc_level").Elements("time_blocks").Elements("time_block").Elements("devices").Elements("device"))
                        {
                            changedDevices.Add(int.Parse(device.Attribute("sdn").Value));
                        }
                    }
                }
                changedDevices = changedDevices.Distinct().ToList();

                //Определяем контроллеры, которым нужна повторная инициализация
                var needInitControllers = new List<int>();
                foreach (var sdn in changedDevices)
                {
                    // Devices that are not readers from the last Reload are ignored. Example:
                    // changed readers 101 and 102 that both belong to controller 50 yield
                    // controller 50 once after Distinct.
                    var key = FAllKeys.FirstOrDefault(x => x.Item1 == sdn);
                    if (key != null)
                        needInitControllers.Add(key.Item2);
                }

                needInitControllers = needInitControllers.Distinct().ToList();
                foreach (var controllerSdn in needInitControllers)
                {
                    // This is the same event 41 that TimerCallback raises after a reload.
                    OnEvent(controllerSdn, 41, DateTime.Now);
                }
            }
            catch (Exception ex)
            {
                Logs.ErrorEvent("TKeyGuardInt.OnChange Exception: " + ex.Message + ", source: " + ex.Source + ", changes: " + AChangeInfo);
            }
        }

        #endregion

    }
}
