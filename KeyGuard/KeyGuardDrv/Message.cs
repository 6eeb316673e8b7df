using System;
using System.Collections.Generic;
using System.IO;

namespace KeyGuardDrv
{
    public class MessageBuff : List<Message>
    {
        public new void Add(Message AItem) // - Клиенты добавляют из своих потоков, поток обработки забирает под тем же замком
        {
            lock (this)
                base.Add(AItem);
        }
    }
    public class Message
    {
        public MessageTemplate MyEventStruct;
        public readonly string DevIP;

        public Message(List<byte> AMessage,string ADevIP)
        { 
            DevIP = ADevIP;
            using (var x1 = new MemoryStream(AMessage.ToArray()))
                using (var x2 = new BinaryReader(x1))
                    {
                        MyEventStruct.StartByte = BitConverter.GetBytes(x2.ReadInt32());// - Заголовок начала телеграммы;
                        MyEventStruct.EncrType = BitConverter.GetBytes(x2.ReadInt16());// - Тип шифрования;
                        MyEventStruct.NotUsed = BitConverter.GetBytes(x2.ReadInt16());// - Ключ шифрования;
                        MyEventStruct.Signature = BitConverter.GetBytes(x2.ReadInt32()); // - Цифровая подпись;
                        MyEventStruct.DestReal = BitConverter.GetBytes(x2.ReadInt16());// - Назначение Real-Time;
                        MyEventStruct.TimeToLife = x2.ReadByte();// - Время жизни данного телеграммы;
                        MyEventStruct.ProtVer = x2.ReadByte();// - Версия протокола;
                        MyEventStruct.Length = BitConverter.GetBytes(x2.ReadInt16());// - Длина телеграммы сообщения;
                        MyEventStruct.SRC = BitConverter.GetBytes(x2.ReadInt32());// - Адрес источника телеграммы;
                        MyEventStruct.DST = BitConverter.GetBytes(x2.ReadInt32());// - Адрес приемника телеграммы;
                        MyEventStruct.REF = BitConverter.GetBytes(x2.ReadInt16());// - Адрес соединения.
                        MyEventStruct.BCC = x2.ReadByte();// - Контроль четности данных в пакете.
                        MyEventStruct.CMDType = x2.ReadByte();// - Тип передаваемой команды;
                        MyEventStruct.DevType = x2.ReadByte();// - Тип устройства;
                        MyEventStruct.CMD = x2.ReadByte(); // - Код команды;
                        MyEventStruct.Time = BitConverter.GetBytes(x2.ReadInt32());// - Данное поле может использоваться сервером для отправки данных реального времени (События в другой ветке);
                        MyEventStruct.User = BitConverter.GetBytes(x2.ReadInt32());if((AMessage.Count - (Convert.ToInt32(x1.Position)))==4)
                        {
                            MyEventStruct.TheEnd = BitConverter.GetBytes(x2.ReadInt32());// - Заголовок конца телеграммы;
                            return;
                        }                                                  
                        int LengthData = AMessage.Count - Convert.ToInt32((x1.Position)) - 4;// - Вычисляем длину полезной нагрузки сообщения
                        MyEventStruct.Data = x2.ReadBytes(LengthData);// - Данные указанного типа команды;
                        MyEventStruct.TheEnd = BitConverter.GetBytes(x2.ReadInt32());// - Заголовок конца телеграммы;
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
