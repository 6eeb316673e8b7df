using TelnoLio.Bastion.Utils;

namespace BastionCommonConst
{
    /// <summary>
    /// Общие функции журнала
    /// </summary>
    public static class TLogCommonFunc
    {
        /// <summary>
        /// Сообщение об ошибке в журнал ядра
        /// </summary>
        public static void ErrorMes(string AMessage)
        {
            // Passes the message through unchanged; nothing is added or filtered here.
            Logs.ErrorEvent(AMessage);
        }
    }
}
