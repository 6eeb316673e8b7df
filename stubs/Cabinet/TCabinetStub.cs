// ЗАГЛУШКА: простая замена ключницы KeyGuard, самого устройства здесь нет.
// Отвечает на телеграммы сервера по раскладке из KeyGuard/KeyGuardDrv/KeyGuardThreads.cs
// (ответ повторяет CMDType, DevType, CMD и REF), хранит состояния своих ключей и записанных пользователей,
// события (ключ выдан/возвращен, вскрытие корпуса, точка доступа) отдает ответами на опрос.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CabinetStub
{
    public class TCabinetUser
    {
        public int No;
        public string Name;
        public string Pin;
        public long Card;
        public List<int> Keys = new List<int>();
    }

    public class TCabinetStub : IDisposable
    {
        private static readonly byte[] Start = { 0xA5, 0x5A, 0xB6, 0x6B };
        private static readonly byte[] End = { 0xB8, 0x8B, 0xC9, 0x9C };

        public readonly string LocalIP;
        public readonly uint SerialNumber;
        public readonly Dictionary<int, bool> Keys = new Dictionary<int, bool>();// - Место в базе -> ключ на месте
        public readonly List<int> UnknownKeys = new List<int>();// - Места с ключами, которых ключница не знает
        public readonly List<TCabinetUser> Users = new List<TCabinetUser>();
        public bool RefuseNextInit;// - Отказать в следующей команде инициализации
        public bool CaseOpened;
        public volatile bool Closed;// - Сервер закрыл соединение
        public Action<string> Log = AText => { };
        private readonly List<Tuple<byte, byte, byte[]>> FReceived = new List<Tuple<byte, byte, byte[]>>();
        private readonly Queue<byte[]> FEvents = new Queue<byte[]>();
        private TcpClient FClient;

        public TCabinetStub(string ALocalIP, uint ASerialNumber = 0x00C0FFEE)
        {
            LocalIP = ALocalIP;
            SerialNumber = ASerialNumber;
        }

        public void Connect(string AServerIP, int APort)
        {
            if (!IPAddress.IsLoopback(IPAddress.Parse(LocalIP)) || !IPAddress.IsLoopback(IPAddress.Parse(AServerIP)))
                throw new ArgumentException("Заглушка работает только на петлевых адресах 127.x.x.x");
            FClient = new TcpClient(new IPEndPoint(IPAddress.Parse(LocalIP), 0));
            FClient.Connect(AServerIP, APort);
            new Thread(Run) { IsBackground = true, Name = "Cabinet " + LocalIP }.Start();
        }

        public void Dispose()
        {
            if (FClient != null)
                FClient.Close();
        }

        /// <summary> Данные полученных команд CMDType/CMD </summary>
        public List<byte[]> Commands(byte ACmdType, byte ACmd)
        {
            lock (FReceived)
                return FReceived.Where(Item => Item.Item1 == ACmdType && Item.Item2 == ACmd).Select(Item => Item.Item3).ToList();
        }

        public void TakeKey(int ABase, byte AModule, byte APlace, long ACard) { KeyEvent(1, false, ABase, AModule, APlace, ACard); }
        public void ReturnKey(int ABase, byte AModule, byte APlace, long ACard) { KeyEvent(2, true, ABase, AModule, APlace, ACard); }

        public void OpenCase()
        {
            lock (FEvents)
            {
                CaseOpened = true;
                FEvents.Enqueue(new byte[] { 3, 0, 0, 0 });
            }
        }

        public void AccessPoint(bool AOnline)
        {
            lock (FEvents)
                FEvents.Enqueue(new byte[] { (byte)(AOnline ? 5 : 4), 0, 0, 0 });
        }

        private void KeyEvent(byte AEvent, bool AInPlace, int ABase, byte AModule, byte APlace, long ACard)
        {
            lock (FEvents)
            {
                Keys[ABase] = AInPlace;
                FEvents.Enqueue(new[] { AEvent }.Concat(BitConverter.GetBytes(ABase)).Concat(new[] { AModule, APlace })
                    .Concat(BitConverter.GetBytes(ACard)).ToArray());
            }
        }

        private void Run()
        {
            try
            {
                var VStream = FClient.GetStream();
                while (true)
                {
                    var VHead = Read(VStream, 18);
                    if (VHead == null || !VHead.Take(4).SequenceEqual(Start))
                        break;
                    var VRest = Read(VStream, BitConverter.ToUInt16(VHead, 16) - 10);
                    if (VRest == null)
                        break;
                    var VTelegram = VHead.Concat(VRest).ToArray();
                    var VAnswer = Answer(VTelegram);
                    Log(string.Format("<- {0:X2}/{1:X2} REF {2}: {3}", VTelegram[29], VTelegram[31], BitConverter.ToUInt16(VTelegram, 26), BitConverter.ToString(VTelegram)));
                    Log("-> " + BitConverter.ToString(VAnswer));
                    VStream.Write(VAnswer, 0, VAnswer.Length);
                }
            }
            catch (Exception e)
            {
                Log("Соединение: " + e.Message);
            }
            Closed = true;
            Log("Соединение закрыто");
        }

        private static byte[] Read(NetworkStream AStream, int ACount)
        {
            var VBuffer = new byte[ACount];
            for (int VOffset = 0, VReceived; VOffset < ACount; VOffset += VReceived)
                if ((VReceived = AStream.Read(VBuffer, VOffset, ACount - VOffset)) <= 0)
                    return null;
            return VBuffer;
        }

        private byte[] Answer(byte[] ATelegram)
        {
            byte VType = ATelegram[29], VCmd = ATelegram[31];
            var VData = ATelegram.Skip(40).Take(ATelegram.Length - 44).ToArray();
            lock (FReceived)
                FReceived.Add(Tuple.Create(VType, VCmd, VData));
            byte[] VAnswer;
            lock (FEvents)
            {
                if (VType == 0x81 && (VCmd == 0x50 || VCmd == 0x51) && RefuseNextInit)
                {
                    RefuseNextInit = false;
                    VAnswer = new byte[] { 1 };
                }
                else if (VType == 0x81 && VCmd == 0x51)
                {
                    Users.Clear();
                    VAnswer = new byte[] { 0 };
                }
                else if (VType == 0x81 && VCmd == 0x50)
                {
                    var VUser = new TCabinetUser
                    {
                        No = BitConverter.ToInt32(VData, 0),
                        Name = Encoding.UTF8.GetString(VData, 4, 32).TrimEnd('\0'),
                        Pin = Encoding.ASCII.GetString(VData, 36, 6).TrimEnd('\0'),
                        Card = BitConverter.ToInt64(VData, 42)
                    };
                    for (int i = 0; i < VData[50]; i++)
                        VUser.Keys.Add(BitConverter.ToInt32(VData, 51 + i * 4));
                    Users.Add(VUser);
                    VAnswer = new byte[] { 0 };
                }
                else if (VType == 0x81 && VCmd == 0x40)
                {
                    CaseOpened = false;
                    VAnswer = new byte[] { 0 };
                }
                else if (VType == 0x82 && VCmd == 0xF3)
                    VAnswer = BitConverter.GetBytes(UnknownKeys.Count).Concat(UnknownKeys.SelectMany(BitConverter.GetBytes)).ToArray();
                else if (VType == 0x82 && VCmd == 0xF0)
                {
                    int VBase = BitConverter.ToInt32(VData, 0);
                    bool VInPlace;
                    VAnswer = BitConverter.GetBytes(VBase).Concat(new[] { (byte)(Keys.TryGetValue(VBase, out VInPlace) && VInPlace ? 1 : 0) }).ToArray();
                }
                else if (VType == 0xA2 && VCmd == 0x31)
                    VAnswer = FEvents.Count > 0 ? FEvents.Dequeue() : new byte[] { 0 };
                else
                    VAnswer = new byte[] { 0xFF };// - Неизвестная команда
            }
            return Build(ATelegram, VAnswer);
        }

        private byte[] Build(byte[] ACommand, byte[] AData) //- Ответ: заголовок 40, данные (не меньше 4), конец 4
        {
            if (AData.Length < 4)
                AData = AData.Concat(new byte[4 - AData.Length]).ToArray();
            var VResult = new byte[44 + AData.Length];
            Start.CopyTo(VResult, 0);
            VResult[14] = 1;// - TTL
            BitConverter.GetBytes((ushort)(VResult.Length - 8)).CopyTo(VResult, 16);
            BitConverter.GetBytes(SerialNumber).CopyTo(VResult, 18);// - SRC
            Array.Copy(ACommand, 18, VResult, 22, 4);// - DST: отправитель команды
            Array.Copy(ACommand, 26, VResult, 26, 2);// - REF
            Array.Copy(ACommand, 29, VResult, 29, 3);// - CMDType, DevType, CMD
            BitConverter.GetBytes((int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).CopyTo(VResult, 32);
            AData.CopyTo(VResult, 40);
            End.CopyTo(VResult, 40 + AData.Length);
            return VResult;
        }
    }
}
