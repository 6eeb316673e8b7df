/*
 * Edits a working copy of a driver's device tree, read from the core and laid out by an XML
 * template, and writes the edits back to the core. The constructor registers icon keys, builds the
 * device model, restores groupings from each device's GroupSDN parameter and mirrors the model
 * into the TreeView, with each tree node and device pointing at each other. Selecting a node fills
 * the property grid, the child list and the group tab. Edits set IsChanged on the device and call
 * OnChangedData to mark the form. Deletions pass through TDeviceNodeData.Remove into FDeletedList,
 * and SaveToCore writes changed devices before deleting the removed ones; closing the form cancels
 * the token that device loading checks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using Jaldevan.Bastion.Com;
using TelnoLio.Bastion.IKDv2;
using TLogCommonFunc = BastionCommonConst.TLogCommonFunc;

namespace DriverConfig
{
    /// <summary>
    /// Окно конфигурации драйвера: дерево устройств драйвера по шаблону, их параметры, дочерние устройства и группы
    /// </summary>
    public sealed partial class ConfigForm
    {
        /// <summary>
        /// Параметр устройства ядра, в котором хранится группа (SDN сгруппированных устройств через ";")
        /// </summary>
        public const string GroupParamID = "GroupSDN";

        /// <summary>
        /// Ядро
        /// </summary>
        readonly IBCore FCore;

        /// <summary>
        /// ID драйвера
        /// </summary>
        readonly int FDrvID;

        /// <summary>
        /// Шаблон драйвера
        /// </summary>
        readonly XmlDocument FTemplate;

        /// <summary>
        /// Расширение конфигурации драйвера (импорт, экспорт)
        /// </summary>
        readonly IExtConfig FExtConfig;

        /// <summary>
        /// Отмена загрузки
        /// </summary>
        readonly CancellationTokenSource FCancel = new CancellationTokenSource();

        /// <summary>
        /// Устройства, удалённые из дерева: при сохранении удаляются из ядра
        /// </summary>
        readonly List<TDeviceNodeData> FDeletedList = new List<TDeviceNodeData>();

        /// <summary>
        /// Устройства драйверов
        /// </summary>
        TDrvsNodeData FDrivers;

        /// <summary>
        /// Были изменения
        /// </summary>
        bool FIsDataChanged;

        /// <summary>
        /// Конструктор окна конфигурации
        /// </summary>
        /// <param name="ACore">Ядро Бастиона</param>
        /// <param name="ADrvID">ID драйвера</param>
        /// <param name="ATemplate">Шаблон драйвера</param>
        /// <param name="AExtConfig">Расширение конфигурации драйвера (импорт, экспорт)</param>
        public ConfigForm(IBCore ACore, int ADrvID, XmlDocument ATemplate, IExtConfig AExtConfig)
        {
            // The fields must be set before the loading calls below, because LoadTree passes them
            // to TDrvsNodeData and to every device it builds.
            FCore = ACore;
            FDrvID = ADrvID;
            FTemplate = ATemplate;
            FExtConfig = AExtConfig;
            InitializeComponent();
            // Icon keys are registered before any tree node is built, so every ImageKey set in
            // CreateTreeNode and ShowChildOnRightFrame names an image that exists.
            FillImageList(FTemplate.DocumentElement);
            LoadTree();
        }

        /// <summary>
        /// Ядро
        /// </summary>
        public IBCore Core { get { return FCore; } }

        /// <summary>
        /// Устройства драйверов в дереве
        /// </summary>
        public TDrvsNodeData Drivers { get { return FDrivers; } }

        /// <summary>
        /// Были несохранённые изменения
        /// </summary>
        public bool IsDataChanged { get { return FIsDataChanged; } }

        #region Загрузка
        /// <summary>
        /// Пустые значки для каждого типа устройств шаблона
        /// </summary>
        private void FillImageList(XmlNode ANode)
        {
            // Walks the template recursively through nested Node and DefaultNode elements, so
            // device types at any depth get a key; other elements and their subtrees are skipped.
            foreach (XmlNode LNode in ANode.ChildNodes)
            {
                if (LNode.Name != "Node" && LNode.Name != "DefaultNode")
                    continue;
                var LKey = new TParsedElement(LNode).IconIndex.ToString();
                // Devices of different types can share an IconIndex, so a key is added only once;
                // adding an existing key again would duplicate the image.
                if (!TreeImageList.Images.ContainsKey(LKey))
                    TreeImageList.Images.Add(LKey, new Bitmap(16, 16));
                FillImageList(LNode);
            }
        }

        /// <summary>
        /// Дерево устройств драйвера из ядра
        /// </summary>
        private void LoadTree()
        {
            // Building the model loads the whole device tree from the core, and the form's cancel
            // token lets that loading stop once the form closes.
            FDrivers = new TDrvsNodeData(this, FCore, FDrvID, FTemplate, FCancel.Token);
            TreeView.BeginUpdate();
            try
            {
                // BeginUpdate and the EndUpdate in finally keep the view from redrawing for each
                // node and release the lock even if building a node throws.
                TreeView.Nodes.Clear();
                foreach (var LDriver in FDrivers)
                {
                    // Groups are restored before the tree nodes are built, so the model is
                    // complete by the time the first selection shows the group lists.
                    LoadGroups(LDriver);
                    TreeView.Nodes.Add(CreateTreeNode(LDriver));
                }
                TreeView.ExpandAll();
            }
            finally
            {
                TreeView.EndUpdate();
            }
            // Only a tree with at least one driver gets an initial selection; an empty tree leaves
            // the right side empty.
            if (TreeView.Nodes.Count > 0)
            {
                TreeView.SelectedNode = TreeView.Nodes[0];
                ShowSelectedNode();
            }
        }

        /// <summary>
        /// Группы устройств драйвера из параметра GroupSDN
        /// </summary>
        private void LoadGroups(TDeviceNodeData ADriver)
        {
            // The whole driver subtree is listed first, so an SDN stored in any device's group can
            // be resolved against every device of the same driver.
            var LAll = ADriver.GetAllNodes().ToList();
            foreach (var LNode in LAll)
            {
                // Devices whose template allows no grouping are skipped, and so are new devices,
                // which have no parameters in the core yet.
                if (LNode.ParsedElement.GroupDevTypes.Count == 0 || LNode.IsNew)
                    continue;
                var LValue = (LNode.BSubDevice.SpecificParams as IBSpecificParams)?.ReadStr(GroupParamID, "") ?? "";
                // The stored value is a ";"-separated list of SDNs, the format RecurseSaveToCore
                // writes; empty entries are dropped, so "12;;15;" yields 12 and 15.
                foreach (var LSDN in LValue.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var LDevice = LAll.Find(x => x.BSubDevice.SDN.ToString() == LSDN);
                    // SDNs with no matching device in this driver are ignored, and an SDN listed
                    // twice is added only once.
                    if (LDevice != null && !LNode.GroupedList.Contains(LDevice))
                        LNode.GroupedList.Add(LDevice);
                }
            }
        }

        /// <summary>
        /// Вершина дерева для устройства и его потомков
        /// </summary>
        private TreeNode CreateTreeNode(TDeviceNodeData ADevice)
        {
            var LKey = ADevice.ParsedElement.IconIndex.ToString();
            var LTreeNode = new TreeNode(ADevice.Name) { Tag = ADevice, ImageKey = LKey, SelectedImageKey = LKey };
            // The back link from the device to its tree node is used by OnChangedData, AddDevice
            // and DeleteDevice to update the view without searching the tree.
            ADevice.TreeNode = LTreeNode;
            foreach (var LChild in ADevice)
                LTreeNode.Nodes.Add(CreateTreeNode(LChild));
            return LTreeNode;
        }

        /// <summary>
        /// Параметр только для чтения (сведения, в ядро не записывается)
        /// </summary>
        internal void AddParam(List<TParam> AParams, string AName, string AValue, string ADescription)
        {
            // An existing parameter with the same ID only gets its value updated, so repeated
            // calls refresh the information rather than adding duplicates.
            var LParam = AParams.Find(x => x.ID == AName);
            if (LParam != null)
                LParam.Value = AValue;
            else
                AParams.Add(new TParam(AName, AValue, ADescription) { IsReadOnly = true, Default = AValue });
        }
        #endregion

        #region Выбранное устройство
        /// <summary>
        /// Выбранное в дереве устройство
        /// </summary>
        public TDeviceNodeData SelectedDevice
        {
            // Null when nothing is selected or the node's Tag isn't a device, and every caller
            // checks for this.
            get { return TreeView.SelectedNode?.Tag as TDeviceNodeData; }
        }

        private void TreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            ShowSelectedNode();
        }

        /// <summary>
        /// Показ выбранного устройства: параметры, дочерние устройства, группа
        /// </summary>
        public void ShowSelectedNode()
        {
            var LDevice = SelectedDevice;
            if (LDevice == null)
            {
                PropertyGrid.SelectedObject = null;
                ChildListView.Items.Clear();
                return;
            }
            // A new grid object is built on each selection; its getters and setters act directly
            // on the selected device's fields and parameters.
            var LTmpObject = new TDynamicObject(this);
            GetParamsData(LTmpObject, LDevice);
            PropertyGrid.SelectedObject = LTmpObject;
            PropertyGrid.Site = LTmpObject.GetSite();
            ShowChildOnRightFrame();
            var LCanGroup = LDevice.ParsedElement.GroupDevTypes.Count > 0;
            // The group tab is shown only for devices whose template lists device types they may
            // group; the Contains checks keep it from being added twice or removed when absent.
            if (LCanGroup && !RightTabs.TabPages.Contains(GroupTabPage))
                RightTabs.TabPages.Add(GroupTabPage);
            else if (!LCanGroup && RightTabs.TabPages.Contains(GroupTabPage))
                RightTabs.TabPages.Remove(GroupTabPage);
            // Passing null selects nothing in either list, and for a device that can't group, the
            // available list ends up empty.
            FillAvailableDevicesFromGroup(LDevice, null);
            FillSelectedDevicesFromGroup(LDevice, null);
        }

        /// <summary>
        /// Заполнение объекта таблицы параметров: имя, адрес и параметры устройства
        /// </summary>
        internal void GetParamsData(TDynamicObject AObject, TDeviceNodeData ADevice)
        {
            // The setter also renames the tree node at once, so the tree matches the grid without
            // waiting for OnChangedData.
            AObject.AddProperty("Name", "Название", "Устройство", false, () => ADevice.Name, AValue =>
            {
                ADevice.Name = AValue;
                ADevice.IsChanged = true;
                if (ADevice.TreeNode != null)
                    ADevice.TreeNode.Text = AValue;
            });
            // Address is read-only when the template fixes it (Address not -1) or the device is a
            // driver device with no parent.
            AObject.AddProperty("Address", "Адрес", "Устройство", ADevice.ParsedElement.Address != -1 || ADevice.Parent == null, () => ADevice.Addr.ToString(), AValue =>
            {
                // Only non-negative integers are taken, and the address must be free among
                // siblings of the same type: with type-3 siblings at 1 and 2, entering 2 throws
                // and the old address stays.
                if (!int.TryParse(AValue, out var LAddr) || LAddr < 0)
                    throw new ArgumentException($"Неверный адрес: {AValue}");
                if (ADevice.Parent != null && ADevice.Parent.Exists(x => x != ADevice && x.DevType == ADevice.DevType && x.Addr == LAddr))
                    throw new ArgumentException($"Адрес {LAddr} уже занят");
                ADevice.Addr = LAddr;
                ADevice.IsChanged = true;
            });
            foreach (var LParam in ADevice.Params)
            {
                // Each setter works on its own parameter object and marks the device changed, so
                // RecurseSaveToCore writes it.
                var LCurParam = LParam;
                AObject.AddProperty(LParam.ID, LParam.Description != "" ? LParam.Description : LParam.ID, "Параметры", LParam.IsReadOnly, () => LCurParam.Value, AValue =>
                {
                    LCurParam.Value = AValue;
                    ADevice.IsChanged = true;
                });
            }
        }

        /// <summary>
        /// Параметр в значение по умолчанию из шаблона
        /// </summary>
        /// <param name="AParam">Параметр</param>
        /// <param name="ANeedNotify">Известить окно об изменении</param>
        internal void SetParamToDefaultValue(TParam AParam, bool ANeedNotify)
        {
            // Read-only parameters are never reset, and a value already at its default is left
            // alone, so no change is reported for it.
            if (AParam.IsReadOnly || AParam.Value == AParam.Default)
                return;
            AParam.Value = AParam.Default;
            // Callers that reset many parameters pass false and call OnChangedData once
            // themselves.
            if (ANeedNotify)
                OnChangedData();
        }

        /// <summary>
        /// Дочерние устройства выбранного устройства в правой части окна
        /// </summary>
        internal void ShowChildOnRightFrame()
        {
            ChildListView.BeginUpdate();
            try
            {
                ChildListView.Items.Clear();
                var LDevice = SelectedDevice;
                if (LDevice == null)
                    return;
                foreach (var LChild in LDevice)
                {
                    // Columns are name, address and device type; the image key is the IconIndex
                    // that FillImageList registered.
                    var LItem = new ListViewItem(new[] { LChild.Name, LChild.Addr.ToString(), LChild.DevType.ToString() }, LChild.ParsedElement.IconIndex.ToString()) { Tag = LChild };
                    ChildListView.Items.Add(LItem);
                }
            }
            finally
            {
                ChildListView.EndUpdate();
            }
        }

        /// <summary>
        /// Пересоздание вершин дерева под выбранным устройством
        /// </summary>
        internal void UpdateChildsFromSelectedNode()
        {
            var LTreeNode = TreeView.SelectedNode;
            if (LTreeNode == null)
                return;
            TreeView.BeginUpdate();
            try
            {
                // Rebuilds the subtree from the model, for use after the selected device's
                // children have changed in the model; the cast assumes the node's Tag is a device,
                // as CreateTreeNode sets it.
                LTreeNode.Nodes.Clear();
                foreach (var LChild in (TDeviceNodeData)LTreeNode.Tag)
                    LTreeNode.Nodes.Add(CreateTreeNode(LChild));
                LTreeNode.ExpandAll();
            }
            finally
            {
                TreeView.EndUpdate();
            }
        }

        /// <summary>
        /// Изменение данных: заголовок окна и список дочерних устройств
        /// </summary>
        internal void OnChangedData()
        {
            FIsDataChanged = true;
            // The " *" mark is appended only once, however many edits follow.
            if (!Text.EndsWith("*"))
                Text += " *";
            var LDevice = SelectedDevice;
            // Keeps the tree text matching the model when the name was changed by code other than
            // the grid setter.
            if (LDevice?.TreeNode != null && LDevice.TreeNode.Text != LDevice.Name)
                LDevice.TreeNode.Text = LDevice.Name;
            ShowChildOnRightFrame();
        }

        /// <summary>
        /// Ход длительной операции
        /// </summary>
        public void SetProgress(int APosition, int AMax)
        {
            // Progress can arrive from an extension's worker thread, so the call is re-posted to
            // the UI thread through BeginInvoke and returns without waiting.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => SetProgress(APosition, AMax)));
                return;
            }
            // Maximum is at least 1 and the value is clamped into range: SetProgress(7, 5) shows 5
            // of 5 and SetProgress(0, 0) gives a maximum of 1.
            ProgressBar.Maximum = Math.Max(AMax, 1);
            ProgressBar.Value = Math.Max(0, Math.Min(APosition, ProgressBar.Maximum));
            // The bar hides itself once the position reaches the total, so a final call with
            // APosition equal to AMax ends the display.
            ProgressBar.Visible = APosition < AMax;
        }
        #endregion

        #region Группа
        /// <summary>
        /// Устройства, которые могут войти в группу устройства: типа из GroupDevTypes, того же драйвера, ещё не в группе
        /// </summary>
        /// <param name="ADevice">Группирующее устройство</param>
        /// <param name="ASelected">Устройство, выделяемое в списке (null - никакое)</param>
        internal void FillAvailableDevicesFromGroup(TDeviceNodeData ADevice, TDeviceNodeData ASelected)
        {
            GroupAvailableListBox.BeginUpdate();
            try
            {
                GroupAvailableListBox.Items.Clear();
                if (ADevice == null || ADevice.ParsedElement.GroupDevTypes.Count == 0)
                    return;
                // Candidates come from the grouping device's own driver only, must have one of the
                // allowed types, and are neither the device itself nor already in its group;
                // membership in other devices' groups isn't checked.
                foreach (var LDevice in ADevice.Driver.GetAllNodes())
                {
                    if (LDevice != ADevice && ADevice.ParsedElement.GroupDevTypes.Contains(LDevice.DevType) && !ADevice.GroupedList.Contains(LDevice))
                        GroupAvailableListBox.Items.Add(LDevice);
                }
                // Used to keep the item just moved between the two lists selected in its new list.
                if (ASelected != null)
                    GroupAvailableListBox.SelectedItem = ASelected;
            }
            finally
            {
                GroupAvailableListBox.EndUpdate();
            }
        }

        /// <summary>
        /// Устройства группы
        /// </summary>
        private void FillSelectedDevicesFromGroup(TDeviceNodeData ADevice, TDeviceNodeData ASelected)
        {
            GroupSelectedListBox.BeginUpdate();
            try
            {
                GroupSelectedListBox.Items.Clear();
                if (ADevice == null)
                    return;
                foreach (var LDevice in ADevice.GroupedList)
                    GroupSelectedListBox.Items.Add(LDevice);
                if (ASelected != null)
                    GroupSelectedListBox.SelectedItem = ASelected;
            }
            finally
            {
                GroupSelectedListBox.EndUpdate();
            }
        }

        private void GroupAddButton_Click(object sender, EventArgs e)
        {
            var LDevice = SelectedDevice;
            // Several items may be selected; all move, and the first one stays selected in the
            // group list after the refresh.
            var LMoved = GroupAvailableListBox.SelectedItems.OfType<TDeviceNodeData>().ToList();
            if (LDevice == null || LMoved.Count == 0)
                return;
            LDevice.GroupedList.AddRange(LMoved);
            // Marking the grouping device changed makes RecurseSaveToCore rewrite its GroupSDN
            // parameter.
            LDevice.IsChanged = true;
            FillAvailableDevicesFromGroup(LDevice, null);
            FillSelectedDevicesFromGroup(LDevice, LMoved[0]);
            OnChangedData();
        }

        private void GroupRemoveButton_Click(object sender, EventArgs e)
        {
            var LDevice = SelectedDevice;
            var LMoved = GroupSelectedListBox.SelectedItems.OfType<TDeviceNodeData>().ToList();
            if (LDevice == null || LMoved.Count == 0)
                return;
            // All selected items leave the group at once, and the first returns to the available
            // list as its selected item.
            LDevice.GroupedList.RemoveAll(x => LMoved.Contains(x));
            LDevice.IsChanged = true;
            FillAvailableDevicesFromGroup(LDevice, LMoved[0]);
            FillSelectedDevicesFromGroup(LDevice, null);
            OnChangedData();
        }
        #endregion

        #region Добавление и удаление
        /// <summary>
        /// Меню дерева: устройства, которые шаблон позволяет добавить под выбранным, и удаление
        /// </summary>
        internal void BuildTreeMenu()
        {
            TreeMenu.Items.Clear();
            var LDevice = SelectedDevice;
            if (LDevice == null)
                return;
            // GetAddingElements already leaves out template types that have reached their
            // MaxCount, so a full type has no menu item.
            foreach (var LAdding in LDevice.GetAddingElements())
            {
                var LName = new TParsedElement(LAdding.Node).Name;
                var LItem = new ToolStripMenuItem($"Добавить: {LName}") { Tag = LAdding };
                LItem.Click += AddMenuItem_Click;
                TreeMenu.Items.Add(LItem);
            }
            // Delete is offered only when DeleteDevice would act: not for driver devices and not
            // for template default nodes.
            if (LDevice.Parent != null && !LDevice.ParsedElement.IsDefaultNode)
            {
                if (TreeMenu.Items.Count > 0)
                    TreeMenu.Items.Add(new ToolStripSeparator());
                var LItem = new ToolStripMenuItem("Удалить");
                LItem.Click += DeleteMenuItem_Click;
                TreeMenu.Items.Add(LItem);
            }
        }

        private void TreeMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Меню открывается раньше выбора вершины: выбираем вершину под мышью здесь
            var LNode = TreeView.GetNodeAt(TreeView.PointToClient(Cursor.Position));
            // Right-clicking a node other than the selected one selects it first, so the menu is
            // built for the node under the cursor.
            if (LNode != null && LNode != TreeView.SelectedNode)
                TreeView.SelectedNode = LNode;
            BuildTreeMenu();
            // The opening is cancelled when there is nothing to offer, so no empty menu appears.
            e.Cancel = TreeMenu.Items.Count == 0;
        }

        private void AddMenuItem_Click(object sender, EventArgs e)
        {
            AddDevice((sender as ToolStripItem)?.Tag as TAddingElementFromMenu);
        }

        /// <summary>
        /// Добавление устройства под выбранным (с его вершинами по умолчанию)
        /// </summary>
        internal TDeviceNodeData AddDevice(TAddingElementFromMenu AAdding)
        {
            var LParent = SelectedDevice;
            if (LParent == null || AAdding == null)
                return null;
            // The limit is checked again because AddDevice can be called directly; with MaxCount 4
            // and four siblings from the same template node, the add is refused.
            if (LParent.FindAll(x => x.ParsedElement.XMLNode == AAdding.Node).Count >= AAdding.MaxCount)
            {
                TLogCommonFunc.ErrorMes($"Под \"{LParent.Name}\" уже наибольшее число устройств этого типа: {AAdding.MaxCount}");
                return null;
            }
            // The constructor creates the device in the core, adds it to LParent's child list and
            // builds its default children, so only the tree node has to be attached here.
            var LDevice = new TDeviceNodeData(this, LParent, null, AAdding.Node, FCancel.Token, true, -1, "", false);
            var LTreeNode = CreateTreeNode(LDevice);
            // Relies on the parent's TreeNode link set by CreateTreeNode or LoadTree.
            LParent.TreeNode.Nodes.Add(LTreeNode);
            LTreeNode.ExpandAll();
            TreeView.SelectedNode = LTreeNode;
            ShowSelectedNode();
            OnChangedData();
            return LDevice;
        }

        private void DeleteMenuItem_Click(object sender, EventArgs e)
        {
            var LDevice = SelectedDevice;
            if (LDevice == null)
                return;
            // The default button is No, so pressing Enter doesn't delete.
            if (MessageBox.Show($"Удалить устройство \"{LDevice.Name}\" и все его дочерние устройства?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                DeleteDevice(LDevice);
        }

        /// <summary>
        /// Удаление устройства с дочерними: из дерева, из групп и из параметров других устройств
        /// </summary>
        internal void DeleteDevice(TDeviceNodeData ADevice)
        {
            // Same rule as the menu: driver devices and default nodes can't be deleted.
            if (ADevice.Parent == null || ADevice.ParsedElement.IsDefaultNode)
                return;
            // Taken before the removal, because Remove clears the device's Parent.
            var LParentTreeNode = ADevice.Parent.TreeNode;
            RecursiveClearAll(ADevice, ADevice.TreeNode);
            if (LParentTreeNode != null)
                TreeView.SelectedNode = LParentTreeNode;
            ShowSelectedNode();
            OnChangedData();
        }

        /// <summary>
        /// Очистка устройства: не вершины по умолчанию удаляются, у вершин по умолчанию параметры сбрасываются
        /// </summary>
        internal void RecursiveClearAll(TDeviceNodeData ADevice, TreeNode ATreeNode)
        {
            // Group and parameter cleanup run before Remove because they reach the driver through
            // Parent; after Remove, Driver would resolve to the detached device and the search
            // would cover only its own subtree.
            if (!ADevice.ParsedElement.IsDefaultNode)
            {
                RecurseDeleteDeviceWithChildsFromGroups(ADevice);
                DeleteDeviceFromParams(ADevice);
                if (ADevice.Parent != null)
                    ADevice.Parent.IsChanged = true;
                // Remove detaches the device from its parent and records it through
                // OnDeviceRemoved, so a device that was already in the core is deleted there on
                // the next save.
                ADevice.Remove();
                ATreeNode?.Remove();
                return;
            }
            for (var I = ADevice.Count - 1; I >= 0; I--)
                RecursiveClearAll(ADevice[I], ADevice[I].TreeNode);
            // Parameters are reset without notification; DeleteDevice calls OnChangedData once at
            // the end.
            foreach (var LParam in ADevice.Params)
                SetParamToDefaultValue(LParam, false);
            ADevice.GroupedList.Clear();
            ADevice.IsChanged = true;
        }

        /// <summary>
        /// Устройство и его потомки уходят из всех групп драйвера
        /// </summary>
        internal void RecurseDeleteDeviceWithChildsFromGroups(TDeviceNodeData ADevice)
        {
            // The device and all its descendants leave together, so a group that held any of them
            // loses them.
            var LDeleted = ADevice.GetAllNodes().ToList();
            foreach (var LNode in ADevice.Driver.GetAllNodes())
            {
                // Groups inside the deleted subtree are skipped because those devices are removed
                // anyway.
                if (LDeleted.Contains(LNode))
                    continue;
                // Only grouping devices that actually lost members are marked changed, so only
                // their GroupSDN is rewritten.
                if (LNode.GroupedList.RemoveAll(x => LDeleted.Contains(x)) > 0)
                    LNode.IsChanged = true;
            }
        }

        /// <summary>
        /// Параметры устройств драйвера, значение которых - устройство ADevice или его потомок
        /// </summary>
        internal List<TParamAsNode> GetParamsAsNodes(TDeviceNodeData ADevice)
        {
            var LResult = new List<TParamAsNode>();
            var LDeleted = ADevice.GetAllNodes().ToList();
            foreach (var LNode in ADevice.Driver.GetAllNodes())
            {
                foreach (var LParam in LNode.Params)
                {
                    // Only parameters flagged as device references are compared, and the match is
                    // on the SDN text, the same form that groups use.
                    if (!LParam.IsDeviceRef)
                        continue;
                    var LValueNode = LDeleted.Find(x => x.BSubDevice.SDN.ToString() == LParam.Value);
                    if (LValueNode != null)
                        LResult.Add(new TParamAsNode(LNode, LParam, LValueNode));
                }
            }
            return LResult;
        }

        /// <summary>
        /// Параметры других устройств, ссылающиеся на удаляемое, - в значение по умолчанию
        /// </summary>
        internal void DeleteDeviceFromParams(TDeviceNodeData ADevice)
        {
            foreach (var LParamAsNode in GetParamsAsNodes(ADevice))
            {
                // The reference is reset to its template default; the owner is marked changed even
                // when the value was already default, so the owner is written again on save.
                SetParamToDefaultValue(LParamAsNode.Param, false);
                LParamAsNode.Node.IsChanged = true;
            }
        }

        /// <summary>
        /// Устройство удалено из дерева (TDeviceNodeData.Remove)
        /// </summary>
        internal void OnDeviceRemoved(TDeviceNodeData ADevice)
        {
            // New devices were never written to the core, so they aren't queued for deletion; the
            // Contains check keeps a device from being queued twice.
            if (!ADevice.IsNew && !FDeletedList.Contains(ADevice))
                FDeletedList.Add(ADevice);
        }
        #endregion

        #region Сохранение
        /// <summary>
        /// Запись изменённых устройств в ядро, затем удаление удалённых
        /// </summary>
        public void SaveToCore()
        {
            // Devices are written first and deletions follow, so references and groups already
            // reset by deletion reach the core before the devices they pointed to go away.
            var LManager = FCore.DeviceManager as IBDeviceManager2;
            foreach (var LDriver in FDrivers)
                RecurseSaveToCore(LDriver, LManager);
            foreach (var LDevice in FDeletedList)
                LManager.DeleteLogicDevice(LDevice.BSubDevice);
            // The list and the flag are cleared only after every call succeeds; an exception
            // leaves both as they were, so a later save tries again.
            FDeletedList.Clear();
            FIsDataChanged = false;
        }

        private void RecurseSaveToCore(TDeviceNodeData ADevice, IBDeviceManager2 AManager)
        {
            // Parents are saved before their children, and unchanged devices are skipped though
            // their children are still visited.
            if (ADevice.IsChanged)
            {
                ADevice.BSubDevice.Name = ADevice.Name;
                ADevice.BSubDevice.Address = ADevice.Addr;
                ADevice.BSubDevice.DevType = ADevice.DevType;
                var LParams = ADevice.BSubDevice.SpecificParams as IBSpecificParams;
                foreach (var LParam in ADevice.Params)
                {
                    // Read-only parameters are information only and are never written to the core.
                    if (!LParam.IsReadOnly)
                        LParams.WriteStr(LParam.ID, LParam.Value);
                }
                if (ADevice.ParsedElement.GroupDevTypes.Count > 0)
                    LParams.WriteStr(GroupParamID, string.Join(";", ADevice.GroupedList.Select(x => x.BSubDevice.SDN)));
                AManager.SaveLogicDevice(ADevice.BSubDevice);
                // Cleared only after SaveLogicDevice returns, so a device whose save throws stays
                // marked for the next attempt.
                ADevice.IsChanged = false;
            }
            foreach (var LChild in ADevice)
                RecurseSaveToCore(LChild, AManager);
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            try
            {
                SaveToCore();
                // DialogResult is set only after a full save, so on an error the form stays open
                // with the edits still present.
                DialogResult = DialogResult.OK;
            }
            catch (Exception LE)
            {
                TLogCommonFunc.ErrorMes($"Ошибка записи конфигурации в ядро: {LE.Message}");
                MessageBox.Show($"Ошибка записи конфигурации в ядро: {LE.Message}", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ConfigForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Cancelling stops device loading, whose child loops check this token, if it is still
            // running when the form closes.
            FCancel.Cancel();
        }
        #endregion
    }
}
