using System;
using System.Linq;

namespace KeyGuardDrv
{
    /// <summary>
    /// Builds the full frame once, in the constructor: a 32-byte header including start, then
    /// checksum, user number, data and end. Header bytes: start 4, encryption 2+2, signature 4,
    /// Real-Time 2, TTL 1, version 1, length 2, server SN 4, client SN 4, number 2, CRC 1, and
    /// type, device and command 1 each.
    /// </summary>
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
            // Without a client serial, the 4 zero bytes are kept.
            if(AClientSN!=null)
            ClientSN = AClientSN;
	        // Data shorter than 4 bytes is replaced by 4 zero bytes, not padded, so its content is
	        // lost.
	        if ((AData == null) || (AData.Length < 4))
	            AData = new Byte[4];
            
	        ushort MessageLength = (ushort) (32 + AData.Length); // 32 - длина заголовка с началом, 4 -конца телеграммы
            byte[] Checksum = new Byte[4]; //- Контрольная сумма.
            // Length field = data length + 36. With the minimum 4 data bytes it is 40, written 28
            // 00 on little-endian hardware.
            MessageLength += 4;
            byte[] Length = BitConverter.GetBytes(MessageLength); //- Длина телеграммы сообщения;
            byte[] Type = {ACommandType};// - Тип передаваемой команды;
            byte[] Prod = { AIdent };// - Тип устройства;
            byte[] Cmd = {ACmdValue}; // - Код команды.
            
            // RefMessageNumber.RefNumber is shared by all telegrams. It starts from a random value
            // in 0..998, then counts up by one.
            if(RefMessageNumber.RefNumber == 0)
                RefMessageNumber.RefNumber = Convert.ToUInt16(new Random().Next(0, 999));
            else
                RefMessageNumber.RefNumber++;
            byte[] MsgNumber = BitConverter.GetBytes(RefMessageNumber.RefNumber);//- Номер передачи, указывается устройством клиентом. Для ответной передачи значение тоже самое.
            RefNum = MsgNumber;
            // After 32700 has been used the counter drops to 0, so the next telegram picks a new
            // random start.
            if (RefMessageNumber.RefNumber >= 32700)
                RefMessageNumber.RefNumber = 0;
            // Concat always yields a new array, so the static Start bytes stay unchanged.
            var TelegramBytes = Start;// - Заголовок начала телеграммы;
            TelegramBytes = TelegramBytes.Concat(EncryptorType).ToArray();// - Тип шифрования;
            TelegramBytes = TelegramBytes.Concat(EncryptorKey).ToArray();// - Ключ шифрования;
            TelegramBytes = TelegramBytes.Concat(DigitalSignature).ToArray();// - Цифровая подпись;
            TelegramBytes = TelegramBytes.Concat(DestinationReal).ToArray();// - Назначение Real-Time;
            TelegramBytes = TelegramBytes.Concat(TTL).ToArray();// - Время жизни данного телеграммы;
            TelegramBytes = TelegramBytes.Concat(ProtocolVersion).ToArray();// - Версия протокола;
            TelegramBytes = TelegramBytes.Concat(Length).ToArray();// - Длина телеграммы сообщения;
            TelegramBytes = TelegramBytes.Concat(ServerSN).ToArray();// - Серийный номер сервера;
            TelegramBytes = TelegramBytes.Concat(ClientSN).ToArray();// - Серийный номер клиента;
            TelegramBytes = TelegramBytes.Concat(MsgNumber).ToArray();// - Номер передачи, указывается устройством клиентом. Для ответной передачи значение тоже самое.
            TelegramBytes = TelegramBytes.Concat(TextCRC).ToArray();// - Контроль четности данных в пакете.
            TelegramBytes = TelegramBytes.Concat(Type).ToArray();// - Тип передаваемой команды;
            TelegramBytes = TelegramBytes.Concat(Prod).ToArray();// - Тип устройства;
            TelegramBytes = TelegramBytes.Concat(Cmd).ToArray();// - Код команды;
            // Checksum, CRC and user number are always sent as zeros here.
            TelegramBytes = TelegramBytes.Concat(Checksum).ToArray();// - Контрольная сумма.
            TelegramBytes = TelegramBytes.Concat(UserNumber).ToArray();// - Номер пользователя прибора;
            TelegramBytes = TelegramBytes.Concat(AData).ToArray();// - Данные указанного типа команды;
            TelegramBytes = TelegramBytes.Concat(End).ToArray();// - Заголовок конца телеграммы;
            ReadyTelegram = TelegramBytes;
        }
    }
}
