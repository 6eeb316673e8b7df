using System;
using System.Linq;

namespace KeyGuardDrv
{
    public class TTelegram
	{
        public static readonly byte[] Start = {0xA5, 0x5A, 0xB6, 0x6B};
        public static readonly byte[] End   = {0xB8, 0x8B, 0xC9, 0x9C};

        public readonly string DevIP;
        // Параметры телеграммы:
        private static readonly byte[] EncryptorType = new Byte[2];// - Тип шифрования;
        private static readonly byte[] EncryptorKey = new Byte[2];// - Ключ шифрования;
        private static readonly byte[] DigitalSignature = new Byte[4];// - Цифровая подпись;
        private static readonly byte[] DestinationReal = new Byte[2];// - Назначение Real-Time;
        private static readonly byte[] TTL = {0x01}; // - Время жизни данного телеграммы;
        private static readonly byte[] ProtocolVersion = new Byte[1];// - Версия протокола;
        private static readonly byte[] ServerSN = {0x00, 0x00, 0x00, 0xF0}; // - Серийный номер сервера;
        private readonly byte[] ClientSN = new Byte[4];// - Серийный номер клиента;
        public readonly byte[] RefNum; // - Номер передачи, указывается устройством клиентом. Для ответной передачи значение тоже самое.
        public bool MessageSend;
        private static readonly byte[] TextCRC = new Byte[1]; // - Контроль четности данных в пакете.
        public Guid InitCMDGuid;
        private static readonly byte[] UserNumber = new Byte[4];// - Номер пользователя прибора;
        public readonly byte[] ReadyTelegram;
        
        public TTelegram(string ADevIP, byte AIdent, byte[] AClientSN, byte ACommandType, byte ACmdValue, byte[] AData, Guid AInitCMDGuid)
	    {
            DevIP = ADevIP;
            InitCMDGuid = AInitCMDGuid;
            if(AClientSN!=null)
            ClientSN = AClientSN;
	        if ((AData == null) || (AData.Length < 4))
	            AData = new Byte[4];
            
	        ushort MessageLength = (ushort) (32 + AData.Length); // 32 - длина заголовка с началом, 4 -конца телеграммы
            byte[] Checksum = new Byte[4]; //- Контрольная сумма.
            MessageLength += 4;
            byte[] Length = BitConverter.GetBytes(MessageLength); //- Длина телеграммы сообщения;
            byte[] Type = {ACommandType};// - Тип передаваемой команды;
            byte[] Prod = { AIdent };// - Тип устройства;
            byte[] Cmd = {ACmdValue}; // - Код команды.
            
            if(RefMessageNumber.RefNumber == 0)
                RefMessageNumber.RefNumber = Convert.ToUInt16(new Random().Next(0, 999));
            else
                RefMessageNumber.RefNumber++;
            byte[] MsgNumber = BitConverter.GetBytes(RefMessageNumber.RefNumber);//- Номер передачи, указывается устройством клиентом. Для ответной передачи значение тоже самое.
            RefNum = MsgNumber;
            if (RefMessageNumber.RefNumber >= 32700)
                RefMessageNumber.RefNumber = 0;
            var arr1 = Start;// - Заголовок начала телеграммы;
            arr1 = arr1.Concat(EncryptorType).ToArray();// - Тип шифрования;
            arr1 = arr1.Concat(EncryptorKey).ToArray();// - Ключ шифрования;
            arr1 = arr1.Concat(DigitalSignature).ToArray();// - Цифровая подпись;
            arr1 = arr1.Concat(DestinationReal).ToArray();// - Назначение Real-Time;
            arr1 = arr1.Concat(TTL).ToArray();// - Время жизни данного телеграммы;
            arr1 = arr1.Concat(ProtocolVersion).ToArray();// - Версия протокола;
            arr1 = arr1.Concat(Length).ToArray();// - Длина телеграммы сообщения;
            arr1 = arr1.Concat(ServerSN).ToArray();// - Серийный номер сервера;
            arr1 = arr1.Concat(ClientSN).ToArray();// - Серийный номер клиента;
            arr1 = arr1.Concat(MsgNumber).ToArray();// - Номер передачи, указывается устройством клиентом. Для ответной передачи значение тоже самое.
            arr1 = arr1.Concat(TextCRC).ToArray();// - Контроль четности данных в пакете.
            arr1 = arr1.Concat(Type).ToArray();// - Тип передаваемой команды;
            arr1 = arr1.Concat(Prod).ToArray();// - Тип устройства;
            arr1 = arr1.Concat(Cmd).ToArray();// - Код команды;
            arr1 = arr1.Concat(Checksum).ToArray();// - Контрольная сумма.
            arr1 = arr1.Concat(UserNumber).ToArray();// - Номер пользователя прибора;
            arr1 = arr1.Concat(AData).ToArray();// - Данные указанного типа команды;
            arr1 = arr1.Concat(End).ToArray();// - Заголовок конца телеграммы;
            ReadyTelegram = arr1;
        }
    }
}
