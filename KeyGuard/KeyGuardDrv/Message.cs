using System;
using System.Collections.Generic;
using System.IO;

namespace KeyGuardDrv
{
    public class MessageBuff : List<Message>
    {
        /// <summary>
        /// `new` hides List.Add rather than overriding it, so a call through a List&lt;Message&gt;
        /// reference skips this lock.
        /// </summary>
        public new void Add(Message AItem) // - Клиенты добавляют из своих потоков, поток обработки забирает под тем же замком
        {
            lock (this)
                base.Add(AItem);
        }
    }
    /// <summary>
    /// Parses one complete telegram as framed by TClient.HandleDevice: a 40-byte fixed header, an
    /// optional payload, then a 4-byte end marker. Input shorter than 44 bytes makes the reader
    /// throw.
    /// </summary>
    public class Message
    {
        public MessageTemplate Telegram;
        public readonly string DevIP;

        public Message(List<byte> AMessage,string ADevIP)
        { 
            DevIP = ADevIP;
            // BinaryReader reads little-endian and BitConverter.GetBytes writes in host order, so
            // on a little-endian host each array holds the field bytes in wire order.
            using (var MessageStream = new MemoryStream(AMessage.ToArray()))
                using (var Reader = new BinaryReader(MessageStream))
                    {
                        Telegram.StartByte = BitConverter.GetBytes(Reader.ReadInt32());// - Заголовок начала телеграммы;
                        Telegram.EncrType = BitConverter.GetBytes(Reader.ReadInt16());// - Тип шифрования;
                        Telegram.NotUsed = BitConverter.GetBytes(Reader.ReadInt16());// - Ключ шифрования;
                        Telegram.Signature = BitConverter.GetBytes(Reader.ReadInt32()); // - Цифровая подпись;
                        Telegram.DestReal = BitConverter.GetBytes(Reader.ReadInt16());// - Назначение Real-Time;
                        Telegram.TimeToLife = Reader.ReadByte();// - Время жизни данного телеграммы;
                        Telegram.ProtVer = Reader.ReadByte();// - Версия протокола;
                        Telegram.Length = BitConverter.GetBytes(Reader.ReadInt16());// - Длина телеграммы сообщения;
                        Telegram.SRC = BitConverter.GetBytes(Reader.ReadInt32());// - Адрес источника телеграммы;
                        Telegram.DST = BitConverter.GetBytes(Reader.ReadInt32());// - Адрес приемника телеграммы;
                        Telegram.REF = BitConverter.GetBytes(Reader.ReadInt16());// - Адрес соединения.
                        Telegram.BCC = Reader.ReadByte();// - Контроль четности данных в пакете.
                        Telegram.CMDType = Reader.ReadByte();// - Тип передаваемой команды;
                        Telegram.DevType = Reader.ReadByte();// - Тип устройства;
                        Telegram.CMD = Reader.ReadByte(); // - Код команды;
                        Telegram.Time = BitConverter.GetBytes(Reader.ReadInt32());// - Данное поле может использоваться сервером для отправки данных реального времени (События в другой ветке);
                        Telegram.User = BitConverter.GetBytes(Reader.ReadInt32());
                        // Exactly 4 bytes left after the 40-byte header means there is no payload,
                        // and Data stays null.
                        if((AMessage.Count - (Convert.ToInt32(MessageStream.Position)))==4)
                        {
                            Telegram.TheEnd = BitConverter.GetBytes(Reader.ReadInt32());// - Заголовок конца телеграммы;
                            return;
                        }                                                  
                        // Everything between the header and the end marker is payload. A 50-byte
                        // message gives 50 - 40 - 4 = 6 bytes.
                        int LengthData = AMessage.Count - Convert.ToInt32((MessageStream.Position)) - 4;// - Вычисляем длину полезной нагрузки сообщения
                        Telegram.Data = Reader.ReadBytes(LengthData);// - Данные указанного типа команды;
                        Telegram.TheEnd = BitConverter.GetBytes(Reader.ReadInt32());// - Заголовок конца телеграммы;
                    }
        }

        public struct MessageTemplate
        {
            // Телеграмма Сервер:
            public Byte[] StartByte;// - Заголовок начала телеграммы;
            public Byte[] EncrType;// - Тип шифрования;
            public Byte[] NotUsed;// - Ключ шифрования;
            public Byte[] Signature;// - Цифровая подпись;
            public Byte[] DestReal;// - Назначение Real-Time;
            public Byte TimeToLife;// - Время жизни данного телеграммы;
            public Byte ProtVer;// - Версия протокола;
            public Byte[] Length;// - Длина телеграммы сообщения;
            public Byte[] SRC;// - Адрес источника телеграммы;
            public Byte[] DST;// - Адрес приемника телеграммы;
            public Byte[] REF;// - Адрес соединения.
            public Byte BCC;// - Контроль четности данных в пакете.
            public Byte CMDType;// - Тип передаваемой команды;
            public Byte DevType;// - Тип устройства;
            public Byte CMD; // - Код команды;
            public Byte[] Time;// - Данные реального времени;
            public Byte[] User;// - Номер пользователя прибора;
            public Byte[] Data;// - Данные указанного типа команды;
            public Byte[] TheEnd;// - Заголовок конца телеграммы;
        }
    }
}
