// Заглушка: журнал ядра «Бастиона» (TelnoLio.Bastion.Utils.Logs), которого здесь нет.
// Пишет ошибки и отладочные сообщения в стандартный вывод.
using System;

namespace TelnoLio.Bastion.Utils
{
    public static class Logs
    {
        public static bool Debug;
        public static bool Changes;

        public static void ErrorEvent(string AMessage)
        {
            Console.WriteLine("ОШИБКА: " + AMessage);
        }

        public static void DebugEvent(string AMessage)
        {
            Console.WriteLine("ОТЛАДКА: " + AMessage);
        }
    }
}
