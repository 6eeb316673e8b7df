// Заглушка: ядро «Бастиона» загружает драйвер и вызывает его по командам оператора.
// Создаёт KeyGuardInfo, по его DriverClassCLSID - класс драйвера, задаёт DRIVERID и Core,
// вызывает InitDriverClass и CreateInst для устройства драйвера.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Jaldevan.Bastion.Com;
using KeyGuardDrv;

namespace BastionHost
{
    public class THost
    {
        public const string Help =
            "Команды: tree | reload | licence | change <файл> | wait | restore | setdate [дд.ММ.гггг ЧЧ:мм:сс] |\n" +
            "         net <строка> <id> | windows <код> | db on|off | stop";

        public readonly TCoreStub Core;
        public IBDriverInfo2 Info;
        public IBCustomDeviceClass DriverClass;
        public IBCustomDevice Instance;

        public THost(string ATreeFile, string APersonsFile, TextWriter AOutput)
        {
            Core = new TCoreStub(ATreeFile, APersonsFile, AOutput);
        }

        public void Start()
        {
            Info = new KeyGuardInfo();
            var LClassType = typeof(KeyGuardInfo).Assembly.GetTypes().First(x => x.IsClass && x.GUID == Info.DriverClassCLSID);
            Core.Output.WriteLine("Драйвер: {0}, DRIVERID={1}, версия {2}, история: {3}, класс: {4}", ((KeyGuardInfo)Info).DriverName,
                Info.DRIVERID, Info.Version(), string.Join(", ", (string[])Info.GetVersionsHistory("-1")), LClassType.FullName);
            DriverClass = (IBCustomDeviceClass)Activator.CreateInstance(LClassType);
            DriverClass.DRIVERID = Info.DRIVERID;
            DriverClass.Core = Core;
            Core.DriverClass = DriverClass;
            DriverClass.InitDriverClass();
            var LDevice = (TSubDeviceStub)((TelnoLio.Bastion.IKDv2.IBUnknownList)Core.LogicDeviceListByDriverID(Info.DRIVERID))[0];
            Instance = (IBCustomDevice)DriverClass.CreateInst(LDevice.DeviceNo, LDevice.Socket);
            Core.Instances.Add(Instance);
        }

        /// <summary>
        /// Выполняет команду оператора; false - остановка
        /// </summary>
        public bool Execute(string ALine)
        {
            var LWords = ALine.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            var LArg = LWords.Length > 1 ? LWords[1] : "";
            switch (LWords.Length > 0 ? LWords[0] : "")
            {
                case "": break;
                case "tree": Core.PrintTree(); break;
                case "reload": DriverClass.ReloadConfig(-1); break;
                case "licence": Instance.UpdateLicenseLimit(Core.LicenseListOf(Instance.Port)); break;
                case "change":
                    var LChange = File.ReadAllText(LArg);
                    foreach (var LSubscriber in Core.Subscribers.ToList())
                        LSubscriber.OnChange(LChange);
                    break;
                case "wait": Instance.Wait(); break;
                case "restore": Instance.Restore(); break;
                case "setdate":
                    Instance.SetDate(LArg == "" ? DateTime.Now : DateTime.ParseExact(LArg, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture));
                    break;
                case "net":
                    var LSplit = LArg.LastIndexOf(' ');
                    Core.NetManager.SendMessage(LArg.Substring(0, Math.Max(LSplit, 0)), 0, DriverClass.DRIVERID, int.Parse(LArg.Substring(LSplit + 1)));
                    break;
                case "windows": DriverClass.DrvWindows(int.Parse(LArg)); break;
                case "db": Core.DBConnected = LArg == "on"; break;
                case "stop":
                    Instance.DestroyDone();
                    DriverClass.DoneDriverClass();
                    return false;
                default: Core.Output.WriteLine(Help); break;
            }
            return true;
        }
    }
}
