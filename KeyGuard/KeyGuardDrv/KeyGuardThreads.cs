/*
 * Протокол обмена с ключницей KeyGuard (как его понимает драйвер)
 *
 * Телеграмма (TTelegram строит, Message разбирает), числа - младший байт первый:
 *   0  Start 4 (A5 5A B6 6B)   4 EncrType 2   6 EncrKey 2   8 Signature 4   12 DestReal 2
 *   14 TTL 1   15 ProtVer 1   16 Length 2 = длина всей телеграммы - 8 (без Start и End)
 *   18 SRC 4 - серийный номер отправителя (сервер 00 00 00 F0, ключница - свой; TClient берет его из первого ответа)
 *   22 DST 4 - серийный номер получателя
 *   26 REF 2 - номер передачи сервера (RefMessageNumber), ответ ключницы повторяет его
 *   28 BCC 1   29 CMDType 1   30 DevType 1   31 CMD 1   32 Time 4   36 User 4
 *   40 Data (не меньше 4 байт)   конец: End 4 (B8 8B C9 9C)
 * Сервер шлет одну телеграмму (команду из очереди или опрос) и читает один ответ.
 * Ответ ключницы повторяет CMDType, DevType, CMD и REF команды; данные ответа:
 *   0x81/0x40 сброс датчика вскрытия корпуса   -> [статус 1]
 *   0x81/0x51 очистка базы пользователей (инициализация, данные 4 нуля)   -> [статус 1]
 *   0x81/0x50 запись пользователя (инициализация):
 *             [номер пользователя 4][имя 32, UTF-8, нули][PIN 6, ASCII, нули][карта 8][N 1][N x номер места ключа 4]
 *             -> [статус 1]; статус 0 - принято, иначе отказ
 *   0x82/0xF3 запрос новых/неопознанных ключей -> [N 4][N x номер места 4] - места с ключами, которых ключница не знает
 *   0x82/0xF0 состояние ключа, данные [номер места 4] -> [номер места 4][1 - ключ на месте, 0 - выдан]
 *   0xA2/0x31 опрос (DevType 0xE5) -> [событие 1][...]; события ключницы приходят только ответами на опрос:
 *             0 - нет событий; 1 - ключ выдан, 2 - ключ возвращен: [номер места 4][модуль 1][место 1][карта 8];
 *             3 - вскрытие корпуса; 4 - нет связи с точкой доступа; 5 - связь с точкой доступа восстановлена
 * Номер карты - 8 байт, как TUser.CardNo (long), в событие уходит строкой HEX (как FC ядра).
 *
 * Состояния (TBastionDevStates): ключница 34 - на связи (pstActive), 5 - нет связи (pstTrouble);
 *   ключ 1 - на месте (pstNormal), 20 - выдан (pstOut), 5 - неизвестен ключнице или нет связи (pstTrouble).
 * События: 1 - подключение, 2 - тайм-аут связи, 11/12 - нет/есть связь с точкой доступа (TClient.SetDevEvent);
 *   20 - ключ выдан, 21 - ключ возвращен (на SDN ключа, с картой, модулем и местом), 22 - вскрытие корпуса (на SDN ключницы);
 *   3, 4, 5, 6, 41 - инициализация и конфигурация (TKeyGuardInt).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using KeyGuardCommon;
using KeyGuardProt;

namespace KeyGuardDrv
{
    /// <summary>
    /// Owns the TCP server and one background thread for replies. MessageBuff and CommandList
    /// themselves serve as the lock objects.
    /// </summary>
    public class KeyGuardThreads // - Сервер ключниц и поток обработки их ответов
    {
        public const byte CmdTypeWrite = 0x81;
        public const byte CmdWriteUser = 0x50;
        public const byte CmdClearUsers = 0x51;
        public const byte CmdTypeRequest = 0x82;
        public const byte CmdKeyState = 0xF0;
        public const byte CmdUnknownKeys = 0xF3;
        public const byte CmdTypePoll = 0xA2;
        public const byte CmdPoll = 0x31;

        public const byte EvKeyTaken = 1;
        public const byte EvKeyReturned = 2;
        public const byte EvCaseOpened = 3;
        public const byte EvAPLost = 4;
        public const byte EvAPRestored = 5;

        public const int KeyStateInPlace = 1;// - pstNormal
        public const int KeyStateTaken = 20;// - pstOut
        public const int KeyStateTrouble = 5;// - pstTrouble
        public const int MsgKeyTaken = 20;
        public const int MsgKeyReturned = 21;
        public const int MsgCaseOpened = 22;

        /// <summary>
        /// Lock MessageBuff whenever it is touched; the handler thread empties it under that lock.
        /// </summary>
        public readonly MessageBuff MessageBuff = new MessageBuff();
        /// <summary>
        /// This lock also guards each client's InitCommandList and init counters, and HandleMessage
        /// runs while holding it.
        /// </summary>
        public readonly List<TTelegram> CommandList = new List<TTelegram>();
        private readonly TKeyGuardProtDrv FKeyGuardProtDrv;
        private readonly KeyGuardLogBuff FKeyGuardLogBuff;
        private readonly string FIP;
        private readonly int FPort;
        private TCPServer FTCPServer;
        private Thread FMessageThread;
        /// <summary>
        /// Volatile, so the handler loop sees a stop without taking a lock.
        /// </summary>
        private volatile bool FIsWorking;

        public KeyGuardThreads(TKeyGuardProtDrv AKeyGuardProtDrv, KeyGuardLogBuff AKeyGuardLogBuff, string AIP, int APort)
        {
            FKeyGuardProtDrv = AKeyGuardProtDrv;
            FKeyGuardLogBuff = AKeyGuardLogBuff;
            FIP = AIP;
            FPort = APort;
        }

        public void StartTCPListener()
        {
            // A second start while running is ignored.
            if (FIsWorking)
                return;
            FIsWorking = true;
            FTCPServer = new TCPServer(FKeyGuardProtDrv, FKeyGuardLogBuff, FIP, FPort);
            FMessageThread = new Thread(MessageHandler) { IsBackground = true, Name = "KeyGuardMessages" };
            FMessageThread.Start();
        }

        public void StopTCPListener()
        {
            if (!FIsWorking)
                return;
            // The flag is cleared first so the handler loop ends. Join waits at most 1 s, and the
            // background thread cannot keep the process alive.
            FIsWorking = false;
            if (FTCPServer != null)
                FTCPServer.Stop();
            if (FMessageThread != null)
                FMessageThread.Join(1000);
            // Pending replies and commands are discarded, so a restart begins empty.
            lock (MessageBuff)
                MessageBuff.Clear();
            lock (CommandList)
                CommandList.Clear();
            FTCPServer = null;
        }

        /// <summary>
        /// Список команд полной инициализации: очистка базы пользователей и запись каждого пользователя
        /// </summary>
        /// <param name="ASDN">сдн устр</param>
        /// <param name="AUserList">пользователи</param>
        public void CreateInitCMDList(int ASDN, List<TUser> AUserList)
        {
            TClient VClient = FKeyGuardProtDrv.ClientList.GetClientBySDN(ASDN);
            // An unknown SDN queues nothing and reports nothing.
            if (VClient == null)
                return;
            lock (CommandList)
            {
                // Rebuilt under the CommandList lock, so the handler cannot remove entries halfway
                // through. A fresh InitGuid goes into every telegram of this run.
                VClient.InitCommandList.Clear();
                VClient.InitGuid = Guid.NewGuid();
                // The first command is always the user-base clear with 4 zero bytes, since
                // telegram data is at least 4 bytes.
                VClient.InitCommandList.Add(Tuple.Create("Очистка базы пользователей",
                    new TTelegram(VClient.IP, 8, VClient.SerialNumber, CmdTypeWrite, CmdClearUsers, new byte[4], VClient.InitGuid)));
                // User numbers run from 1 in list order. For example, 3 users give 4 commands and
                // InitCountProgress 4.
                int VUserNo = 1;
                foreach (var User in AUserList)
                {
                    VClient.InitCommandList.Add(Tuple.Create(string.Format("Запись пользователя {0} ({1})", VUserNo, User.Name),
                        new TTelegram(VClient.IP, 8, VClient.SerialNumber, CmdTypeWrite, CmdWriteUser, UserData(VClient, VUserNo, User), VClient.InitGuid)));
                    VUserNo++;
                }
                VClient.InitCountProgress = VClient.InitCommandList.Count;
                VClient.Progress = 0;
                VClient.UserWriteCount = 1;
                if (VClient.Client != null)
                    VClient.Client.ReceiveTimeout = 5000;// - Запись в ключницу идет дольше опроса
            }
            FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(),
                string.Format("SDN {0} Команд инициализации: {1}", ASDN, VClient.InitCountProgress), VClient.WriteLogFlag);
        }

        /// <summary>
        /// Остановка инициализации
        /// </summary>
        /// <param name="ASDN">сдн устр</param>
        public void StopInit(int ASDN)
        {
            TClient VClient = FKeyGuardProtDrv.ClientList.GetClientBySDN(ASDN);
            if (VClient == null)
                return;
            lock (CommandList)
            {
                // An empty list lets HandleMessage resume unknown-key requests.
                VClient.InitCommandList.Clear();
                VClient.InitCountProgress = 0;
                VClient.Progress = 0;
                VClient.UserWriteCount = 1;
                if (VClient.Client != null)
                    VClient.Client.ReceiveTimeout = 1500;
            }
        }

        /// <summary>
        /// Layout 4+32+6+8+1+4N bytes; a user with 2 keys gives 59 bytes. A null Keys list sends a
        /// count of 0.
        /// </summary>
        private static byte[] UserData(TClient AClient, int AUserNo, TUser AUser)
        {
            var VData = new List<byte>();
            VData.AddRange(AuxiliaryFunction.INT2LE(AUserNo));
            VData.AddRange(FixedBytes(Encoding.UTF8.GetBytes(AUser.Name ?? ""), 32));
            VData.AddRange(FixedBytes(Encoding.ASCII.GetBytes(AUser.Pass ?? ""), 6));
            VData.AddRange(FixedBytes(AUser.CardNo ?? new byte[0], 8));
            // Key place numbers follow the client's KeyList order, not the order of the user's
            // Keys.
            var VKeys = AClient.KeyList.Where(Key => AUser.Keys != null && AUser.Keys.Contains(Key.SDN)).ToList();// - SDN ключей в места ключницы
            VData.Add((byte)VKeys.Count);
            foreach (var Key in VKeys)
                VData.AddRange(AuxiliaryFunction.INT2LE(Key.NumberOfBase));
            return VData.ToArray();
        }

        /// <summary>
        /// Pads with zeros or cuts to ALength: 3 bytes into 6 gives b1 b2 b3 00 00 00.
        /// </summary>
        private static byte[] FixedBytes(byte[] ASource, int ALength)
        {
            var VResult = new byte[ALength];
            Array.Copy(ASource, VResult, Math.Min(ASource.Length, ALength));
            return VResult;
        }

        private void MessageHandler() //- Поток обработки ответов ключниц
        {
            while (FIsWorking)
            {
                List<Message> VMessages;
                lock (MessageBuff)
                {
                    // The contents are swapped out under the lock, so the TCP side is not blocked
                    // while replies are processed.
                    VMessages = MessageBuff.ToList();
                    MessageBuff.Clear();
                }
                if (VMessages.Count == 0)
                {
                    Thread.Sleep(10);
                    continue;
                }
                foreach (var VMessage in VMessages)
                {
                    try
                    {
                        // The lock is taken per message, so init can be started or stopped between
                        // messages. One failing message is logged whatever the client log flag is,
                        // and the loop continues.
                        lock (CommandList)
                            HandleMessage(VMessage);
                    }
                    catch (Exception e)
                    {
                        FKeyGuardLogBuff.AddMessage("WriteOnlyTXT", TLogConst.GetCurrentMethod(),
                            string.Format("Исключение:\nIP-{0}\n{1}\n", VMessage.DevIP, e), true);
                    }
                }
            }
        }

        private void HandleMessage(Message AMessage)
        {
            // Replies from IPs with no client are ignored.
            TClient VClient = FKeyGuardProtDrv.ClientList.GetClientByIP(AMessage.DevIP);
            if (VClient == null)
                return;
            var VEvent = AMessage.Telegram;
            var VData = VEvent.Data ?? new byte[0];
            // Any reply, of any type, resets the timer and raises connection event 1.
            VClient.ResetTimer();
            VClient.SetDevEvent(1, DateTime.Now);

            if (VEvent.CMDType == CmdTypeWrite && (VEvent.CMD == CmdWriteUser || VEvent.CMD == CmdClearUsers))
                VClient.RemoveInitCMDByRefNumber(VEvent.REF, VData.Length > 0 && VData[0] == 0);
            else if (VEvent.CMDType == CmdTypeRequest && VEvent.CMD == CmdUnknownKeys)
                UnknownKeysAnswer(VClient, VData);
            else if (VEvent.CMDType == CmdTypeRequest && VEvent.CMD == CmdKeyState)
            {
                // Needs place 4 + flag 1. Flag 1 means in place, any other value means taken.
                if (VData.Length >= 5)
                {
                    TKey VKey = VClient.KeyList.GetKeyByNumberOfBase(BitConverter.ToInt32(VData, 0));
                    if (VKey != null)
                        VKey.UpdatingStatus(VData[4] == 1 ? KeyStateInPlace : KeyStateTaken);
                }
            }
            else if (VEvent.CMDType == CmdTypePoll && VEvent.CMD == CmdPoll && VData.Length > 0)
                PollAnswer(VClient, VData);

            // Unknown keys are requested only when no request is pending and no init command is
            // queued, so the two never interleave.
            if (!VClient.RequestingUnknownKeys && VClient.InitCommandList.Count == 0)
                VClient.RequestListOfUnknownKeys();
        }

        private void UnknownKeysAnswer(TClient AClient, byte[] AData)
        {
            var VUnknown = new HashSet<int>();
            // The loop stops at the count or at the end of the data, whichever comes first. Count
            // 3 with 12 bytes reads 2 places, and a negative count reads none.
            int VCount = AData.Length >= 4 ? BitConverter.ToInt32(AData, 0) : 0;
            for (int i = 0; i < VCount && 8 + i * 4 <= AData.Length; i++)
                VUnknown.Add(BitConverter.ToInt32(AData, 4 + i * 4));
            foreach (var Key in AClient.KeyList)
            {
                // Every key is re-evaluated. Known keys keep their status until state replies
                // arrive; unknown ones are forced to trouble.
                Key.TheKeyIsKnown = !VUnknown.Contains(Key.NumberOfBase);
                if (!Key.TheKeyIsKnown)
                    Key.UpdatingStatus(KeyStateTrouble);
            }
            AClient.RequestStatKeys();
        }

        private void PollAnswer(TClient AClient, byte[] AData)
        {
            var VNow = DateTime.Now;
            // Unlisted codes, including 0, raise nothing.
            switch (AData[0])
            {
                case EvKeyTaken:
                case EvKeyReturned:
                    // 15 = event 1 + place 4 + module 1 + place 1 + card 8.
                    if (AData.Length < 15)
                        return;
                    bool VTaken = AData[0] == EvKeyTaken;
                    TKey VKey = AClient.KeyList.GetKeyByNumberOfBase(BitConverter.ToInt32(AData, 1));
                    // The card becomes hex without leading zeros: bytes 01 02 00 00 00 00 00 00
                    // give "201".
                    string VCardNo = BitConverter.ToInt64(AData, 7).ToString("X");
                    if (VKey != null)
                        VKey.UpdatingStatus(VTaken ? KeyStateTaken : KeyStateInPlace);
                    // A place missing from KeyList sends the event to the keybox SDN instead.
                    FKeyGuardProtDrv.SetEvent(VKey != null ? VKey.SDN : AClient.SDN, VTaken ? MsgKeyTaken : MsgKeyReturned, VNow, VCardNo, AData[5], AData[6]);
                    break;
                case EvCaseOpened:
                    AClient.PanelBreakStatus = 0;
                    FKeyGuardProtDrv.SetEvent(AClient.SDN, MsgCaseOpened, VNow);
                    break;
                case EvAPLost:
                    AClient.SetDevEvent(11, VNow);
                    break;
                case EvAPRestored:
                    AClient.SetDevEvent(12, VNow);
                    break;
            }
        }
    }
}
