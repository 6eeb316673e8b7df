/*
 * Driver class that the host creates through COM and uses as a factory and dispatcher for KeyGuard
 * instances. The constructor sets its display names and driver id. CreateInst and CreateClient
 * build local and network instances, initialize them with port and socket, and register them with
 * the base class. Config reloads and net strings are routed to the registered local instances.
 * DrvWindows opens either the configuration dialog, built from an XML template next to the
 * assembly, or the modal init dialog. While the init dialog is open, it is kept in a field so that
 * progress strings can reach it.
 */
using System.Linq;
using System.Runtime.InteropServices;
using Jaldevan.Bastion.Com;
using KeyGuardVisual;
using TelnoLio.Drivers.BaseDrv;

namespace KeyGuardDrv
{
    /// <summary>
    /// Класс драйвера, который ядро создаёт по KeyGuardInfo.DriverClassCLSID
    /// </summary>
    [Guid("5E0C8A7D-3B1F-4A26-9C54-7D2E8F1B6A93")]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IBCustomDeviceClass))]
    public sealed class KeyGuardClass : BaseDrvClass
    {
        /// <summary>
        /// Код действия DrvWindows: окно конфигурации драйвера
        /// </summary>
        public const int ActionConfig = 1;

        /// <summary>
        /// Код действия DrvWindows: окно инициализации ключниц
        /// </summary>
        public const int ActionInit = 2;

        /// <summary>
        /// This field is non-null only while the init dialog is shown modally, and ReceiveNetString
        /// uses it to deliver progress.
        /// </summary>
        private InitForm FInitForm;

        public KeyGuardClass()
        {
            DriverName = "Драйвер СКУД \"KeyGuard\"";
            RibbonName = "Драйвер СКУД \"KeyGuard\"";
            DRIVERID = 267;
        }

        public override object CreateInst(int APort, int ASocket)
        {
            var inst = new TKeyGuardInt();
            inst.CreateInit(APort, ASocket, this);
            // The instance is registered before it is returned, which makes it visible to
            // ReloadConfig and ReceiveNetString.
            AddLocalDriver(inst);
            return inst;
        }

        public override IBNetDriver CreateClient(int APort, int ASocket)
        {
            var net = new TKeyGuardNet();
            net.CreateInit(APort, ASocket, this);
            AddNetDriver(net);
            return net;
        }

        /// <summary>
        /// Ядро сообщает об изменении конфигурации: отложенная перезагрузка экземпляров
        /// </summary>
        public override void ReloadConfig(int ADeviceNo)
        {
            // A value of -1 reloads every local instance. Any other value reloads only the
            // instances whose Port equals it, so 3 affects only instances on port 3.
            foreach (var inst in LocalInstanceList.Where(x => ADeviceNo == -1 || x.Port == ADeviceNo).OfType<TKeyGuardInt>())
                inst.ReloadedConfig();
            (Core as IBCore).LicenseManager.UpdateDriversLicense(DriverCID);
        }

        public override void ReceiveNetString(string AStr, int AId)
        {
            switch (AId)
            {
                case 3: // Полная инициализация
                case 4: // Прерывание инициализации
                    // ToList takes a snapshot, so instances handling the string cannot disturb the
                    // enumeration.
                    foreach (var inst in LocalInstanceList.OfType<IKeyGuardInt>().ToList())
                        inst.ReceiveNetString(AStr, AId);
                    break;
                case 5: // Результат инициализации
                    // If no init dialog is open, the progress string is dropped.
                    FInitForm?.SetProgress(AStr);
                    break;
            }
        }

        public override void DrvWindows(int AAction)
        {
            switch (AAction)
            {
                case ActionConfig:
                    var template = new System.Xml.XmlDocument();
                    // CodeBase is converted through Uri into a local file path, and the template
                    // is loaded from the assembly's folder.
                    template.Load(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new System.Uri(typeof(KeyGuardClass).Assembly.CodeBase).LocalPath), "KeyGuardTemplate.xml"));
                    using (var form = new DriverConfig.ConfigForm(Core as IBCore, DRIVERID, template, new KeyGuardConfigExt.TConfigParse()))
                        form.ShowDialog();
                    break;
                case ActionInit:
                    using (var form = new InitForm(Core as IBCore, DeviceManager.GetDriverDevice(GetDeviceNoForMenu())))
                    {
                        // The form may already be disposed when it is constructed, and in that
                        // case no dialog is shown.
                        if (form.IsDisposed)
                            break;
                        FInitForm = form;
                        form.ShowDialog();
                        // The field is cleared once the dialog closes, so later progress strings
                        // are ignored.
                        FInitForm = null;
                    }
                    break;
            }
        }

        public override string GetHelpFileName()
        {
            return "";
        }

        /// <summary>
        /// The same ribbon name is returned for every port and socket.
        /// </summary>
        public override string GetNetActionListName(int APort, int ASocket)
        {
            return RibbonName;
        }

        /// <summary>
        /// The remaining host notifications are accepted but do nothing in this driver.
        /// </summary>
        public override void InitDriverClass() { }
        public override void OnDBConnectionLost() { }
        public override void OnDBConnectionRestore() { }
        public override void OnDrvServerConnectionLost(int APort, int ASocket) { }
        public override void OnDrvServerConnectionRestore(int APort, int ASocket) { }
        public override void UpdateLicenseObject(int AObjectID, bool AFlag) { }
    }
}
