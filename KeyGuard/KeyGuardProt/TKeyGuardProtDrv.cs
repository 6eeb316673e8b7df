/*
 * Starts and stops a KeyGuardThreads object with its TCP listener, keeps the list of configured
 * devices, and passes device states, events and initialization progress on to an IEvents sink.
 * StartServer has to run before AddDevice and FullInit can do anything, since both need the thread
 * object it creates; StopServer drops that object and the log buffer. AddDevice rebuilds
 * ClientList from raw object arrays and keeps a reference to it in FReserveList. If a start fails,
 * that reference is used to push state 5 to every known device and key. Wait and Restore only
 * write log entries.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using KeyGuardCommon;
using KeyGuardDrv;
using Microsoft.Win32;


namespace KeyGuardProt
{
    public class TKeyGuardProtDrv
    {
        /// <summary>
        /// When AddDevice finds this list non-empty, it replaces it rather than just clearing it;
        /// FullInit looks clients up here by SDN.
        /// </summary>
        public TClientList ClientList = new TClientList();

        /// <summary>
        /// Receives every outward notification; DestroyAll sets it to null.
        /// </summary>
        private IEvents FEvents;

        private KeyGuardDrv.KeyGuardThreads FKeyGuardThreads;

        private KeyGuardDrv.KeyGuardLogBuff FKeyGuardLogBuff;

        private string FIPServer;

        private int FPortServer;

        /// <summary>
        /// StartServer overwrites it, so the key passed there, not the constructor's, decides
        /// whether the server starts.
        /// </summary>
        private string FLicKey;

        /// <summary>
        /// After a successful AddDevice this is the same object as ClientList; it survives
        /// StopServer and is read by SetStateAllDev.
        /// </summary>
        private TClientList FReserveList;

        public  TKeyGuardProtDrv(IEvents AEvents, string ALicKey)
        {
            FLicKey = ALicKey;
            FEvents = AEvents;
        }

        /// <summary>
        /// True for any IPv4 or IPv6 text that IPAddress.TryParse accepts; the parsed value is
        /// discarded.
        /// </summary>
        private bool IsAddressValid(string AAddrString)
        {
            IPAddress VAddr;
            return IPAddress.TryParse(AAddrString, out VAddr);
        }

        public void StartServer(string AIPServer, int APortServer, string ALicKey)
        {
            FIPServer = AIPServer;
            FPortServer = APortServer;
            FLicKey = ALicKey;

            // A new buffer is created on every call, even if the key check below fails, and
            // StopServer only touches the most recent one.
            FKeyGuardLogBuff = new KeyGuardLogBuff("KeyGuardLog");
            // Everything else, including UpdateLogStatus(true), runs only when the key equals this
            // fixed literal; otherwise nothing is started or logged.
            if (FLicKey == "KeyGuardBastion2020")
            {
                // Only the upper bound is checked, and this path returns before
                // UpdateLogStatus(true); for example, port 70000 is logged and nothing else
                // happens.
                if (FPortServer > 65535)
                {
                    FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(), string.Format("Данные некорректны. Порт: {0}", FPortServer), true);
                    return;
                }
                else
                {
                    if (IsAddressValid(AIPServer))
                    {
                        // The listener is created only if the host answers a single ICMP echo sent
                        // with Ping's default timeout.
                        Ping VPing = new Ping();
                        if (VPing.Send(AIPServer).Status == IPStatus.Success)
                        {
                            // The thread object gets this driver as its owner and shares the same
                            // log buffer.
                            FKeyGuardThreads = new KeyGuardThreads(this, FKeyGuardLogBuff, FIPServer, FPortServer);
                            FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(), string.Format("Данные корректны: {0}:{1}", FIPServer, FPortServer), true);
                            FKeyGuardThreads.StartTCPListener();
                        }
                        else
                        {
                            FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(), string.Format("Ошибка запуска серавера. IP: {0} не существует.", FIPServer), true);
                            // No thread object exists on this failure path, so devices from an
                            // earlier AddDevice are marked through SetStateAllDev instead.
                            SetStateAllDev();
                        }
                    }
                    else
                    {
                        FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(), string.Format("Ошибка запуска серавера. IP: {0} задан не корректно.", FIPServer), true);
                        SetStateAllDev();
                    }
                }
                // Reached after a successful start or either address failure, but not after the
                // port error.
                FKeyGuardLogBuff.UpdateLogStatus(true);
            }
        }

        public void StopServer()
        {
            // Each step is null-guarded, so StopServer works before StartServer and when called
            // twice, for example by StopServer followed by DestroyAll.
            if (FKeyGuardLogBuff != null)
            {
                FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(), string.Format("Остановка сервера: {0}:{1}", FIPServer, FPortServer), true);
            }
            if (FKeyGuardThreads != null)
            {
                FKeyGuardThreads.StopTCPListener();
            }

            if (FKeyGuardLogBuff != null) {
                FKeyGuardLogBuff.UpdateLogStatus(false);
            }

            // With both cleared, FullInit returns false and AddDevice adds no devices until
            // StartServer runs again; ClientList and FReserveList are kept.
            FKeyGuardThreads = null;
            FKeyGuardLogBuff = null;
            GC.Collect();
        }

        private void SetStateAllDev()
        {
            // Stays null until AddDevice has completed once while a thread object existed.
            if (FReserveList != null)
            {
                foreach (TClient i in FReserveList)
                {
                    // Devices with DevState 0 are skipped; for any other state, the device SDN and
                    // then each of its key SDNs get state 5.
                    if (i.DevState != 0)
                    {
                        FEvents.OnState(i.SDN, 5);
                        foreach (TKey y in i.KeyList)
                        {
                            FEvents.OnState(y.SDN, 5);
                        }
                    }
                }
            }
        }


        public void DestroyAll()
        {
            if (FKeyGuardLogBuff != null)
            {
                FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(), "Разрушение экземпляра класса.", true);
            }
            // Cleared before StopServer, which never reads FEvents.
            FEvents = null;
            StopServer();
        }

        /// <summary>
        /// Only writes a log entry; the listener and the devices keep running, and Restore below
        /// likewise only logs.
        /// </summary>
        public void Wait()
        {
            if (FKeyGuardLogBuff != null)
            {
                FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(), "Работа приостановлена.", true);
            }
        }

        public void Restore()
        {
            if (FKeyGuardLogBuff != null)
            {
                FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(), "Возобновление работы.", true);
            }
        }

        /// <summary>
        /// Добавление/обновление устройства 
        /// </summary>
        /// <param name="ADeviceList"></param>
        public void AddDevice(List<object[]> ADeviceList)
        {
            // Becomes true when a previous device list existed; every new TClient receives it as
            // its edit flag.
            bool VIsEdited = false;

            if (ClientList.Count > 0)
            {
                // ClientList and FReserveList can be the same object, so this also empties the
                // reserve list; if no server is running, both lists stay empty afterwards.
                ClientList.Clear();
                ClientList = new TClientList();
                VIsEdited = true;
            }
            // Without a thread object the input is ignored; for example, AddDevice before
            // StartServer leaves ClientList empty.
            if (FKeyGuardThreads != null)
            {
                // Each array holds [0] an SDN convertible to int, [1] the IP, [2] a value whose
                // text bool.Parse accepts (otherwise it throws) and [3] the key reference list.
                foreach (object[] arrDev in ADeviceList)
                {
                    ClientList.Add(new TClient(this, //FKeyGuardProtDrv
                        FKeyGuardThreads.MessageBuff,
                        FKeyGuardThreads.CommandList, 
                        FKeyGuardLogBuff, 
                        arrDev[3] as List<Tuple<int, int, int, string, string, string>>, //ArrKeyRef
                        Convert.ToInt32(arrDev[0]),//SDN
                        arrDev[1].ToString(),//IP
                        bool.Parse(arrDev[2].ToString()), //Enable or Disable
                        VIsEdited)); //IsEdit
                    // Reads Count of arrDev[3], so element 3 must be a non-null list of exactly
                    // this tuple type.
                    FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(), string.Format("Устройство добавлено:\nSDN - {0}\nIP - {1}\nKeyCount - {2}\n", Convert.ToInt32(arrDev[0]), arrDev[1], (arrDev[3] as List<Tuple<int, int, int, string, string, string>>).Count), true);
                }

                // Shares the list object rather than copying it.
                FReserveList = ClientList;
            }
            GC.Collect();
        }


        /// <summary>
        /// Полная инициализация
        /// </summary>
        /// <param name="ASDN">сдн устройства</param>
        /// <param name="AUserList">список</param>
        /// <returns>могат ли процести начаться</returns>
        public  bool FullInit(int ASDN, List<TUser> AUserList)
        {
            TClient VClient = ClientList.GetClientBySDN(ASDN);
            if (VClient == null) //если не найден в списке
            {
                return false;
            }
            // Any of these three conditions returns false, so a caller cannot tell whether the
            // device state or a stopped server blocked the start.
            if (VClient.DevState == 0 || VClient.DevState == 5 || FKeyGuardThreads == null)  //если устр не в сети, в ошибке или сервер остановлен
            {
                return false;
            }
           
            // An empty user list still returns true: the sink gets progress 0 with ANoData set,
            // and no commands are built.
            if (AUserList.Count > 0)
            {
                FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(), string.Format("SDN {0} Начало полной инициализации. Count: {1}.", ASDN, AUserList.Count), true);
                // Building the command list for this device is handed to the thread object.
                FKeyGuardThreads.CreateInitCMDList(ASDN, AUserList);
            }
            else
            {
                FEvents.InitProgressAndResult(ASDN, 0, true);
                FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(), string.Format("SDN {0} Ошибка начала полной инициализации. UserCount: {1}.", ASDN, AUserList.Count), true);
            }

            return true;
        }

        /// <summary>
        /// Остановка инициализации
        /// </summary>
        /// <param name="ASDN">сдн устр</param>
        public void StopInit(int ASDN)
        {
            // When the server is stopped the call is skipped, and the log line is written only if
            // a buffer exists.
            FKeyGuardThreads?.StopInit(ASDN);
            FKeyGuardLogBuff?.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(), string.Format("SDN {0} Инициализация прервана.", ASDN), true);
        }

        /// <summary>
        /// Установка статуса
        /// </summary>
        /// <param name="ADevSDN">сдн устр</param>
        /// <param name="AState">статус устр</param>
        public void SetState(int ADevSDN, int AState)
        {
            // Forwards the state unchanged to FEvents; SetStateAllDev calls FEvents directly
            // instead of going through here.
            FEvents.OnState(ADevSDN, AState);
        }

        /// <summary>
        /// Отправка резултата инициализации
        /// </summary>
        /// <param name="ASDN">сдн устр</param>
        /// <param name="APercent">код резултата и процента</param>
        /// <param name="ANoData">нет данных для записи</param>
        public void ProgressAndResult(int ASDN, short APercent, bool ANoData = false)
        {
            // Forwards the SDN, percent code and no-data flag unchanged to FEvents.
            FEvents.InitProgressAndResult(ASDN, APercent, ANoData);
        }

        /// <summary>
        /// Событие
        /// </summary>
        /// <param name="ADevSDN">сдн устр</param>
        /// <param name="AMsgID">ид события</param>
        /// <param name="ADateTime">дата и время события</param>
        /// <param name="ACardNo">код ключа</param>
        /// <param name="AModuleNo">номер модуля расширения</param>
        /// <param name="APlaceNo">место на модуле расширения</param>
        public void SetEvent(int ADevSDN, int AMsgID, DateTime ADateTime, string ACardNo = "", int AModuleNo = 0, int APlaceNo = 0)
        {
            // ACardNo defaults to an empty string and module and place to 0 when the caller
            // supplies no card or expansion module data.
            FEvents.OnEvent(ADevSDN, AMsgID, ADateTime, ACardNo, AModuleNo, APlaceNo);
        }

        public void SetDate(DateTime ADate)
        {
        }

    }
}
