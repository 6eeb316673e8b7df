/*
 * Exercises the configuration window's import, export and clear actions end to end against a stub
 * core. A CSV or XML file is written to a temp path and fed to ConfigForm.Import or Export with a
 * tree node selected. ButtonOK then commits the change, and the stub core's sub-devices are read
 * back by SDN. Helpers build the CSV, flatten a key group into slash-joined strings, and capture a
 * message box's text while answering it. CompareWithImport is checked directly for its changing,
 * adding, deleting and GUO lists, and TConfigParse for its CSV-to-XML rules.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using BastionHost;
using DriverConfig;
using KeyGuardConfigExt;
using Xunit;

namespace KeyGuard.Tests.Config
{
    /// <summary>
    /// Импорт, экспорт и очистка в окне конфигурации, открытом как из KeyGuardClass.DrvWindows(1); правила сравнения и TConfigParse
    /// </summary>
    public class ImportExportTests
    {
        /// <summary>
        /// Header row the CSV import expects; the parse test shows that a file whose first line
        /// differs is refused with the bad-file message.
        /// </summary>
        private const string Header = "\"Название\";\"Код\";\"Адрес\";\"Номер ключа\";\"Помещение\"";

        /// <summary>CSV, как его сохраняет таблица: windows-1251, CR LF и после последней строки</summary>
        private static string Csv(params string[] ALines)
        {
            // GetTempFileName creates a new empty file for each call; the whole content is written
            // over it next.
            var LFile = Path.GetTempFileName();
            // Lines are joined with CR LF and one more CR LF is appended, so Csv(Header, row)
            // writes "Header\r\nrow\r\n" with the last row ended too.
            File.WriteAllText(LFile, string.Join("\r\n", ALines) + "\r\n", Encoding.GetEncoding(1251));
            return LFile;
        }

        /// <summary>Ключи группы ядра: имя/адрес/место/адрес ключа/номер/помещение</summary>
        private static string[] CoreKeys(TConfigFixture AFix, int AKeysSDN)
        {
            // Takes the direct children of the sub-device with SDN AKeysSDN in core order and
            // renders each as Name/Address/PlaceNubmer/KeyAddr/KeyNumber/RoomName. Whole key lists
            // then compare as string arrays, e.g. "Ключ от кассы/2/2/2/0A1B2C3E/102А". Cast throws
            // if a child is not a TSubDeviceStub.
            return ((IEnumerable<object>)AFix.Core.GetSubDeviceBySdn(AKeysSDN).Childs).Cast<TSubDeviceStub>()
                .Select(x => string.Join("/", new[] { x.Name, x.Address.ToString() }.Concat(new[] { "PlaceNubmer", "KeyAddr", "KeyNumber", "RoomName" }.Select(p => x.Params[p])))).ToArray();
        }

        /// <summary>Сообщение, показанное во время действия (окно сообщения закрывается кнопкой AButton)</summary>
        private static string Answered(Action AAction, string AButton = "OK")
        {
            // The answering task starts before the action because the action blocks in a modal
            // message box; AButton closes the box, and the returned text is what tests compare
            // with the expected message.
            var LAnswer = Task.Run(() => TUiThread.Answer(AButton));
            AAction();
            return LAnswer.Result;
        }

        /// <summary>
        /// Imports three rows into the second cabinet and checks both the form tree and the core
        /// after commit. The second row has an empty code, which becomes 2, one past the previous
        /// code. The third row keeps its code 7 and, having no room, gets "[не указан]". Keys land
        /// in group 121, the first with SDN 122. After reload, FAllKeys holds three entries tied to
        /// 120, the cabinet's SDN.
        /// </summary>
        [Fact]
        public void ImportCsv_ThreeKeysIntoCabinet_OK_ReloadHandsThemToProtocolDriver()
        {
            using (var LRun = new THostRun())
            using (var LFix = new TConfigFixture(LRun.Host.Core))
            {
                LFix.Select("Ключницы", "Ключница 2");
                Assert.True(LFix.Form.Import(Csv(Header, "\"Ключ от склада\";\"1\";1;\"0A1B2C3D\";\"101\"",
                    "\"Ключ от кассы\";;2;\"0A1B2C3E\";\"102А\"", "\"Ключ от серверной\";\"7\";3;\"FF00AA11\";")));
                Assert.Equal(new[] { "Ключ от склада", "Ключ от кассы", "Ключ от серверной" },
                    LFix.Form.SelectedDevice[0].TreeNode.Nodes.Cast<TreeNode>().Select(x => x.Text));
                // The progress bar must be hidden again once Import has returned.
                Assert.False(LFix.Form.ProgressBar.Visible);
                LFix.Form.ButtonOK.PerformClick();
                Assert.Equal(new[] { "Ключ от склада/1/1/1/0A1B2C3D/101", "Ключ от кассы/2/2/2/0A1B2C3E/102А", "Ключ от серверной/3/7/3/FF00AA11/[не указан]" },
                    CoreKeys(LFix, 121));
                Assert.Equal(122, ((TSubDeviceStub)LFix.Core.GetSubDeviceBySdn(121).Childs[0]).SDN);
                LRun.Host.Execute("reload");
                // Reload runs asynchronously, so the test waits up to 8000 ms for code 41 on SDN
                // 100 before reading the protocol driver's key list.
                Assert.True(LRun.WaitFor("SDN=100 код=41 ", 8000));
                // The private key list is read by reflection; each tuple's second item is compared
                // with the cabinet SDN 120.
                var LKeys = TUiThread.Field<List<Tuple<int, int>>>(LRun.Host.Instance, "FAllKeys");
                Assert.Equal(3, LKeys.Count(x => x.Item2 == 120));
            }
        }

        /// <summary>
        /// Re-imports into the first cabinet. The row at address 1 updates the existing key in
        /// place (SDN 112, room now 105), and the row at address 3 adds a key. The key with SDN 113
        /// is absent from the file and is deleted from the core.
        /// </summary>
        [Fact]
        public void ImportChangedCsv_ChangedKeyUpdated_MissingDeleted_NewAdded()
        {
            using (var LFix = new TConfigFixture())
            {
                LFix.Select("Ключницы", "Ключница 1");
                Assert.True(LFix.Form.Import(Csv(Header, "\"Ключ от склада\";\"1\";1;\"0A1B2C3D\";\"105\"", "\"Ключ от архива\";\"5\";3;\"12345678\";\"3Б\"")));
                LFix.Form.ButtonOK.PerformClick();
                Assert.Equal(new[] { "Ключ от склада/1/1/1/0A1B2C3D/105", "Ключ от архива/3/5/3/12345678/3Б" }, CoreKeys(LFix, 111));
                Assert.Equal(112, ((TSubDeviceStub)LFix.Core.GetSubDeviceBySdn(111).Childs[0]).SDN);
                Assert.Null(LFix.Core.GetSubDeviceBySdn(113));
            }
        }

        /// <summary>
        /// The second row's room "10АБ" has two letters, breaking the rule of at most one letter
        /// and five digits. Import returns false after showing the bad-file message. Key names
        /// stay, IsDataChanged stays false, and committing leaves the printed core tree exactly as
        /// it was.
        /// </summary>
        [Fact]
        public void ImportBadCsv_Refused_TreeUnchanged()
        {
            using (var LFix = new TConfigFixture())
            {
                var LBefore = LFix.PrintedTree();
                var LKeys = LFix.Select("Ключницы", "Ключница 1")[0];
                var LFile = Csv(Header, "\"Ключ\";\"1\";1;\"0A1B2C3D\";\"101\"", "\"Ключ\";\"2\";2;\"0A1B2C3E\";\"10АБ\"");
                // Answered wraps Import so the modal error box is closed and its text returned.
                Assert.Equal("Неверный файл конфигурации!", Answered(() => Assert.False(LFix.Form.Import(LFile))));
                Assert.Equal(new[] { "Ключ 1", "Ключ 2" }, LKeys.Select(x => x.Name));
                Assert.False(LFix.Form.IsDataChanged);
                LFix.Form.ButtonOK.PerformClick();
                Assert.Equal(LBefore, LFix.PrintedTree());
            }
        }

        /// <summary>
        /// Exports the first cabinet to XML and imports that file into the second. The keys are
        /// copied, but the second cabinet keeps its own IPAddress.
        /// </summary>
        [Fact]
        public void ExportCabinet_ImportIntoAnother_SameKeys_OwnAddressKept()
        {
            using (var LFix = new TConfigFixture())
            {
                LFix.Select("Ключницы", "Ключница 1");
                var LFile = Path.GetTempFileName();
                Assert.True(LFix.Form.Export(LFile));
                // The exported root's first Params child holds the first cabinet's IP address,
                // 127.0.0.2.
                Assert.Equal("127.0.0.2", XElement.Load(LFile).Element("Params").Elements().First().Value);
                LFix.Select("Ключницы", "Ключница 2");
                Assert.True(LFix.Form.Import(LFile));
                Assert.Equal("127.0.0.3", LFix.Grid("IPAddress"));
                LFix.Form.ButtonOK.PerformClick();
                Assert.Equal(CoreKeys(LFix, 111), CoreKeys(LFix, 121));
                Assert.Equal("127.0.0.3", LFix.Param(120, "IPAddress"));
            }
        }

        /// <summary>
        /// Imports onto the cabinet list a file holding one type-44 node at address 2 with a single
        /// group and key. The cabinet with SDN 110 is not matched, so after commit the core logs a
        /// УДАЛЕНО line for it and for 111, 112 and 113 beneath it. The core writes to a
        /// StringWriter so its output can be searched.
        /// </summary>
        [Fact]
        public void ImportWithoutCabinet_OK_CoreDeletesCabinetAndEachOfItsDevices()
        {
            var LOutput = new StringWriter();
            using (var LFix = new TConfigFixture(new TCoreStub(Path.Combine(THostRun.Samples, "tree.xml"), Path.Combine(THostRun.Samples, "persons.xml"), LOutput)))
            {
                LFix.Select("Ключницы");
                var LFile = Path.GetTempFileName();
                File.WriteAllText(LFile, "<Config><Node DevType='44' Address='2'><Node DevType='43' Address='1'><Node DevType='19' Address='1' /></Node></Node></Config>");
                Assert.True(LFix.Form.Import(LFile));
                LFix.Form.ButtonOK.PerformClick();
                // SDNs are parsed from "УДАЛЕНО [n]" lines and sorted, so the order in which the
                // core deletes them does not matter.
                Assert.Equal(new[] { 110, 111, 112, 113 }, System.Text.RegularExpressions.Regex.Matches(LOutput.ToString(), @"УДАЛЕНО \[(\d+)\]")
                    .Cast<System.Text.RegularExpressions.Match>().Select(x => int.Parse(x.Groups[1].Value)).OrderBy(x => x));
            }
        }

        /// <summary>
        /// Invokes the private clear-link handler by reflection so its confirmation box appears.
        /// Answering No leaves the key group's two keys and IsDataChanged untouched. Answering Yes
        /// empties the group and resets IPAddress to the template default 127.0.0.1. After commit
        /// only the first cabinet's keys are gone; group 121 still holds Ключ 3.
        /// </summary>
        [Fact]
        public void ClearCabinet_DeclineChangesNothing_ConfirmRemovesKeysAndResetsParams()
        {
            using (var LFix = new TConfigFixture())
            {
                var LCabinet = LFix.Select("Ключницы", "Ключница 1");
                // The handler is non-public, so it is found with Instance and NonPublic flags and
                // called with the link as sender and null event args.
                var LClear = typeof(ConfigForm).GetMethod("ImportClearLink_LinkClicked", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                Action LClick = () => LClear.Invoke(LFix.Form, new object[] { LFix.Form.ImportClearLink, null });
                Assert.StartsWith("Очистить текущую конфигурацию устройства \"Ключница 1\"", Answered(LClick, "No"));
                Assert.Equal(2, LCabinet[0].Count);
                Assert.False(LFix.Form.IsDataChanged);
                Answered(LClick, "Yes");
                Assert.Empty(LCabinet[0]);
                Assert.Equal("127.0.0.1", LFix.Grid("IPAddress"));
                LFix.Form.ButtonOK.PerformClick();
                Assert.Empty(CoreKeys(LFix, 111));
                Assert.Equal("127.0.0.1", LFix.Param(110, "IPAddress"));
                Assert.Equal(new[] { "Ключ 3" }, CoreKeys(LFix, 121).Select(x => x.Split('/')[0]));
            }
        }

        /// <summary>
        /// Parses the text into a new XmlDocument and returns its root element, the form
        /// CompareWithImport takes.
        /// </summary>
        private static XmlElement Xml(string AText)
        {
            var LDocument = new XmlDocument();
            LDocument.LoadXml(AText);
            return LDocument.DocumentElement;
        }

        /// <summary>
        /// Compares an XML config with the cabinet list without applying it, then applies it with
        /// Import. Cabinet 1, its group and Ключ 1 match by type and address. Ключ 2 matches by ID
        /// k2 under the new cabinet "Новая", though its address there is 7. The new cabinet, its
        /// group and "Новый" are added. Cabinet 2, missing from the file, is deleted. The GUO group
        /// Addr 3 with CanModify false yields (3, false).
        /// </summary>
        [Fact]
        public void Comparison_ByIDOrTypeAndAddress_NewUnderNew_LackingDeleted_DefaultKept_GUO_Refusals()
        {
            using (var LFix = new TConfigFixture())
            {
                var LCabinets = LFix.Select("Ключницы");
                var LKey2 = LCabinets[0][0][1];
                // The ID parameter lets the comparer find this key by ID rather than by type and
                // address.
                LKey2.Params.Add(new TParam("ID", "k2", ""));
                var LConfig = "<Config><Node DevType='44' Address='1'><Node DevType='43' Address='1'><Node DevType='19' Address='1' Name='Ключ 1' /></Node></Node>" +
                    "<Node DevType='44' Address='5' Name='Новая'><Node DevType='43' Address='1'>" +
                    "<Node DevType='19' Address='7' Name='Перенесённый'><Params><Param ID='ID'>k2</Param></Params></Node><Node DevType='19' Address='8' Name='Новый' /></Node></Node>" +
                    "<GUOGroups><GUOGroup Name='Г' Addr='3' CanModify='false' /></GUOGroups></Config>";
                var LLists = LFix.Form.CompareWithImport(Xml(LConfig), LCabinets);
                Assert.Null(LLists.Error);
                // Изменяемые: само устройство, совпавшие по типу и адресу и найденный по ID (под новым родителем)
                Assert.Equal(new[] { "Ключницы", "Ключница 1", "Ключи", "Ключ 1", "Ключ 2" }, LLists.Changing.Select(x => x.DeviceNodeData.Name));
                // The moved key's new parent chain consists of just-added nodes: two steps up is
                // the XML element of cabinet "Новая".
                Assert.Equal("Новая", LLists.Changing[4].ParentJustNowAddedNode.ParentJustNowAddedNode.XMLNode.Attributes["Name"].Value);
                // Добавляемые: под существующим - с родителем, под новым - с элементом родителя
                Assert.Equal(new[] { LCabinets, null, null }, LLists.Adding.Select(x => x.DeviceNodeData));
                Assert.Equal(new[] { null, LLists.Adding[0], LLists.Adding[1] }, LLists.Adding.Select(x => x.ParentJustNowAddedNode));
                // Удаляемые: чего нет в файле; ключ, найденный по ID, остаётся
                Assert.Equal(new[] { "Ключница 2" }, LLists.Deleting.Select(x => x.Name));
                Assert.Equal(Tuple.Create(3, false), Assert.Single(LLists.GUO));

                var LFile = Path.GetTempFileName();
                File.WriteAllText(LFile, LConfig);
                // Import applies the same lists to the tree: cabinet 2 is removed and Ключ 2
                // leaves the first cabinet's group.
                Assert.True(LFix.Form.Import(LFile));
                Assert.Equal(new[] { "Ключница 1", "Новая" }, LCabinets.Select(x => x.Name));
                Assert.Equal(new[] { "Ключ 1" }, LCabinets[0][0].Select(x => x.Name));
                Assert.Equal(new[] { "Новый/8", "Перенесённый/7" }, Assert.Single(LCabinets[1]).Select(x => x.Name + "/" + x.Addr).OrderBy(x => x));
                // LKey2 itself is found under the new cabinet's group, renamed and at address 7.
                Assert.Contains(LKey2, LCabinets[1][0]);

                // Файл не подходит: вершина не из шаблона, повтор адреса, больше MaxCount, не Config
                Assert.Contains("не описано шаблоном", LFix.Form.CompareWithImport(Xml("<Config><Node DevType='19' Address='1' /></Config>"), LCabinets).Error);
                Assert.Contains("повторяется", LFix.Form.CompareWithImport(Xml("<Config><Node DevType='44' Address='1' /><Node DevType='44' Address='1' /></Config>"), LCabinets).Error);
                var LMany = string.Concat(Enumerable.Range(1, 101).Select(x => $"<Node DevType='19' Address='{x}' />"));
                // Compared against the first cabinet, so the group node sits directly under
                // Config; its 101 keys exceed the limit of 100.
                Assert.Contains("больше 100", LFix.Form.CompareWithImport(Xml($"<Config><Node DevType='43' Address='1'>{LMany}</Node></Config>"), LCabinets[0]).Error);
                Assert.NotNull(LFix.Form.CompareWithImport(Xml("<Devices />"), LCabinets).Error);
            }
        }

        /// <summary>
        /// Runs TConfigParse.ConfigImport on the lines joined with CR LF, plus a trailing CR LF,
        /// and blocks on the task. Item1 is success; Item2 is the resulting XML or the error
        /// message.
        /// </summary>
        private static Tuple<bool, string> Parse(params string[] ALines)
        {
            return new TConfigParse().ConfigImport(string.Join("\r\n", ALines) + "\r\n", new TCallbackObject(null), CancellationToken.None).Result;
        }

        [Fact]
        public void ConfigParse_Header_CodesCountedOn_KeyNumberHex_Room()
        {
            // Codes trace as: empty with no previous gives 1; "К-12" gives its digits 12; "x" has
            // no digits and gives 12 + 1 = 13. Rooms: empty gives "[не указан]", and "№ 7-а" loses
            // "№" and the space to become "7-а".
            var LResult = Parse(Header, "\"А\";;1;\"0a\";", "\"Б\";\"К-12\";2;\"0B1C\";\"№ 7-а\"", "\"В\";\"x\";3;\"FF\";\"12345\"");
            Assert.True(LResult.Item1, LResult.Item2);
            var LGroup = XElement.Parse(LResult.Item2).Element("Node");
            // The keys are wrapped in one group node of type 43 at address 1; each key's address
            // is the CSV's third column.
            Assert.Equal("43/1", LGroup.Attribute("DevType").Value + "/" + LGroup.Attribute("Address").Value);
            // Local helper returning the value of the Params child whose ID attribute equals AID;
            // First throws if none matches.
            string Param(XElement AKey, string AID) => AKey.Element("Params").Elements().First(x => x.Attribute("ID").Value == AID).Value;
            var LKeys = LGroup.Elements("Node").ToList();
            Assert.Equal(new[] { "А/1", "Б/2", "В/3" }, LKeys.Select(x => x.Attribute("Name").Value + "/" + x.Attribute("Address").Value));
            // Код: пустой и без цифр - следующий за предыдущим, иначе его цифры
            Assert.Equal(new[] { "1", "12", "13" }, LKeys.Select(x => Param(x, "PlaceNubmer")));
            // Key numbers are kept exactly as written, letter case included.
            Assert.Equal(new[] { "0a", "0B1C", "FF" }, LKeys.Select(x => Param(x, "KeyNumber")));
            // Помещение: пустое - [не указан], знаки кроме букв, цифр и дефиса убираются
            Assert.Equal(new[] { "[не указан]", "7-а", "12345" }, LKeys.Select(x => Param(x, "RoomName")));

            const string LBad = "Неверный файл конфигурации!";
            // A file whose first line is not the expected header is refused even though its data
            // row is valid.
            Assert.Equal(LBad, Parse("\"Имя\";\"Код\"", "\"А\";;1;\"0A\";").Item2);
            // Номер ключа: шестнадцатеричный, чётной длины, не пустой
            foreach (var LNumber in new[] { "0G", "ABC", "" })
                Assert.Equal(LBad, Parse(Header, $"\"А\";;1;\"{LNumber}\";").Item2);
            // Помещение: не больше одной буквы и пяти цифр
            foreach (var LRoom in new[] { "1АБ", "123456" })
                Assert.Equal(LBad, Parse(Header, $"\"А\";;1;\"0A\";\"{LRoom}\"").Item2);
        }
    }
}
