using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

namespace DriverConfig
{
    /// <summary>
    /// Импорт и экспорт конфигурации выбранного устройства
    /// </summary>
    public sealed partial class ConfigForm
    {
        /// <summary>
        /// Списки импорта для LoadTreeFromFile: результат сравнения файла с устройствами выбранного
        /// </summary>
        internal sealed class TImportLists
        {
            public readonly List<TAddOrChangeItem> Changing = new List<TAddOrChangeItem>();
            public readonly List<TAddOrChangeItem> Adding = new List<TAddOrChangeItem>();
            public readonly List<TDeviceNodeData> Deleting = new List<TDeviceNodeData>();
            public readonly List<Tuple<int, bool>> GUO = new List<Tuple<int, bool>>();

            /// <summary>
            /// Устройства, которым нашлась вершина файла
            /// </summary>
            public readonly List<TDeviceNodeData> Matched = new List<TDeviceNodeData>();

            /// <summary>
            /// Почему файл не подходит (null - подходит)
            /// </summary>
            public string Error;
        }

        private void ImportLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var LFileName = PickFile(true);
            if (LFileName != null)
                Import(LFileName);
        }

        private void ExportLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var LFileName = PickFile(false);
            if (LFileName != null)
                Export(LFileName);
        }

        /// <summary>
        /// Файл для импорта или экспорта выбранного устройства (null - не выбран)
        /// </summary>
        private string PickFile(bool AIsImport)
        {
            string LFileName = null;
            // The name is read right after construction, so it is set only if the callback has run
            // by then; otherwise the result is null, as with no selected device.
            if (SelectedDevice != null)
                new TDialogThread(AFileName => LFileName = AFileName, AIsImport);
            return LFileName;
        }

        /// <summary>
        /// Ожидание задачи; окно тем временем обрабатывает сообщения (ход выполнения), но недоступно; после неё ход скрыт
        /// </summary>
        private T WaitTask<T>(Task<T> ATask)
        {
            // Disabling the form stops input while DoEvents below pumps messages, so handlers like
            // Import cannot start again mid-task.
            Enabled = false;
            try
            {
                while (!ATask.IsCompleted)
                {
                    // Pumping keeps progress updates drawn. The short sleep stops the loop from
                    // spinning a core.
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                // A faulted task throws here, as an AggregateException; the finally block still
                // runs.
                return ATask.Result;
            }
            finally
            {
                Application.DoEvents();
                ProgressBar.Visible = false;
                Enabled = true;
            }
        }

        private void ShowWarning(string AMessage)
        {
            MessageBox.Show(AMessage, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Импорт файла в выбранное устройство: XML экспорта - как есть, другой файл - через расширение драйвера (ConfigImport)
        /// </summary>
        /// <param name="AFileName">Файл</param>
        /// <returns>Импорт выполнен</returns>
        internal bool Import(string AFileName)
        {
            var LDevice = SelectedDevice;
            if (LDevice == null)
                return false;
            var LDocument = new XmlDocument();
            try
            {
                // The text is decoded as code page 1251 only to sniff the format and for the
                // extension. XML is reloaded from the file so its own declared encoding applies.
                var LText = File.ReadAllText(AFileName, Encoding.GetEncoding(1251));
                // Any file whose first non-blank character is "<" is taken as an export XML;
                // everything else goes to the extension.
                if (LText.TrimStart().StartsWith("<"))
                    LDocument.Load(AFileName);
                else
                {
                    var LResult = FExtConfig != null ? WaitTask(FExtConfig.ConfigImport(LText, this, FCancel.Token)) : new Tuple<bool, string>(false, "Драйвер не импортирует файлы этого формата");
                    if (!LResult.Item1)
                    {
                        // An empty message means failure with nothing to report, so no warning is
                        // shown.
                        if (LResult.Item2 != "")
                            ShowWarning(LResult.Item2);
                        return false;
                    }
                    // On success, Item2 holds the XML text built by the extension.
                    LDocument.LoadXml(LResult.Item2);
                }
            }
            catch (Exception LE)
            {
                // Read errors, XML parse errors and extension faults all end here, before the tree
                // is touched.
                ShowWarning($"Не удалось прочитать файл \"{AFileName}\": {LE.Message}");
                return false;
            }
            // The whole file is checked before anything is loaded; on error the device stays
            // unchanged.
            var LLists = CompareWithImport(LDocument.DocumentElement, LDevice);
            if (LLists.Error != null)
            {
                ShowWarning($"Файл не подходит устройству \"{LDevice.Name}\": {LLists.Error}");
                return false;
            }
            var LLoaded = WaitTask(LoadTreeFromFile(LDevice, this, FCancel.Token, LLists.Changing, LLists.Adding, LLists.Deleting, LLists.GUO, true, false));
            UpdateChildsFromSelectedNode();
            ShowSelectedNode();
            // Changes are reported even when the load was only partial.
            if (LLoaded.Item2)
                OnChangedData();
            if (!LLoaded.Item1)
                ShowWarning("Ошибка импорта: конфигурация загружена не полностью");
            return LLoaded.Item1;
        }

        /// <summary>
        /// Сравнение конфигурации из файла (Config) с выбранным устройством: списки для LoadTreeFromFile
        /// </summary>
        /// <param name="AConfig">Config: параметры и группа выбранного устройства, его дочерние вершины, GUOGroups</param>
        /// <param name="ADevice">Выбранное устройство</param>
        internal TImportLists CompareWithImport(XmlElement AConfig, TDeviceNodeData ADevice)
        {
            var LLists = new TImportLists();
            // A null root also counts as missing Config.
            if (AConfig?.Name != "Config")
            {
                LLists.Error = "нет вершины Config";
                return LLists;
            }
            // Свои параметры выбранного устройства (IP-адрес ключницы) файл не меняет: импорт в другую ключницу не должен дать ей чужой адрес.
            // Params остаётся пустым: по нему LoadTreeFromFile очищает группу устройства, а Groups файла её заполняют
            var LRoot = (XmlElement)AConfig.CloneNode(true);
            // The clone keeps AConfig intact, because CompareImportNode reads its child nodes
            // below.
            LRoot.SelectSingleNode("Params")?.RemoveAll();
            LLists.Changing.Add(new TAddOrChangeItem(LRoot, ADevice, null));
            // Marking the root as matched stops an ID match from picking it again as a child.
            LLists.Matched.Add(ADevice);
            LLists.Error = CompareImportNode(AConfig, ADevice, null, ADevice.ParsedElement.XMLNode, ADevice, LLists);
            AddLackingToDeleting(ADevice, LLists);
            foreach (XmlNode LGroup in AConfig.SelectNodes("GUOGroups/GUOGroup"))
            {
                // A group without a numeric Addr is skipped. CanModify is false only for the text
                // "false" in any case; a missing attribute gives true.
                if (int.TryParse(LGroup.Attributes["Addr"]?.Value, out var LAddr))
                    LLists.GUO.Add(new Tuple<int, bool>(LAddr, LGroup.Attributes["CanModify"]?.Value.ToLower() != "false"));
            }
            return LLists;
        }

        /// <summary>
        /// Дочерние вершины файла: совпавшие с устройством (по параметру ID или по типу и адресу) - в изменяемые, остальные - в добавляемые
        /// </summary>
        /// <param name="AFileNode">Вершина файла</param>
        /// <param name="ADevice">Её устройство (null - оно только добавляется элементом AItem)</param>
        /// <param name="AItem">Элемент добавляемого устройства</param>
        /// <param name="ATemplate">Вершина шаблона устройства</param>
        /// <param name="ARoot">Выбранное устройство: в нём ищется устройство по ID</param>
        /// <param name="ALists">Списки импорта</param>
        /// <returns>Почему файл не подходит (null - подходит)</returns>
        private string CompareImportNode(XmlNode AFileNode, TDeviceNodeData ADevice, TAddOrChangeItem AItem, XmlNode ATemplate, TDeviceNodeData ARoot, TImportLists ALists)
        {
            // Siblings sharing a template are counted to enforce MaxCount. With MaxCount 2, a
            // third sibling rejects the file.
            var LCounts = new Dictionary<XmlNode, int>();
            // Keys look like "5/3" for type 5 and address 3. Duplicates are checked among siblings
            // only, so the same pair under different parents is allowed.
            var LAddrs = new HashSet<string>();
            foreach (XmlNode LNode in AFileNode.ChildNodes)
            {
                if (LNode.Name != "Node")
                    continue;
                if (!int.TryParse(LNode.Attributes?["DevType"]?.Value, out var LDevType) || !int.TryParse(LNode.Attributes["Address"]?.Value, out var LAddr))
                    return "у вершины нет типа или адреса";
                var LTemplate = GetTemplateFromImportNode(LDevType, LAddr, ATemplate);
                if (LTemplate == null)
                    return $"устройство типа {LDevType} с адресом {LAddr} не описано шаблоном";
                if (!LAddrs.Add($"{LDevType}/{LAddr}"))
                    return $"устройство типа {LDevType} с адресом {LAddr} повторяется";
                var LElement = new TParsedElement(LTemplate);
                LCounts[LTemplate] = LCounts.TryGetValue(LTemplate, out var LCount) ? LCount + 1 : 1;
                if (LCounts[LTemplate] > LElement.MaxCount)
                    return $"устройств \"{LElement.Name}\" больше {LElement.MaxCount}";
                var LID = LNode.SelectSingleNode("Params/Param[@ID='ID']")?.InnerText;
                // The ID search covers the whole selected subtree, so a device under a different
                // parent in the file is still found. Type and address are tried only under the
                // current device. With no device (parent being added), only IDs match.
                var LFound = LID == null ? null : ARoot.GetAllNodes().FirstOrDefault(x => x.GetParamByID("ID")?.Value == LID);
                if (LFound == null && ADevice != null)
                    LFound = ADevice.Find(x => x.DevType == LDevType && x.Addr == LAddr);
                string LError;
                // A device already matched, for example by a repeated ID, is not changed twice;
                // the node becomes an addition instead.
                if (LFound != null && !ALists.Matched.Contains(LFound))
                {
                    var LChanging = new TAddOrChangeItem(LNode, LFound, AItem);
                    if (ADevice != null && LFound.Parent != ADevice)
                        LChanging.ParentDeviceNodeForIDs = ADevice;
                    ALists.Changing.Add(LChanging);
                    ALists.Matched.Add(LFound);
                    LError = CompareImportNode(LNode, LFound, null, LFound.ParsedElement.XMLNode, ARoot, ALists);
                }
                else
                {
                    // У нового родителя AItem: устройство вершины по умолчанию LoadTreeFromFile найдёт сам
                    var LAdding = new TAddOrChangeItem(LNode, ADevice, AItem);
                    ALists.Adding.Add(LAdding);
                    LError = CompareImportNode(LNode, null, LAdding, LTemplate, ARoot, ALists);
                }
                // The first error stops the whole comparison. The partly filled lists are
                // discarded by the caller.
                if (LError != null)
                    return LError;
            }
            return null;
        }

        /// <summary>
        /// Устройства, которых нет в файле, - в удаляемые; вершины по умолчанию остаются, их дочерние проверяются
        /// </summary>
        private static void AddLackingToDeleting(TDeviceNodeData ADevice, TImportLists ALists)
        {
            foreach (var LChild in ADevice)
            {
                // A default node stays even when absent from the file. A missing ordinary device
                // is deleted whole, so its children are not listed separately.
                if (ALists.Matched.Contains(LChild) || LChild.ParsedElement.IsDefaultNode)
                    AddLackingToDeleting(LChild, ALists);
                else
                    ALists.Deleting.Add(LChild);
            }
        }

        /// <summary>
        /// Экспорт выбранного устройства в XML (параметры, дочерние устройства, группы, GUOGroups)
        /// </summary>
        /// <param name="AFileName">Файл</param>
        /// <returns>Экспорт выполнен</returns>
        internal bool Export(string AFileName)
        {
            var LDevice = SelectedDevice;
            if (LDevice == null)
                return false;
            var LExport = WaitTask(SaveTreeToFile(LDevice, this, FCancel.Token));
            try
            {
                // A null tree and failed group collection both go to the catch to share one
                // warning.
                if (LExport == null || !WaitTask(GetGroupsForSaveToFile(LExport, new TCallbackObject(this), FCancel.Token)))
                    throw new Exception("не удалось собрать конфигурацию");
                LExport.Config.Save(AFileName);
                return true;
            }
            catch (Exception LE)
            {
                ShowWarning($"Ошибка экспорта в \"{AFileName}\": {LE.Message}");
                return false;
            }
        }
    }
}
