/*
 * Holds the XML declaration values and the messages shown when a required driver library is
 * missing or no server IP address is set.
 */
using System;
using Jaldevan.Bastion.Com;

namespace KeyGuardDrv
{
    public static class TXML
    {
        /// <summary>
        /// The Windows Cyrillic code page; written text must actually use this encoding, or readers
        /// will misdecode it.
        /// </summary>
        public const string EncodingW = "windows-1251";
        public const string Version = "1.0";
    }
    public static class TMessageConst
    {
        public const string NoConfig = "Не найдена библиотека DriverConfig.dll. Попробуйте переустановить драйвер.";
        public const string NoVisual = "Не найдена библиотека KeyGuardVisual.dll. Попробуйте переустановить драйвер.";
        public const string NoProt = "Не найдена протокольная библиотека KeyGuardProt.dll. Попробуйте переустановить драйвер.";
        public const string NoIP = "Не задан IP-адрес сервера. Драйвер останавливает свою работу.";
    }
}
