/*
 * Keeps one session per device. TClientList finds a session by IP or SDN, and each TClient runs a
 * lock-step loop on its own task that sends one telegram and reads one reply per round. Outgoing
 * telegrams come from the pending InitCommandList first, otherwise from the FCommandList shared by
 * all clients, and otherwise a poll is sent. Replies are framed by the start and end markers and
 * the length field, then pushed into the shared MessageBuff for another thread to decode. Init
 * commands stay queued until RemoveInitCMDByRefNumber matches their reference number, which also
 * drives progress reporting, while a 25 s timer and SetDevEvent track device state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using KeyGuardProt;

namespace KeyGuardDrv
{
    public class TClientList : List<TClient>
    {
        public void StopAllClient()
        {
            if (Count > 0)
                foreach (var Item in this)
                    Item.StopClient();
        }
        /// <summary>
        /// Every match is assigned in turn, so the last client with that IP wins. If none matches,
        /// or the list is empty, the result is null.
        /// </summary>
        public TClient GetClientByIP(string AIP)
        {
            TClient Result = null;
            if (Count > 0)
                foreach (var Item in this.Where(Item => (Item.IP == AIP)))
                    Result = Item;
            return Result;
        }
        /// <summary>
        /// Same rule as GetClientByIP: the last match wins and no match gives null.
        /// </summary>
        public TClient GetClientBySDN(int ASDN)
        {
            TClient Result = null;
            if (Count > 0)
                foreach (var Item in this.Where(Item => (Item.SDN == ASDN)))
                    Result = Item;
            return Result;
        }

    }
    public class TClient
    {
        /// <summary>
        /// Shared with the processing thread. Parsed replies are added here and consumed elsewhere.
        /// </summary>
        private readonly MessageBuff MessageBuff;
        public TcpClient Client;// - TCP клиент.
        public readonly string IP;
        public readonly int SDN;
        public byte[] SerialNumber; // - Серийный номер клиента;
        public bool IsConnect;
        public readonly bool WriteLogFlag;
        /// <summary>
        /// Holds 0 after construction and afterwards 34, 44 or 5 as set by SetDevEvent.
        /// </summary>
        public int DevState;
        public bool KeyStateActual;
        public bool RequestingUnknownKeys;
        public int Progress;
        /// <summary>
        /// Denominator for the percentage in RemoveInitCMDByRefNumber. It is expected to hold the
        /// init list size at the start of a run.
        /// </summary>
        public int InitCountProgress;
        public int InitCount { get { return InitCommandList.Count; } }
        public readonly TKeyList KeyList = new TKeyList();
        /// <summary>
        /// Pairs a command type name, used only in the failure log, with its telegram. An entry
        /// leaves the list when its reply is acknowledged.
        /// </summary>
        public readonly List<Tuple<string, TTelegram>> InitCommandList = new List<Tuple<string, TTelegram>>();
        private System.Timers.Timer ClientConnectTimer;
        private CancellationTokenSource FCancel;
        public int PanelBreakStatus = 1 /*0-правда,1-ложь,2-неизвестно*/;
        private bool FIsRecreation;
        private readonly List<TTelegram> FCommandList;
        private readonly TKeyGuardProtDrv FKeyGuardProtDrv;
        private readonly KeyGuardLogBuff FKeyGuardLogBuff;        
        public Guid InitGuid= Guid.NewGuid();
        public int UserWriteCount = 1;


        /// <summary>
        /// The timer is enabled here, so a device that never gets ResetTimer reaches the timeout
        /// event 25 s after creation.
        /// </summary>
        public TClient(TKeyGuardProtDrv AKeyGuardProtDrv, MessageBuff AMessageBuff, List<TTelegram> ACommandList, KeyGuardLogBuff AKeyGuardLogBuff, List<Tuple<int, int, int, string,string,string>> AKeyList, int ASDN, string AIP, bool AWriteLogFlag, bool AIsRecreation)
        {//AKeyList = Port + NumberOfBase + NumberOfKey + KeyName + KeyType + AddParam
            FKeyGuardProtDrv = AKeyGuardProtDrv;
            MessageBuff = AMessageBuff;
            FCommandList = ACommandList;
            SDN = ASDN;
            IP = AIP;
            WriteLogFlag = AWriteLogFlag;
            FIsRecreation = AIsRecreation;
            DevState = 0;
            FKeyGuardLogBuff = AKeyGuardLogBuff;
            ClientConnectTimer = new System.Timers.Timer(25000);
            if (AKeyList.Count > 0)
                foreach (var Key in AKeyList)
                    KeyList.Add(new TKey(FKeyGuardProtDrv, Key.Item3, Key.Item1, Key.Item2, Key.Item4, Key.Item5,Key.Item6));
            ClientConnectTimer.Elapsed += TimerCallback;
            ClientConnectTimer.AutoReset = true;
            ClientConnectTimer.Enabled = true;
            FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(),
                string.Format("Клиент создан:\nSDN-{0}\nIP-{1}\n", SDN, IP), AWriteLogFlag);
        }

        /// <summary>
        /// Each call makes a new token, so a loop started earlier is stopped only through the token
        /// that RecreateClient or StopClient cancels.
        /// </summary>
        public void RunTask()
        {
            FCancel = new CancellationTokenSource();
            Task.Factory.StartNew(() =>
            {
                HandleDevice(FCancel.Token);
            }, FCancel.Token);
        }

        public void RemoveInitCMDByRefNumber(byte[] ARefNumber, bool AStatus)
        {
            try
            {
                if (InitCommandList.Count > 0)
                {
                    // Iterates over a snapshot of the sent entries, because Remove on the live
                    // list inside its own foreach would throw.
                    foreach (var Init in InitCommandList.Where(CMD => (CMD.Item2.MessageSend)).ToList())
                    {
                        if (Init.Item2.RefNum.SequenceEqual(ARefNumber) && Init.Item2.MessageSend)
                        {
                            if (AStatus)
                            {
                                if (InitCommandList.Count != 0)
                                {
                                    // Computed before this entry is removed. With
                                    // InitCountProgress 10 and 4 entries left, Progress is 100 -
                                    // 400/10 = 60. A zero InitCountProgress throws here, and the
                                    // catch below logs it.
                                    Progress = 100 - ((InitCount * 100) / InitCountProgress);
                                    if (Progress != 100)
                                        FKeyGuardProtDrv.ProgressAndResult(SDN, Convert.ToInt16(Progress),false);
                                }
                                else
                                if (Progress == 100)
                                    UserWriteCount = 1;
                                InitCommandList.Remove(Init);
                            }
                            else
                            {
                                // On a negative acknowledgement the whole init run is abandoned:
                                // -1 is reported, the queue is emptied and key state is
                                // re-requested from scratch.
                                FKeyGuardProtDrv.ProgressAndResult(SDN, -1, false);
                                UserWriteCount = 1;
                                InitCountProgress = 0;
                                FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(),
                                    "Ошибка при инициализации.\nТип команды:" + Init.Item1 + "\nКоманда:" + BitConverter.ToString(Init.Item2.ReadyTelegram),WriteLogFlag);
                                InitCommandList.Clear();
                                Progress = 0;
                                // RequestingUnknownKeys is cleared first because
                                // RequestListOfUnknownKeys does nothing while it is true.
                                RequestingUnknownKeys = false;
                                KeyStateActual = false;
                                KeyList.ResetKeyVisibleState();
                                // Restores the 1500 ms receive timeout that TCPServer sets on
                                // connect.
                                Client.Client.ReceiveTimeout = 1500;
                                RequestListOfUnknownKeys();
                                return;
                            }
                         }
                    }
                    // Once the last acknowledgement has removed the final entry, 100 is reported
                    // and the same reset as on failure is done, without the error log.
                    if (InitCommandList.Count == 0)
                    {
                        FKeyGuardProtDrv.ProgressAndResult(SDN, Convert.ToInt16(100), false);
                        Progress = 0;
                        RequestingUnknownKeys = false;
                        KeyStateActual = false;
                        KeyList.ResetKeyVisibleState();
                        Client.Client.ReceiveTimeout = 1500;
                        RequestListOfUnknownKeys();
                    }
                        
                }
            }
            catch (Exception e)
            {
                FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(),
                    string.Format("Исключение:\n{0}\n", e),WriteLogFlag);
            }
        }

        public void ResetTimer()
        {
            // Stop then Start restarts the full 25 s interval, so each call postpones the timeout.
            ClientConnectTimer.Stop();
            ClientConnectTimer.Start();        
        }

        private void TimerCallback(Object source, ElapsedEventArgs e)
        {
            // State 5 means the timeout was already handled. Otherwise every pending init command
            // is marked unsent, so GetCMDByDevIP resends them after reconnecting.
            if (DevState != 5)
            {
                if (InitCommandList.Count != 0)
                {
                    FKeyGuardProtDrv.ProgressAndResult(SDN, -1, false);
                    foreach (var x in InitCommandList)
                        x.Item2.MessageSend = false;
                }
                SetDevEvent(2, DateTime.Now);
                // The timer stays stopped until ResetTimer restarts it, so the timeout is raised
                // once per silence.
                ClientConnectTimer.Stop();
            }
            GC.Collect();
        }
        
        public void RecreateClient() //- Переподключение клиента;
        {
            // Cancelling stops the old HandleDevice loop. The new source made here is replaced
            // again by RunTask.
            if (FCancel != null) FCancel.Cancel();
            FCancel = new CancellationTokenSource();
            IsConnect = false;
            if (Client != null)
            {
                Client.Close();
                Client = null;
            }
            GC.Collect();
            FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(),
                    string.Format("Переподключение:\nSDN-{0}\nIP-{1}\n", SDN, IP), WriteLogFlag);
        }

        public void StopClient()
        {
            ClientConnectTimer.Stop();
            // After this, the timer is gone for this object.
            ClientConnectTimer = null;
            if (IsConnect)
            {
                if (FCancel != null) FCancel.Cancel();
                FCancel = new CancellationTokenSource();
                IsConnect = false;
                if (Client != null)
                {
                    Client.Close();
                    Client = null;
                }
            }
            GC.Collect();
            FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(),
                   string.Format("Связь с клиентов закрыта:\nSDN-{0}\nIP-{1}\n", SDN, IP), WriteLogFlag);
        }

        private bool ReadFromTCP(NetworkStream AStream, ref byte[] ATargetArray, int AByteCount,byte[] ACompareArray = null)//- Читает из сетевого потока определенное количество байт
        {
            // A count of zero reads nothing and returns true, appending no bytes.
            if (AByteCount < 0)
                return false;
            var Buffer = new Byte[AByteCount];
            int Offset = 0;
            while (Offset < AByteCount)
            {
                // Read returns 0 when the peer closes the connection, ending the loop with a short
                // count. A receive timeout throws instead, and HandleDevice catches it.
                int Received = AStream.Read(Buffer, Offset, AByteCount - Offset);
                if (Received <= 0)
                    break;
                Offset += Received;
            }
            if (Offset == AByteCount)
            {
                // With a compare array, the block is appended only if it matches exactly. A
                // mismatch returns false and leaves ATargetArray unchanged.
                if (ACompareArray != null && Buffer.SequenceEqual(ACompareArray))
                    {
                        ATargetArray = ATargetArray.Concat(Buffer).ToArray();
                        return true; 
                    }
                if (ACompareArray == null)
                {
                    ATargetArray = ATargetArray.Concat(Buffer).ToArray();
                    return true; 
                }
                return false;
            }
            return false;
        }

        public void SetDevEvent(int AEventNum, DateTime ADate)
        {
            switch (AEventNum)
            {
                case 1:// "Переподключение устройства";
                    // The first reconnect event after creation with AIsRecreation only sets state
                    // 34 without raising an event, then clears the flag.
                    if (FIsRecreation)
                    {
                        FKeyGuardProtDrv.SetState(SDN, 34);
                        DevState = 34;
                        FIsRecreation = false;
                    }
                    else
                    {
                        // Suppresses a duplicate event while already in state 34 or 44.
                        if ((DevState == 34) || (DevState == 44))
                            return;
                        FKeyGuardProtDrv.SetEvent(SDN, AEventNum, ADate, "", 0, 0);
                        DevState = 34;
                    }
                    break;
                    //Ожидание соединения;
                case 2:// "Тайм-аут за подключения устройства";// Через 25 с сработает таймер и устройство уйдет на ожидание подключения, если нет БД и ключей.
                    // Raised once per entry into state 5. UpdateStatChild then marks all keys as
                    // troubled so they are queried again.
                    if (DevState == 5)
                        return;
                    FKeyGuardProtDrv.SetEvent(SDN, AEventNum, ADate, "", 0, 0);
                    DevState = 5;
                    UpdateStatChild();
                    break;
                case 11:// "Отсутствует подключение к точке доступа или к Интернету";
                    FKeyGuardProtDrv.SetEvent(SDN, AEventNum, ADate, "", 0, 0);
                    DevState = 44;
                    break;
                case 12:// "Закончилась ошибка отсутствия обмена с точкой доступа";
                    // Raised only when leaving state 44. In any other state the call does nothing,
                    // as do event numbers not handled here.
                    if (DevState != 44)
                        return;
                    FKeyGuardProtDrv.SetEvent(SDN, AEventNum, ADate, "", 0, 0);
                    DevState = 34;
                    break;
            }
        }

        public void ResetSensorState() //- Сбрасывает состояние датчика вскрытия корпуса;
        {
            var Data = new Byte[4];
            Data[0] = 0x00;
            Data[1] = 0x00;
            Data[2] = 0x00;
            Data[3] = 0x00;
            // Queued on the shared list, so it is sent by the next GetCMDByDevIP that matches this
            // IP and has no init commands pending.
            FCommandList.Add(new TTelegram(IP, 8, SerialNumber, KeyGuardThreads.CmdTypeWrite, 0x40, Data, Guid.Empty));
            PanelBreakStatus = 1;

        }

        public void RequestListOfUnknownKeys() // - Запрос списка новых/неопознанных ключей;
        {
            // The flag keeps a second request from being queued until UpdateStatChild or
            // RemoveInitCMDByRefNumber clears it.
            if (RequestingUnknownKeys) return;
            var Data = new Byte[4];
            Data[0] = 0x00;
            Data[1] = 0x00;
            Data[2] = 0x00;
            Data[3] = 0x00;
            FCommandList.Add(new TTelegram(IP, 15, SerialNumber, KeyGuardThreads.CmdTypeRequest, KeyGuardThreads.CmdUnknownKeys, Data, Guid.Empty));
            RequestingUnknownKeys = true;
        }
        
        public void RequestStatKeys() //- Запрос состояния сухого контакта (ключей и БД)
        {
            // KeyStateActual makes this a no-op until it is cleared, so repeated calls queue the
            // batch once.
            if (KeyList.Count == 0) return;
            if (KeyStateActual) return;
            ResetSensorState();
            if (KeyList.Count > 0)
            {
                // One state request is queued per known key, with NumberOfBase encoded by
                // AuxiliaryFunction.INT2LE as the data.
                foreach (var key in KeyList)
                    if (key.TheKeyIsKnown)
                    {
                        var Data = AuxiliaryFunction.INT2LE(key.NumberOfBase);
                        FCommandList.Add(new TTelegram(IP, 15, SerialNumber, KeyGuardThreads.CmdTypeRequest, KeyGuardThreads.CmdKeyState, Data, Guid.Empty));
                    }
            }
            KeyStateActual = true;
        }

        private void UpdateStatChild()
        {
            if (KeyList.Count > 0)
            {
                foreach (var key in KeyList)
                    key.UpdatingStatus(KeyGuardThreads.KeyStateTrouble);
                // Clearing both flags lets the next RequestListOfUnknownKeys and RequestStatKeys
                // queue fresh requests.
                RequestingUnknownKeys = false;
                KeyStateActual = false;
            }
        }

        private TTelegram GetCMDByDevIP()
        {
            TTelegram Result=null;
            lock (FCommandList) // - Список общий для всех ключниц и потока обработки ответов
            {
            // Shared commands are picked only when no init command is waiting, and only the first
            // unsent one addressed to this IP.
            if ((InitCommandList.Count == 0) && (FCommandList.Count != 0))
            {
                Result = FCommandList.FirstOrDefault(CMD => CMD.MessageSend == false && CMD.DevIP == IP);
            }
            if (InitCommandList.Count != 0)
            {
                // An unsent init command takes priority over anything on the shared list.
                Result = InitCommandList.FirstOrDefault(CMD => CMD.Item2.MessageSend == false)?.Item2;
            }
            if (Result != null)
            {
                // Shared commands with an empty InitCMDGuid are removed once picked, so they are
                // sent at most once. Other entries remain where they are.
                if (Result.InitCMDGuid == Guid.Empty)
                    FCommandList.Remove(Result);
                return Result;
            }
            }
            return null;
        }

        private void SendMessage() //- Отправка сообщения от сервера к клиенту
        {
            try
            {
                var ViOut = GetCMDByDevIP();
                NetworkStream stream = Client.GetStream();

                if (ViOut == null)
                {
                    var Data = new Byte[4];
                    // With nothing queued, a poll telegram with ident 0xE5 and four zero data
                    // bytes keeps the lock-step exchange going.
                    ViOut = new TTelegram(IP, 0xE5, SerialNumber, KeyGuardThreads.CmdTypePoll, KeyGuardThreads.CmdPoll, Data, Guid.Empty);
                }

                byte[] MessageSend = ViOut.ReadyTelegram.ToArray();
                stream.Write(MessageSend, 0, MessageSend.Length);                
                // Set only after Write succeeds, so an init command whose write throws stays
                // unsent and is picked again.
                ViOut.MessageSend = true;
                FKeyGuardLogBuff.AddMessage("DebugEvent", TLogConst.GetCurrentMethod(),
                                            "[Исходящее] " + BitConverter.ToString(ViOut.ReadyTelegram), WriteLogFlag);
            }
            catch (Exception e)
            {
                FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(),
                                            string.Format("Исключение:\nSDN-{0}\nIP-{1}\n{2}\n", SDN, IP, e), WriteLogFlag);
            }
            // Paces the exchange: about 130 ms after each send, plus 140 ms after each reply in
            // HandleDevice.
            Thread.Sleep(130);
        }

        private void HandleDevice(CancellationToken ACancellationToken) //- Состояние взаимодействия с клиентом
        {
            if (ACancellationToken.IsCancellationRequested)
                return;
            NetworkStream stream = null;
            try
            {
                // Получаем входящий и исходящий потоки для обмена сообщениями.
                stream = Client.GetStream();

                // Each round sends one telegram and then must read one complete reply. Any failed
                // read returns, and the finally block closes the connection.
                while (IsConnect)
                {
                    SendMessage();
                    if (ACancellationToken.IsCancellationRequested)
                        return;
                    Byte[] ReadBuffer = { };
                    // The reply must begin with TTelegram.Start. A mismatch ends the session.
                    if (!ReadFromTCP(stream, ref ReadBuffer, 4, TTelegram.Start)) return;//- Заголовок начала телеграммы;
                    // These 14 bytes run up to the end of the two-byte length field, so the buffer
                    // now holds 18 bytes.
                    if (!ReadFromTCP(stream, ref ReadBuffer, 14, null))return;//- Контроль четности данных в пакете.
                    // The length field is read little-endian from buffer bytes 16 and 17. Bytes
                    // 0x28 and 0x00 give 40, so 26 more bytes follow, then the 4-byte end marker,
                    // for 48 in total.
                    UInt16 Length = ((UInt16)(ReadBuffer[(ReadBuffer.Count() - 2)] + (ReadBuffer[(ReadBuffer.Count() - 1)] * 0x100)));
                    // A length below 14 would make the next read count negative.
                    if (Length < 14) return;
                    if (!ReadFromTCP(stream, ref ReadBuffer, (Length - 14), null)) return;
                    if (!ReadFromTCP(stream, ref ReadBuffer, 4, TTelegram.End)) return;
                    if (ACancellationToken.IsCancellationRequested)
                        return;
                    // Taken once from the first reply: bytes 18–21, the field that Message stores
                    // as SRC, are then used as the client serial number in every outgoing
                    // telegram.
                    if (SerialNumber == null)
                        SerialNumber = new Byte[] { ReadBuffer[18], ReadBuffer[19], ReadBuffer[20], ReadBuffer[21] };//- Серийный номер клиента;
                    // MessageBuff.Add locks the buffer, since several client tasks add to it
                    // concurrently.
                    MessageBuff.Add(new Message(ReadBuffer.ToList(), this.IP));                    
                    FKeyGuardLogBuff.AddMessage("DebugEvent", TLogConst.GetCurrentMethod(),
                                            "[Входящее] " + BitConverter.ToString(ReadBuffer) + '\n', WriteLogFlag);
                    if (ACancellationToken.IsCancellationRequested)
                        return;
                    Thread.Sleep(140);
                }
            }
            catch (Exception e)
            {
                FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(),
                                            string.Format("Исключение:\nSDN-{0}\nIP-{1}\n{2}\n", SDN, IP, e), WriteLogFlag);
            }
            finally
            {
                // Closing here runs on every exit path, including cancellation and read failures,
                // so the socket is not left open.
                if (stream != null)
                    stream.Close();
                if (Client != null)
                    Client.Close();
            }
        }
    }
}
