// Заглушка: программа-ядро «Бастиона». Запуск: BastionHost.exe <дерево.xml> <персоны.xml>
// Команды читаются со стандартного ввода и выполняются в потоке окон, как вызовы ядра в драйвер.
using System;
using System.Threading;
using System.Windows.Forms;

namespace BastionHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] AArgs)
        {
            if (AArgs.Length < 2)
            {
                Console.WriteLine("Запуск: BastionHost.exe <дерево.xml> <персоны.xml>");
                return 1;
            }
            var LHost = new THost(AArgs[0], AArgs[1], Console.Out);
            var LContext = new ApplicationContext();
            var LInvoker = new Control();
            LInvoker.CreateControl();
            LHost.Start();
            Console.WriteLine(THost.Help);
            new Thread(() =>
            {
                string LLine;
                do
                {
                    LLine = Console.ReadLine() ?? "stop";
                    var LCommand = LLine;
                    LInvoker.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            if (!LHost.Execute(LCommand))
                                LContext.ExitThread();
                        }
                        catch (Exception LE)
                        {
                            Console.WriteLine("ОШИБКА: " + LE.Message);
                        }
                    }));
                }
                while (LLine.Trim() != "stop");
            }) { IsBackground = true }.Start();
            Application.Run(LContext);
            return 0;
        }
    }
}
