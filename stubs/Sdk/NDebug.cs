// Заглушка: библиотека отладочного вывода TelnoLio.Addons.NDebug.Common, которой здесь нет.
// Пишет сообщение в стандартный поток ошибок.
using System;

namespace TelnoLio.Addons.NDebug.Common
{
    public enum NDebugColor
    {
        Red
    }

    public static class NDebugCommon
    {
        public static void OutputDebugEvent(NDebugColor AColor, string AMessage, string ASource)
        {
            Console.Error.WriteLine("[{0}] {1} {2}", AColor, ASource, AMessage);
        }
    }
}
