/*
 * Checks that a TTelegram's ReadyTelegram bytes parse back through Message into the same fields.
 * It also checks how the static RefMessageNumber counter advances and wraps.
 */
using System;
using System.Linq;
using KeyGuardDrv;
using Xunit;

namespace KeyGuard.Tests.Protocol
{
    /// <summary>
    /// RefNumber is static and the second test sets it, so these tests must not run at the same
    /// time as others that build telegrams.
    /// </summary>
    [Collection("Протокол")]
    public class TTelegramTests
    {
        [Fact]
        public void MessageParsesTheTelegramLayout()
        {
            var T = new TTelegram("127.0.0.2", 0x0F, new byte[] { 1, 2, 3, 4 }, 0x82, 0xF0, new byte[] { 9, 8, 7, 6, 5 }, Guid.Empty);
            var M = new Message(T.ReadyTelegram.ToList(), "127.0.0.2").Telegram;
            Assert.Equal(40 + 5 + 4, T.ReadyTelegram.Length);
            Assert.Equal(TTelegram.Start, M.StartByte);
            // The length field counts every byte except 8, so 49 bytes give 41.
            Assert.Equal(T.ReadyTelegram.Length - 8, BitConverter.ToUInt16(M.Length, 0));
            Assert.Equal(new byte[] { 0, 0, 0, 0xF0 }, M.SRC);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, M.DST);
            Assert.Equal(T.RefNum, M.REF);
            // The constructor's 0x82 becomes CMDType, 0x0F becomes DevType and 0xF0 becomes CMD.
            Assert.Equal(new byte[] { 0x82, 0x0F, 0xF0 }, new[] { M.CMDType, M.DevType, M.CMD });
            Assert.Equal(new byte[] { 9, 8, 7, 6, 5 }, M.Data);
            Assert.Equal(TTelegram.End, M.TheEnd);
            // данные короче 4 байт дополняются нулями
            Assert.Equal(new byte[4], new Message(new TTelegram("", 0xE5, null, 0xA2, 0x31, null, Guid.Empty).ReadyTelegram.ToList(), "").Telegram.Data);
        }

        [Fact]
        public void RefNumberIncrementsAndWrapsAt32700()
        {
            // Builds a throwaway telegram only to read its RefNum as a UInt16; each call advances
            // the counter.
            Func<ushort> Next = () => BitConverter.ToUInt16(new TTelegram("", 0xE5, null, 0xA2, 0x31, null, Guid.Empty).RefNum, 0);
            RefMessageNumber.RefNumber = 100;
            Assert.Equal(new ushort[] { 101, 102 }, new[] { Next(), Next() });
            RefMessageNumber.RefNumber = 32699;
            Assert.Equal(32700, Next());
            Assert.InRange(Next(), 0, 998);// - после 32700 счет начинается заново со случайного номера
        }
    }
}
