/*
 * Moves a driver's device tree to and from XML. The tree is built or changed from parsed import
 * nodes, and it is saved back out as an export. CreateTree applies its work in a fixed order.
 * Nodes whose parent is being deleted are first moved to a new parent. Then it adds nodes, applies
 * changes, links groups, rebuilds the driver's hardware guard groups and deletes nodes last,
 * reporting progress through the callback after each item. SaveTree walks the tree into a "Config"
 * element and collects the group and hardware-group relations in queues for TExportHelper.
 * TDialogThread opens the file dialog for the import or export path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using SystemColors = System.Drawing.SystemColors;

using Jaldevan.Bastion.Com;

namespace DriverConfig
{
    public sealed partial class ConfigForm : Form, IExtConfigAsyncCallback
    {
        /// <summary>
        /// Shows an open or save file dialog on its own STA thread and blocks the caller until the
        /// dialog closes. If the user confirms, the chosen path is passed to the supplied action;
        /// if the user cancels, the action is never called.
        /// </summary>
        private class TDialogThread
        {
            /// <summary>
            /// True shows an OpenFileDialog for import; false shows a SaveFileDialog for export.
            /// </summary>
            readonly bool FIsImport;

            public TDialogThread(Action<string> setValueFunc, bool AIsImport)
            {
                FIsImport = AIsImport;

                // WinForms common file dialogs need a single-threaded apartment, so a new STA
                // thread is created. Join keeps the constructor synchronous, so the action has
                // already run (or been skipped) by the time the object exists. The action runs on
                // the dialog thread, not the UI thread.
                Thread t = new Thread(new ParameterizedThreadStart(ShowDialogFunc));
                t.SetApartmentState(ApartmentState.STA);
                t.Start(new object[] { setValueFunc });
                t.Join();
            }

            /// <summary>
            /// AValue is the object[] built in the constructor, and its element 0 is the
            /// Action&lt;string&gt; that receives the file name.
            /// </summary>
            private void ShowDialogFunc(object AValue)
            {
                FileDialog d;
                if (FIsImport)
                    d = new OpenFileDialog() { FileName = "" };
                else
                    d = new SaveFileDialog() { FileName = "ConfigExport.xml" };

                // Only OK passes a file name on; any other result leaves the caller's value
                // untouched.
                if (d.ShowDialog() == DialogResult.OK)
                    (((object[])AValue)[0] as Action<string>).Invoke(d.FileName);
            }
        }

        /// <summary>
        /// Returns (tree processed, something changed). Item1 becomes true only if every stage
        /// finished without an exception. Item2 is set by any stage that actually changed a node, a
        /// group or the driver. Changes made before an exception stay applied even though Item1
        /// stays false. AChangingList can grow here, because matched default nodes from AAddingList
        /// are inserted into it.
        /// </summary>
        private Tuple<bool, bool> CreateTree(List<TAddOrChangeItem> AChangingList, List<TAddOrChangeItem> AAddingList, List<TDeviceNodeData> ADeletingList, IExtConfigAsyncCallback ACallback,
                                                TDeviceNodeData ADevice, bool AIsLoadConfigOnStart, bool AIsNeedToRename, List<Tuple<int, bool>> AGUOList)
        {
            // Item1 of the result; it is set only on the last line of the try block.
            bool AIsTreeChanged = false;
            bool AIsSomethingChanged = false;
            try
            {
                //Общее количество итераций
                int ACountOfIterations = AChangingList.Count + AAddingList.Count + ADeletingList.Count;

                //Текущий номер итерации
                int ACurrentIterationNumber = 0;

                //Постановка в колбэке задачи на прогрессбаре
                if (ACallback != null)
                    ACallback.SetProgress(ACurrentIterationNumber, ACountOfIterations);

                // GroupingID from an item's attributes, paired with the node that carries it.
                // Group references are resolved against this list once all adding and changing is
                // done.
                List<Tuple<int, TDeviceNodeData>> AGroupIDQueue = new List<Tuple<int, TDeviceNodeData>>();
                // GUOAddr from an item's attributes, paired with the node and its CanDisarmInGUO
                // flag (false when the attribute is absent). It is used later to fill the device
                // lists of the hardware guard groups.
                List<Tuple<int, TDeviceNodeData, bool>> AGUOAddrQueue = new List<Tuple<int, TDeviceNodeData, bool>>();
                // Group IDs found under a "groups"/"group" child, paired with the node whose
                // GroupedList should receive every node that has that GroupingID.
                List<Tuple<int, TDeviceNodeData>> ASourceOrDestList = new List<Tuple<int, TDeviceNodeData>>();
                

                //Перенос изменяемых элементов, чей родитель удаляется
                if (ADeletingList.Count > 0)
                {
                    //Цикл по всем удаляемым элементам
                    foreach (TDeviceNodeData ADeletingDevice in ADeletingList)
                    {
                        //Цикл по всем изменяемым элементам дерева
                        foreach (TAddOrChangeItem AChangingItem in AChangingList)
                        {                            
                            // A node being changed is rescued only if it hangs directly under a
                            // deleted node and has a new parent given. Otherwise
                            // RecurseDeleteAllChilds at the end would remove it together with its
                            // old parent.
                            if ((AChangingItem.DeviceNodeData?.Parent == ADeletingDevice) && (AChangingItem.ParentDeviceNodeForIDs != null))
                            {
                                // Both the tree node and the underlying sub-device are
                                // re-parented, so the tree and the driver's device model stay
                                // consistent.
                                AChangingItem.DeviceNodeData.BSubDevice.ParentDevice = AChangingItem.ParentDeviceNodeForIDs.BSubDevice;
                                AChangingItem.DeviceNodeData.Parent.Remove(AChangingItem.DeviceNodeData);
                                AChangingItem.ParentDeviceNodeForIDs.Add(AChangingItem.DeviceNodeData);
                                AChangingItem.ParentDeviceNodeForIDs.IsChanged = true;

                                if (AChangingItem.ParentDeviceNodeForIDs.Parent != null)
                                    AChangingItem.ParentDeviceNodeForIDs.Parent.IsChanged = true;

                                // Clearing the new-parent link keeps the "ID" branch of the change
                                // loop from moving this node a second time.
                                AChangingItem.ParentDeviceNodeForIDs = null;
                            }
                        }
                    }
                }

                //Добавление
                for (int i = 0; i < AAddingList.Count; i++)
                {
                    //Если у добавляемого устройства хватает атрибутов для создания
                    //И если данное устройство ещё не было добавлено
                    if (AAddingList[i].XMLNode.Attributes != null &&
                         AAddingList[i].XMLNode.Attributes["DevType"] != null &&
                         AAddingList[i].XMLNode.Attributes["Address"] != null)
                    {
                        //Помечаем, что устройство нужно добавить
                        bool IsNotContains = true;

                        //Если диалог вызван не из дерева, а из меню
                        if (AAddingList[i].DeviceNodeData == null)
                        {
                            // With no target node, the parent added a moment ago is the starting
                            // point. Its children are searched for an existing default node with
                            // the same DevType and Address. If none matches, DeviceNodeData stays
                            // as that parent and is used below as the parent of a newly created
                            // node.
                            AAddingList[i].DeviceNodeData = AAddingList[i].ParentJustNowAddedNode.DeviceNodeData;
                            for (int j = 0; j < AAddingList[i].DeviceNodeData.Count; j++)
                            {
                                // A matching default node is reused instead of creating a
                                // duplicate. For example, DevType="5" Address="2" reuses a child
                                // that is a default node with DevType 5 and Addr 2.
                                if (AAddingList[i].DeviceNodeData[j].ParsedElement.IsDefaultNode &&
                                    AAddingList[i].DeviceNodeData[j].DevType == int.Parse(AAddingList[i].XMLNode.Attributes["DevType"].Value) &&
                                    AAddingList[i].DeviceNodeData[j].Addr == int.Parse(AAddingList[i].XMLNode.Attributes["Address"].Value))
                                {
                                    AAddingList[i].DeviceNodeData = AAddingList[i].DeviceNodeData[j];

                                    //Заполняем все поля полученными из дерева
                                    for (int k = 0; k < AAddingList[i].XMLNode.ChildNodes.Count; k++)
                                    {
                                        string ALowerName = AAddingList[i].XMLNode.ChildNodes[k].Name.ToLower();
                                        switch (ALowerName)
                                        {
                                            case "params":
                                                for (int h = 0; h < AAddingList[i].XMLNode.ChildNodes[k].ChildNodes.Count; h++)
                                                {
                                                    XmlNode AChild = AAddingList[i].XMLNode.ChildNodes[k].ChildNodes[h];

                                                    if ((AChild.Attributes != null) && (AChild.Attributes["ID"] != null))
                                                    {
                                                        // Known params take the imported text and mark the
                                                        // node changed only when the value differs. An
                                                        // unknown param is ignored, except for "ID", which
                                                        // is added as a new param.
                                                        TParam AParam = AAddingList[i].DeviceNodeData.GetParamByID(AChild.Attributes["ID"].Value);

                                                        if (AParam != null)
                                                        {
                                                            if (AParam.Value != AChild.InnerText)
                                                            {
                                                                AParam.Value = AChild.InnerText;
                                                                AAddingList[i].DeviceNodeData.IsChanged = true;
                                                            }
                                                        }
                                                        else if (AChild.Attributes["ID"].Value == "ID")
                                                        {
                                                            AAddingList[i].DeviceNodeData.Params.Add(new TParam("ID", AChild.InnerText, "Уникальный идентификатор"));
                                                        }
                                                    }
                                                }
                                                break;

                                            // Group references are only recorded here; they are
                                            // linked after every node exists, so a reference to a
                                            // node created later in the same pass still resolves.
                                            case "groups":
                                                for (int h = 0; h < AAddingList[i].XMLNode.ChildNodes[k].ChildNodes.Count; h++)
                                                {
                                                    XmlNode AChild = AAddingList[i].XMLNode.ChildNodes[k].ChildNodes[h];
                                                    if (AChild.Name.ToLower() == "group")
                                                        if (AChild.Attributes != null)
                                                            if (AChild.Attributes["ID"] != null)
                                                                ASourceOrDestList.Add(new Tuple<int, TDeviceNodeData>(int.Parse(AChild.Attributes["ID"].Value), AAddingList[i].DeviceNodeData));
                                                }
                                                break;
                                        }
                                    }
                                    // Putting the reused node at the front of AChangingList sends
                                    // it through the change loop as well. That loop runs
                                    // backwards, so this node is handled after the items that were
                                    // already in the list.
                                    AChangingList.Insert(0, AAddingList[i]);
                                    IsNotContains = false;
                                    break;
                                }
                            }
                        }

                        //Создаём элемент и ставим его в нужное место
                        if (IsNotContains)
                        {
                            // Looks up the template by the imported DevType and Address within the
                            // parent's XML element. A null template skips the item entirely: no
                            // node is created and nothing is queued.
                            XmlNode ATemplate = GetTemplateFromImportNode(int.Parse(AAddingList[i].XMLNode.Attributes["DevType"].Value), int.Parse(AAddingList[i].XMLNode.Attributes["Address"].Value), AAddingList[i].DeviceNodeData.ParsedElement.XMLNode);

                            if (ATemplate != null)
                            {
                                AIsSomethingChanged = true;

                                // Only the token of this source reaches the node constructor.
                                CancellationTokenSource ATokenSource = new CancellationTokenSource(); //Блок с токеном отмены, нужен для чтения параметров из доступных устройств

                                string AName = "";
                                if (AAddingList[i].XMLNode.Attributes["Name"] != null)
                                    AName = AAddingList[i].XMLNode.Attributes["Name"].Value;

                                // The new node is built under the parent from
                                // AAddingList[i].DeviceNodeData, using the imported address and
                                // name ("" when there is no Name attribute). The item is then
                                // pointed at the new node, so later stages work on it.
                                TDeviceNodeData ANode = new TDeviceNodeData(this, AAddingList[i].DeviceNodeData, null, ATemplate, ATokenSource.Token, true, int.Parse(AAddingList[i].XMLNode.Attributes["Address"].Value), AName, AIsLoadConfigOnStart);
                                AAddingList[i].DeviceNodeData = ANode;

                                // GroupingID and GUOAddr are queued rather than applied now,
                                // because the groups and guard groups are built only after all
                                // nodes exist.
                                if (AAddingList[i].XMLNode.Attributes["GroupingID"] != null)
                                    AGroupIDQueue.Add(new Tuple<int, TDeviceNodeData>(int.Parse(AAddingList[i].XMLNode.Attributes["GroupingID"].Value), ANode));

                                bool ACanDisarm = false;
                                if (AAddingList[i].XMLNode.Attributes["CanDisarmInGUO"] != null)
                                    ACanDisarm = bool.Parse(AAddingList[i].XMLNode.Attributes["CanDisarmInGUO"].Value);
                                if (AAddingList[i].XMLNode.Attributes["GUOAddr"] != null)
                                    AGUOAddrQueue.Add(new Tuple<int, TDeviceNodeData, bool>(int.Parse(AAddingList[i].XMLNode.Attributes["GUOAddr"].Value), ANode, ACanDisarm));

                                //Заполняем все поля полученными из дерева
                                for (int k = 0; k < AAddingList[i].XMLNode.ChildNodes.Count; k++)
                                {
                                    string ALowerName = AAddingList[i].XMLNode.ChildNodes[k].Name.ToLower();
                                    switch (ALowerName)
                                    {
                                        case "params":
                                            for (int h = 0; h < AAddingList[i].XMLNode.ChildNodes[k].ChildNodes.Count; h++)
                                            {
                                                XmlNode AChild = AAddingList[i].XMLNode.ChildNodes[k].ChildNodes[h];

                                                if ((AChild.Attributes != null) && (AChild.Attributes["ID"] != null))
                                                {
                                                    TParam AParam = ANode.GetParamByID(AChild.Attributes["ID"].Value);

                                                    if (AParam != null)
                                                    {
                                                        if (AParam.Value != AChild.InnerText)
                                                        {
                                                            AParam.Value = AChild.InnerText;
                                                            AAddingList[i].DeviceNodeData.IsChanged = true;
                                                        }
                                                    }
                                                    else if (AChild.Attributes["ID"].Value == "ID")
                                                    {
                                                        ANode.Params.Add(new TParam("ID", AChild.InnerText, "Уникальный идентификатор"));
                                                    }
                                                }
                                            }
                                            break;

                                        case "groups":
                                            for (int h = 0; h < AAddingList[i].XMLNode.ChildNodes[k].ChildNodes.Count; h++)
                                            {
                                                XmlNode AChild = AAddingList[i].XMLNode.ChildNodes[k].ChildNodes[h];
                                                if (AChild.Name.ToLower() == "group")
                                                    if (AChild.Attributes != null)
                                                        if (AChild.Attributes["ID"] != null)
                                                            ASourceOrDestList.Add(new Tuple<int, TDeviceNodeData>(int.Parse(AChild.Attributes["ID"].Value), ANode));
                                            }
                                            break;
                                    }
                                }
                            }
                            // Progress advances only for items that reach this creation branch.
                            ACurrentIterationNumber++;
                            if (ACallback != null)
                                ACallback.SetProgress(ACurrentIterationNumber, ACountOfIterations);
                        }
                    }
                }

                //Поиск и ренейм элементов, совпадающих по id
                for (int i = AChangingList.Count - 1; i >= 0; i--)
                {
                    // The change loop runs from the end to the start. Each item queues its
                    // GroupingID and GUOAddr just as added items do, so the group stages see added
                    // and changed nodes alike.
                    if ((AChangingList[i].XMLNode.Attributes != null) && (AChangingList[i].XMLNode.Attributes["GroupingID"] != null))
                        AGroupIDQueue.Add(new Tuple<int, TDeviceNodeData>(int.Parse(AChangingList[i].XMLNode.Attributes["GroupingID"].Value), AChangingList[i].DeviceNodeData));

                    bool ACanDisarm = false;
                    if (AChangingList[i].XMLNode.Attributes["CanDisarmInGUO"] != null)
                        ACanDisarm = bool.Parse(AChangingList[i].XMLNode.Attributes["CanDisarmInGUO"].Value);
                    if ((AChangingList[i].XMLNode.Attributes != null) && (AChangingList[i].XMLNode.Attributes["GUOAddr"] != null))
                        AGUOAddrQueue.Add(new Tuple<int, TDeviceNodeData, bool>(int.Parse(AChangingList[i].XMLNode.Attributes["GUOAddr"].Value), AChangingList[i].DeviceNodeData, ACanDisarm));

                    // An item whose parent was just added is moved under that new node before its
                    // own values are applied.
                    if (AChangingList[i].ParentJustNowAddedNode != null)
                        AChangingList[i].ChangeParent(AChangingList[i].ParentJustNowAddedNode.DeviceNodeData);

                    // Renaming from the Name attribute happens only when the caller allows it, and
                    // it updates both the tree name and the sub-device name.
                    if (AIsNeedToRename)
                    {
                        if ((AChangingList[i].XMLNode.Attributes?["Name"] != null) &&
                            (AChangingList[i].DeviceNodeData.Name != AChangingList[i].XMLNode.Attributes["Name"].Value))
                        {
                            AChangingList[i].DeviceNodeData.Name = AChangingList[i].XMLNode.Attributes["Name"].Value;
                            AChangingList[i].DeviceNodeData.BSubDevice.Name = AChangingList[i].DeviceNodeData.Name;
                            AChangingList[i].DeviceNodeData.IsChanged = true;
                            AIsSomethingChanged = true;
                        }
                    }

                    for (int j = 0; j < AChangingList[i].XMLNode.ChildNodes.Count; j++)
                    {
                        string ALowerName = AChangingList[i].XMLNode.ChildNodes[j].Name.ToLower();
                        switch (ALowerName)
                        {
                            // Entering "params" clears the node's group links, so the "groups"
                            // references rebuild them from scratch. An item without a "params"
                            // child keeps its old links and adds the new ones to them.
                            case "params":
                                //Если совпало ID, то меняем устройству имя на то, что пришло по дереву
                                AChangingList[i].DeviceNodeData.GroupedList.Clear();
                                for (int k = 0; k < AChangingList[i].XMLNode.ChildNodes[j].ChildNodes.Count; k++)
                                {
                                    XmlNode AChild = AChangingList[i].XMLNode.ChildNodes[j].ChildNodes[k];

                                    if ((AChild.Attributes != null) && (AChild.Attributes["ID"] != null))
                                    {
                                        // A non-empty "Name" param renames the node the same way
                                        // the attribute does, and it is also subject to
                                        // AIsNeedToRename.
                                        if ((AChild.Attributes["ID"].Value == "Name") && AIsNeedToRename && (AChild.InnerText != "") && (AChild.InnerText != AChangingList[i].DeviceNodeData.Name))
                                        {
                                            AChangingList[i].DeviceNodeData.Name = AChild.InnerText;
                                            AChangingList[i].DeviceNodeData.BSubDevice.Name = AChild.InnerText;
                                            AChangingList[i].DeviceNodeData.IsChanged = true;
                                            AIsSomethingChanged = true;
                                        }

                                        // The compare is textual and the assignment numeric. For
                                        // example, text "07" against Addr 7 differs as a string,
                                        // parses to 7, and marks the node changed without changing
                                        // the address. Text that is not a number is ignored.
                                        if ((AChild.Attributes["ID"].Value == "Address") && (AChild.InnerText != AChangingList[i].DeviceNodeData.Addr.ToString()))
                                        {
                                            int AResult;
                                            if (int.TryParse(AChild.InnerText, out AResult))
                                            {
                                                AChangingList[i].DeviceNodeData.Addr = AResult;
                                                AChangingList[i].DeviceNodeData.BSubDevice.Address = AResult;
                                                AChangingList[i].DeviceNodeData.IsChanged = true;
                                                AIsSomethingChanged = true;
                                            }
                                        }

                                        // Any other known param is copied when it differs. The
                                        // "ID" param is excluded, so an existing identifier is
                                        // never overwritten here.
                                        TParam AParam = AChangingList[i].DeviceNodeData.GetParamByID(AChild.Attributes["ID"].Value);
                                        if (AParam != null && AParam.ID != "ID" && AParam.Value != AChild.InnerText)
                                        {
                                            AParam.Value = AChild.InnerText;
                                            AChangingList[i].DeviceNodeData.IsChanged = true;
                                            AIsSomethingChanged = true;
                                        }

                                        // An "ID" param moves the device into place by identity.
                                        // It adds the ID if missing, re-parents under
                                        // ParentDeviceNodeForIDs, and takes the address and device
                                        // type from the item. It also marks the node, its parent
                                        // and the new parent chain as changed.
                                        if (AChild.Attributes["ID"].Value == "ID")
                                        {
                                            if (AChangingList[i].DeviceNodeData.GetParamByID("ID") == null)
                                            {
                                                AChangingList[i].DeviceNodeData.Params.Add(new TParam("ID", AChild.InnerText, "Уникальный идентификатор"));
                                                AChangingList[i].DeviceNodeData.IsChanged = true;
                                                AIsSomethingChanged = true;
                                            }

                                            if (AChangingList[i].ParentDeviceNodeForIDs != null)
                                            {
                                                AChangingList[i].DeviceNodeData.BSubDevice.ParentDevice = AChangingList[i].ParentDeviceNodeForIDs.BSubDevice;
                                                // This uses Parent before the move. The IsChanged
                                                // line further down reads Parent after the move, so
                                                // it marks the new parent.
                                                AChangingList[i].DeviceNodeData.Parent.Remove(AChangingList[i].DeviceNodeData);
                                                AChangingList[i].ParentDeviceNodeForIDs.Add(AChangingList[i].DeviceNodeData);
                                            }

                                            // The address changes only when GetAddr returns a
                                            // number other than -1; unparsable text or -1 leaves
                                            // Addr as it is.
                                            int AAddrResult = -1;
                                            if ((int.TryParse(AChangingList[i].GetAddr(), out AAddrResult)) && (AAddrResult != -1))
                                            {
                                                if ( AAddrResult != AChangingList[i].DeviceNodeData.Addr)
                                                {
                                                    AChangingList[i].DeviceNodeData.Addr = AAddrResult;
                                                    AChangingList[i].DeviceNodeData.BSubDevice.Address = AAddrResult;
                                                }
                                            }

                                            // Changing the device type also changes the icon
                                            // index, which always takes the same value as DevType.
                                            int ADevTypeResult = -1;
                                            if ((int.TryParse(AChangingList[i].GetDevType(), out ADevTypeResult)) && (ADevTypeResult != -1))
                                            {
                                                if (ADevTypeResult != AChangingList[i].DeviceNodeData.DevType)
                                                {
                                                    AChangingList[i].DeviceNodeData.DevType = ADevTypeResult;
                                                    AChangingList[i].DeviceNodeData.BSubDevice.DevType = ADevTypeResult;
                                                    AChangingList[i].DeviceNodeData.ParsedElement.IconIndex = ADevTypeResult;
                                                }
                                            }

                                            AChangingList[i].DeviceNodeData.IsChanged = true;
                                            AChangingList[i].DeviceNodeData.Parent.IsChanged = true;
                                            if (AChangingList[i].ParentDeviceNodeForIDs != null)
                                            {
                                                AChangingList[i].ParentDeviceNodeForIDs.IsChanged = true;
                                                if (AChangingList[i].ParentDeviceNodeForIDs.Parent != null)
                                                    AChangingList[i].ParentDeviceNodeForIDs.Parent.IsChanged = true;
                                            }
                                            AIsSomethingChanged = true;
                                        }
                                    }
                                }
                                break;
                            // Each group reference counts as a change even if the same link
                            // existed before, because the links were cleared in "params".
                            case "groups":
                                //Если совпало ID, то запоминаем группу в которой состоит устройство
                                for (int k = 0; k < AChangingList[i].XMLNode.ChildNodes[j].ChildNodes.Count; k++)
                                {
                                    XmlNode AChild = AChangingList[i].XMLNode.ChildNodes[j].ChildNodes[k];
                                    if (AChild.Name.ToLower() == "group")
                                        if (AChild.Attributes != null)
                                            if (AChild.Attributes["ID"] != null)
                                            {
                                                ASourceOrDestList.Add(new Tuple<int, TDeviceNodeData>(int.Parse(AChild.Attributes["ID"].Value), AChangingList[i].DeviceNodeData));
                                                AIsSomethingChanged = true;
                                            }
                                }
                                break;
                        }
                    }
                    ACurrentIterationNumber++;
                    if (ACallback != null)
                        ACallback.SetProgress(ACurrentIterationNumber, ACountOfIterations);
                }

                //Добавляем в группы
                for (int i = 0; i < ASourceOrDestList.Count; i++)
                {
                    // Links every reference to every node with the same GroupingID. For example, a
                    // node with group ID 5 gets each node whose GroupingID is 5, so two such nodes
                    // give two links.
                    for (int j = 0; j < AGroupIDQueue.Count; j++)
                    {
                        if ((ASourceOrDestList[i].Item1 == AGroupIDQueue[j].Item1))
                        {
                            ASourceOrDestList[i].Item2.GroupedList.Add(AGroupIDQueue[j].Item2);
                            AIsSomethingChanged = true;
                        }
                    }
                }

                //Изменение групп охранения-неохранения
                bool ADriverChanged = false;
                // Collects the hardware guard groups requested in AGUOList. Existing groups that
                // are absent from it are deleted below.
                List<TelnoLio.Bastion.IKDv2.OPSGroup.Config.IBHWOPSGroup> ANeededGUOGroups = new List<TelnoLio.Bastion.IKDv2.OPSGroup.Config.IBHWOPSGroup>();
                var AGUOInfo = ADevice.Driver.OPSGroupInfo;
                // Without OPSGroupInfo on the driver, the hardware guard groups are left
                // untouched.
                if (AGUOInfo != null)
                {
                    for (int i = 0; i < AGUOList.Count; i++)
                    {
                        TelnoLio.Bastion.IKDv2.OPSGroup.Config.IBHWOPSGroup AGroup = null;
                        for (int j = 0; j < AGUOInfo.HWOPSGroupList.Count; j++)
                        {
                            if (AGUOInfo.HWOPSGroupList[j].Address == AGUOList[i].Item1)
                            {
                                AGroup = AGUOInfo.HWOPSGroupList[j];
                                ANeededGUOGroups.Add(AGroup);
                                break;
                            }
                        }

                        // An address missing from the driver creates a new group, named with a
                        // fixed prefix followed by the address and created with AGUOList's second
                        // value.
                        if (AGroup == null)
                        {
                            AGroup = AGUOInfo.HWOPSGroupList.Add(AGUOList[i].Item1, AGUOList[i].Item2);
                            AGroup.Name = "Аппаратная группа " + AGUOList[i].Item1;
                            ANeededGUOGroups.Add(AGroup);
                            AIsSomethingChanged = true;
                            ADriverChanged = true;
                        }

                        // Each requested group's device list is rebuilt from scratch from the
                        // queued GUOAddr entries. Any device entry marks the driver changed, even
                        // if it matches the old contents.
                        AGroup.DeviceInfoList.Clear();

                        for (int j = 0; j < AGUOAddrQueue.Count; j++)
                            if (AGUOAddrQueue[j].Item1 == AGroup.Address)
                            {
                                AGroup.DeviceInfoList.Add(AGUOAddrQueue[j].Item2.BSubDevice, AGUOAddrQueue[j].Item3);
                                AIsSomethingChanged = true;
                                ADriverChanged = true;
                            }
                    }

                    //Удаляем лишние группы охранения-неохранения
                    for (int i = AGUOInfo.HWOPSGroupList.Count - 1; i > 0; i--)
                    {
                        // Runs backwards so that a deletion does not shift the indices still to be
                        // checked.
                        bool ANeedToDelete = true;
                        for (int j = 0; j < ANeededGUOGroups.Count; j++)
                        {
                            if (ANeededGUOGroups[j].Address == AGUOInfo.HWOPSGroupList[i].Address)
                            {
                                ANeedToDelete = false;
                                break;
                            }
                        }

                        if (ANeedToDelete)
                        {
                            AGUOInfo.HWOPSGroupList.DeleteGroup(AGUOInfo.HWOPSGroupList[i]);
                            AIsSomethingChanged = true;
                            ADriverChanged = true;
                        }
                    }
                }

                //Если драйвер был изменен, сохраняем его в БД
                if (ADriverChanged)
                    ADevice.Driver.IsChanged = true;

                //Удаление в последнюю очередь
                for (int i = ADeletingList.Count - 1; i >= 0; i--)
                {
                    // The call comes first in the || so that RecurseDeleteAllChilds always runs;
                    // written the other way round, it would be skipped once something had already
                    // changed.
                    AIsSomethingChanged = RecurseDeleteAllChilds(ADeletingList[i]) || AIsSomethingChanged;
                    ACurrentIterationNumber = ACurrentIterationNumber + 1;
                    if (ACallback != null)
                        ACallback.SetProgress(ACurrentIterationNumber, ACountOfIterations);
                }

                // Reached only when every stage completed; the catch below leaves it false.
                AIsTreeChanged = true;
            }
            catch (Exception E)
            {
                // Errors are logged, not rethrown, so callers learn of a failure only through
                // Item1 of the result.
                BastionCommonConst.TLogCommonFunc.ErrorMes("Ошибка в общем создателе дерева устройств: " + E.Message);
            }
            return new Tuple<bool, bool>(AIsTreeChanged, AIsSomethingChanged);

        }

        /// <summary>
        /// Returns null if anything throws. Unlike CreateTree, it calls ACallback without a null
        /// check, so a callback must be passed.
        /// </summary>
        private TExportHelper SaveTree(TDeviceNodeData ADevice, IExtConfigAsyncCallback ACallback)
        {
            try
            {
                // The bar is reset here and then ends at ACountOfLoops of ACountOfLoops.
                // ACountOfLoops is RecurseGetCountOfNodes plus 20; with 30 nodes it is 50, and the
                // last call fills the bar with 50 of 50.
                ACallback.SetProgress(0, 100);

                #region  Экспорт конфигурации драйвера
                //Дополняем количество циклов при сохранении за счёт управляющих вершин
                int ACountOfLoops = RecurseGetCountOfNodes(ADevice) + 20;

                //Итоговый блок сохранения
                XElement AResult = new XElement("Config");

                //Очередь групп
                List<Tuple<int, TDeviceNodeData>> AGroupQueue = new List<Tuple<int, TDeviceNodeData>>();

                //Очередь источников-приемников группы
                List<Tuple<XElement, TDeviceNodeData>> ASourcesOrDestinations = new List<Tuple<XElement, TDeviceNodeData>>();

                //Рекурсивный вызов для всех вершин
                RecurseSaveTreeToFile(ADevice, 0, ACountOfLoops, AResult, 0, ref AGroupQueue, ref ASourcesOrDestinations);

                #region Добавляем аппаратные группы охранения-неохранения
                //Очередь для групп охранения-неохранения
                List<Tuple<int, int, bool>> AHWOPSGroupQueue = new List<Tuple<int, int, bool>>();

                // The GUOGroups element is written only when the driver has at least one hardware
                // guard group.
                var AGUOInfo = ADevice.Driver.OPSGroupInfo;
                if (AGUOInfo != null)
                {
                    if (AGUOInfo.HWOPSGroupList.Count > 0)
                    {
                        XElement AGUOGroups = new XElement("GUOGroups");

                        for (int i = 0; i < AGUOInfo.HWOPSGroupList.Count; i++)
                        {
                            AGUOGroups.Add(new XElement("GUOGroup",
                                                        new XAttribute("Name", AGUOInfo.HWOPSGroupList[i].Name),
                                                        new XAttribute("Addr", AGUOInfo.HWOPSGroupList[i].Address),
                                                        new XAttribute("CanModify", AGUOInfo.HWOPSGroupList[i].CanModify)));

                            // Device membership is not written into the XML here. Each device goes
                            // into AHWOPSGroupQueue as (device SDN, group address, CanDisarm) for
                            // TExportHelper.
                            for (int j = 0; j < AGUOInfo.HWOPSGroupList[i].DeviceInfoList.Count; j++)
                                AHWOPSGroupQueue.Add(new Tuple<int, int, bool>(AGUOInfo.HWOPSGroupList[i].DeviceInfoList[j].Device.SDN,
                                                                               AGUOInfo.HWOPSGroupList[i].Address,
                                                                               AGUOInfo.HWOPSGroupList[i].DeviceInfoList[j].CanDisarm));
                        }

                        AResult.Add(AGUOGroups);
                    }
                }
                #endregion

                // Completes the progress bar whatever value the recursive save reached.
                ACallback.SetProgress(ACountOfLoops, ACountOfLoops);

                return new TExportHelper(AResult, AGroupQueue, ASourcesOrDestinations, AHWOPSGroupQueue);

                #endregion
            }
            catch (Exception E)
            {
                BastionCommonConst.TLogCommonFunc.ErrorMes("Ошибка в SaveTreeToFile: " + E.Message);
            }
            return null;
        }
    }
}
