// ЗАГЛУШКА: запуск заглушки ключницы против сервера драйвера (только петлевые адреса).
using System;
using System.Globalization;
using System.Threading;

namespace CabinetStub
{
    public static class Program
    {
        public static int Main(string[] AArgs)
        {
            if (AArgs.Length < 2)
            {
                Console.WriteLine("Cabinet <IP сервера> <порт> [свой IP, 127.0.0.2] [места ключей через запятую, 1,2,3]");
                Console.WriteLine("Команды: take|return <место> <модуль> <место на модуле> <карта HEX>, open, ap-, ap+, refuse, quit");
                return 1;
            }
            var VCabinet = new TCabinetStub(AArgs.Length > 2 ? AArgs[2] : "127.0.0.2");
            foreach (var Base in (AArgs.Length > 3 ? AArgs[3] : "1,2,3").Split(','))
                VCabinet.Keys[int.Parse(Base)] = true;
            VCabinet.Log = Console.WriteLine;
            VCabinet.Connect(AArgs[0], int.Parse(AArgs[1]));
            string VLine;
            while (!VCabinet.Closed && (VLine = Console.ReadLine()) != null)
            {
                var VArgs = VLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (VArgs.Length == 0) continue;
                switch (VArgs[0])
                {
                    case "take":
                    case "return":
                        var VCard = long.Parse(VArgs[4], NumberStyles.HexNumber);
                        if (VArgs[0] == "take")
                            VCabinet.TakeKey(int.Parse(VArgs[1]), byte.Parse(VArgs[2]), byte.Parse(VArgs[3]), VCard);
                        else
                            VCabinet.ReturnKey(int.Parse(VArgs[1]), byte.Parse(VArgs[2]), byte.Parse(VArgs[3]), VCard);
                        break;
                    case "open": VCabinet.OpenCase(); break;
                    case "ap-": VCabinet.AccessPoint(false); break;
                    case "ap+": VCabinet.AccessPoint(true); break;
                    case "refuse": VCabinet.RefuseNextInit = true; break;
                    case "quit": VCabinet.Dispose(); return 0;
                }
            }
            while (!VCabinet.Closed)
                Thread.Sleep(100);
            return 0;
        }
    }
}
