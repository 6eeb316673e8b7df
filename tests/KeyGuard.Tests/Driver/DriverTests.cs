/*
 * Runs the driver inside THostRun, a host with a stub core. Its behaviour is checked through the
 * host's text log, reflection on private fields of the driver instance and its protocol driver,
 * and host commands such as net, reload, change and licence. The last class drives a simulated
 * cabinet stand through the driver's IEvents. It checks that a key-taken event reaches the core.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using KeyGuardCommon;
using KeyGuardDrv;
using TelnoLio.Drivers.BaseDrv;
using Xunit;

namespace KeyGuard.Tests.Driver
{
    /// <summary>
    /// Работы драйвера (003) на заглушке ядра
    /// </summary>
    public class DriverTests
    {
        private static object Field(object AObject, string AName)
        {
            // GetField searches only the runtime type, so a private field declared on a base class
            // is not found and GetValue then throws.
            return AObject.GetType().GetField(AName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(AObject);
        }

        [Fact]
        public void DriverInfoNamesItsClass()
        {
            using (var LRun = new THostRun())
            {
                // The host prints one info line naming the driver, its DRIVERID, versions and
                // implementing class.
                Assert.Contains("Драйвер: Драйвер СКУД \"KeyGuard\", DRIVERID=267, версия 1.0.0.0, история: 1.0.0.0, класс: KeyGuardDrv.KeyGuardClass", LRun.Text);
                Assert.IsType<TKeyGuardInt>(LRun.Host.Instance);
                // Скрипт обновления БД - в windows-1251
                var LScript = BaseDrvCommon.GetWorkPath() + @"\Updates\9.9.9.9.sql";
                Directory.CreateDirectory(Path.GetDirectoryName(LScript));
                File.WriteAllText(LScript, "UPDATE Ключи SET Помещение = '101'", Encoding.GetEncoding(1251));
                try
                {
                    Assert.Equal("UPDATE Ключи SET Помещение = '101'", LRun.Host.Info.GetScriptForVersion("9.9.9.9"));
                }
                finally
                {
                    File.Delete(LScript);
                }
            }
        }

        [Fact]
        public void StartHandsServerToProtocolDriverThatStaysOff()
        {
            using (var LRun = new THostRun())
            {
                var LProt = Field(LRun.Host.Instance, "FProtDrv");
                Assert.Equal("127.0.0.1", Field(LProt, "FIPServer"));
                Assert.Equal(8000, Field(LProt, "FPortServer"));
                Assert.Null(Field(LProt, "FKeyGuardThreads"));
            }
            var LTree = Path.GetTempFileName();
            File.WriteAllText(LTree, File.ReadAllText(Path.Combine(THostRun.Samples, "tree.xml")).Replace(">127.0.0.1<", "><"));
            using (var LRun = new THostRun(LTree))
                Assert.Contains("Не задан IP-адрес сервера", LRun.Text);
        }

        /// <summary>
        /// "net 110 3" is answered with -2 and -3 for SDN 110 and raises codes 3 and 6, while a
        /// non-numeric SDN gets -1. "net 110 4", with the cabinet server not running, still raises
        /// code 6 and logs no error.
        /// </summary>
        [Fact]
        public void FullInitRequestIsRefusedWithoutConnectedCabinet()
        {
            using (var LRun = new THostRun())
            {
                LRun.Host.Execute("net 110 3");
                Assert.True(LRun.WaitFor("id=5: 110;-2"));
                Assert.Contains("id=5: 110;-3", LRun.Text);
                Assert.Contains("SDN=110 код=3 ", LRun.Text);
                Assert.Contains("SDN=110 код=6 ", LRun.Text);
                LRun.Host.Execute("net abc 3");
                Assert.True(LRun.WaitFor(";-1"));
                // Прерывание при незапущенном сервере ключниц
                LRun.Clear();
                LRun.Host.Execute("net 110 4");
                Assert.True(LRun.WaitFor("SDN=110 код=6 "));
                // Waiting until the core's network work is idle makes sure no late error line can
                // follow the check.
                LRun.Host.Core.WaitNetIdle();
                Assert.DoesNotContain("ОШИБКА", LRun.Text);
            }
        }

        /// <summary>
        /// The sample change file raises code 41 on cabinets 110 and 120. A change naming only
        /// access level 3 raises none, so in the sample data level 3 reaches neither cabinet.
        /// </summary>
        [Fact]
        public void ChangeOfAccessLevelRaisesReinitOnItsCabinets()
        {
            using (var LRun = new THostRun())
            {
                LRun.Host.Execute("change " + Path.Combine(THostRun.Samples, "change.xml"));
                Assert.Contains("SDN=110 код=41 ", LRun.Text);
                Assert.Contains("SDN=120 код=41 ", LRun.Text);
                LRun.Clear();
                var LInt = (TKeyGuardInt)LRun.Host.Instance;
                // OnChange is called directly on the instance with a minimal change document.
                LInt.OnChange("<changes><change><actions><action><acc_levels><acc_level id='3'/></acc_levels></action></actions></change></changes>");
                Assert.DoesNotContain("код=41", LRun.Text);
            }
        }

        /// <summary>
        /// A refused licence clears FProtDrv, after which a net request for 110 no longer gets a -3
        /// answer.
        /// </summary>
        [Fact]
        public void RefusedLicenceDestroysProtocolDriver()
        {
            using (var LRun = new THostRun())
            {
                LRun.Host.Execute("licence");
                Assert.Contains("ЛИЦЕНЗИЯ: отказ", LRun.Text);
                Assert.Null(Field(LRun.Host.Instance, "FProtDrv"));
                LRun.Host.Execute("net 110 3");
                LRun.Host.Core.WaitNetIdle();
                Assert.DoesNotContain("110;-3", LRun.Text);
            }
        }

        /// <summary>
        /// Each reload rereads the server parameters and ends with code 41 on SDN 100, so the port
        /// becomes 8001. A change made while the second reload has the server stopped is picked up
        /// by the third. Three code-41 events are counted and the port ends as 8003. wait and
        /// restore then write pause and resume messages into the log buffer.
        /// </summary>
        [Fact]
        public void ReloadCommandReloadsWithEvent41()
        {
            using (var LRun = new THostRun())
            {
                var LProt = Field(LRun.Host.Instance, "FProtDrv");
                var LServer = LRun.Host.Core.Roots[0].All().First(x => x.SDN == 101);
                LServer.Params["PortServer"] = "8001";
                LRun.Host.Execute("reload");
                Assert.True(LRun.WaitFor("SDN=100 код=41 ", 8000));
                Assert.Equal(8001, Field(LProt, "FPortServer"));
                // Изменение во время перезагрузки (сервер остановлен) загружается следующей перезагрузкой
                LServer.Params["PortServer"] = "8002";
                LRun.Host.Execute("reload");
                // FKeyGuardLogBuff is null while the server is stopped, which is the moment the
                // next change must be made.
                Assert.True(SpinWait.SpinUntil(() => Field(LProt, "FKeyGuardLogBuff") == null, 8000));
                LServer.Params["PortServer"] = "8003";
                LRun.Host.Execute("reload");
                Assert.True(SpinWait.SpinUntil(() => Regex.Matches(LRun.Text, "SDN=100 код=41 ").Count == 3, 10000));
                Assert.Equal(8003, Field(LProt, "FPortServer"));
                LRun.Host.Execute("wait");
                LRun.Host.Execute("restore");
                // FBuff is read from the log buffer object by reflection and joined one entry per
                // line.
                var LLog = string.Join("\n", (IEnumerable<string>)Field(Field(LProt, "FKeyGuardLogBuff"), "FBuff"));
                Assert.Contains("Работа приостановлена.", LLog);
                Assert.Contains("Возобновление работы.", LLog);
            }
        }

        [Fact]
        public void UsersAreBuiltFromCardsOfLevelsWithCabinetKeys()
        {
            // Calls the private GetFullDataFromChangeManager for cabinet 110 by reflection.
            List<TUser> Users(THostRun ARun) => (List<TUser>)typeof(TKeyGuardInt).GetMethod("GetFullDataFromChangeManager", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(ARun.Host.Instance, new object[] { 110 });
            using (var LRun = new THostRun())
            {
                var LUsers = Users(LRun);
                // Cabinet 110's users are Иванов and Петрова, each with a PIN, a card number and
                // the key SDNs they may take.
                Assert.Equal(new[] { "Иванов И.И.", "Петрова А." }, LUsers.Select(x => x.Name).OrderBy(x => x));
                var LIvanov = LUsers.Single(x => x.Name == "Иванов И.И.");
                Assert.Equal("1234", LIvanov.Pass);
                // The card 00A1B2C3 is compared as the eight bytes BitConverter gives for it as a
                // long.
                Assert.Equal(BitConverter.GetBytes(0x00A1B2C3L), LIvanov.CardNo);
                Assert.Equal(new[] { 112, 113 }, LIvanov.Keys);
                var LPetrova = LUsers.Single(x => x.Name == "Петрова А.");
                Assert.Equal("123456", LPetrova.Pass);
                Assert.Equal(new[] { 113 }, LPetrova.Keys);
                Assert.Contains("PIN больше 6 символов", LRun.Text);
            }
            // Ошибка в данных пропуска: списка нет, а не часть его
            var LPersons = Path.GetTempFileName();
            // Replacing one card's FC value with non-hex text makes the whole call return null and
            // log a general data-request error, not a partial list.
            File.WriteAllText(LPersons, File.ReadAllText(Path.Combine(THostRun.Samples, "persons.xml")).Replace("FC=\"00D4E5F6\"", "FC=\"нет\""));
            using (var LRun = new THostRun(null, LPersons))
            {
                Assert.Null(Users(LRun));
                Assert.Contains("ОШИБКА: Общая ошибка запроса данных у ядра", LRun.Text);
            }
        }

        /// <summary>
        /// A permission change on key SDN 122 raises code 41 only on cabinet 120. A card change
        /// with access level 1 raises it only on cabinet 110.
        /// </summary>
        [Fact]
        public void ChangeSelectsCabinetsByKeyAndByCardLevel()
        {
            using (var LRun = new THostRun())
            {
                var LInt = (TKeyGuardInt)LRun.Host.Instance;
                LInt.OnChange("<changes><change><actions><action><paccls><paccl SUBDEVICENO='122'/></paccls></action></actions></change></changes>");
                Assert.Contains("SDN=120 код=41 ", LRun.Text);
                Assert.DoesNotContain("SDN=110 код=41 ", LRun.Text);
                LRun.Clear();
                LInt.OnChange("<changes><change><actions><action><cards><card ACCESSLEVEL='1'/></cards></action></actions></change></changes>");
                Assert.Contains("SDN=110 код=41 ", LRun.Text);
                Assert.DoesNotContain("SDN=120 код=41 ", LRun.Text);
            }
        }
    }
}

namespace KeyGuard.Tests.Protocol
{
    /// <summary>
    /// Tests sharing this xUnit collection run one after another, not in parallel.
    /// </summary>
    [Collection("Протокол")]
    public class TCoreEventsTests
    {
        [Fact]
        public void KeyTakenReachesCoreThroughDriverInstance()
        {
            using (var LRun = new THostRun())
            using (var S = new TStand((IEvents)LRun.Host.Instance, (11, "127.0.0.2", new[] { 2 })))
            {
                var C = S.Cabinet("127.0.0.2", new[] { 2 });
                Assert.True(LRun.WaitFor("СОСТОЯНИЕ SDN=112 состояние=1"));
                C.TakeKey(2, 3, 5, 0xABCDEF);
                Assert.True(LRun.WaitFor("код=20 "));
                Assert.Matches("СОБЫТИЕ SDN=112 код=20 время=[^ ]+ [^ ]+ карта=ABCDEF ExtStr1=3 ExtStr2=5", LRun.Text);
                Assert.Equal(20, LRun.Host.Core.AllDevices().Single(x => x.SDN == 112).LastState);
            }
        }
    }
}
