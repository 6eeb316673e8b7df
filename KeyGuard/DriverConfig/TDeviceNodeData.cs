using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using TelnoLio.Bastion.IKDv2;
using TelnoLio.Bastion.IKDv2.OPSGroup.Config;
using Jaldevan.Bastion.Com;
using TLogCommonFunc = BastionCommonConst.TLogCommonFunc;

namespace DriverConfig
{
    /// <summary>
    /// Устройство в дереве конфигурации: клон устройства ядра, разобранный по шаблону
    /// </summary>
    /// <seealso cref="System.Collections.Generic.List{DriverConfig.TDeviceNodeData}" />
    public class TDeviceNodeData : List<TDeviceNodeData>
    {
        /// <summary>
        /// Главное окно
        /// </summary>
        readonly ConfigForm FMainForm;

        /// <summary>
        /// Родитель (null - устройство драйвера)
        /// </summary>
        public TDeviceNodeData Parent { get; private set; }

        /// <summary>
        /// Устройство ядра (клон; новое - созданное ядром вне дерева)
        /// </summary>
        public IBSubDevice BSubDevice { get; }

        /// <summary>
        /// Вершина шаблона
        /// </summary>
        public TParsedElement ParsedElement { get; }

        /// <summary>
        /// Тип устройства
        /// </summary>
        public int DevType { get; set; }

        /// <summary>
        /// Адрес
        /// </summary>
        public int Addr { get; set; }

        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Параметры
        /// </summary>
        public List<TParam> Params { get; } = new List<TParam>();

        /// <summary>
        /// Устройства, сгруппированные этим устройством
        /// </summary>
        public List<TDeviceNodeData> GroupedList { get; } = new List<TDeviceNodeData>();

        /// <summary>
        /// Аппаратные группы охраны-неохраны (у устройства драйвера)
        /// </summary>
        public IBDriverInstHWGroupInfo OPSGroupInfo { get; set; }

        /// <summary>
        /// Вершина в дереве окна
        /// </summary>
        public TreeNode TreeNode { get; set; }

        /// <summary>
        /// Изменено: при сохранении записывается в ядро
        /// </summary>
        public bool IsChanged { get; set; }

        /// <summary>
        /// Новое: в ядре его ещё нет
        /// </summary>
        public bool IsNew { get; }

        /// <summary>
        /// Читать конфигурацию из оборудования при создании (ключница этого не умеет)
        /// </summary>
        public bool IsLoadConfigOnStart { get; }

        /// <summary>
        /// Устройство драйвера, которому принадлежит вершина
        /// </summary>
        public TDeviceNodeData Driver
        {
            // Walks up the Parent chain, so the result is correct only once every ancestor has
            // been attached with Add.
            get { return Parent == null ? this : Parent.Driver; }
        }

        /// <summary>
        /// Конструктор устройства дерева
        /// </summary>
        /// <param name="AMainForm">Главное окно</param>
        /// <param name="AParent">Родитель (null - устройство драйвера)</param>
        /// <param name="ASubDevice">Устройство ядра (null для нового)</param>
        /// <param name="ATemplate">Вершина шаблона</param>
        /// <param name="ACancel">Токен для отмены операции</param>
        /// <param name="AIsNew">Новое: устройство создаётся в ядре</param>
        /// <param name="AAddr">Адрес нового (-1 - из шаблона или первый свободный)</param>
        /// <param name="AName">Имя нового ("" - из шаблона)</param>
        /// <param name="AIsLoadConfigOnStart">Читать конфигурацию из оборудования</param>
        public TDeviceNodeData(ConfigForm AMainForm, TDeviceNodeData AParent, IBSubDevice ASubDevice, XmlNode ATemplate, CancellationToken ACancel,
                               bool AIsNew, int AAddr, string AName, bool AIsLoadConfigOnStart)
        {
            FMainForm = AMainForm;
            ParsedElement = new TParsedElement(ATemplate);
            IsNew = AIsNew;
            IsLoadConfigOnStart = AIsLoadConfigOnStart;
            if (AIsNew)
            {
                DevType = ParsedElement.DevType;
                // A fixed template address wins over AAddr, and the first free address is the last
                // resort. For example, with both at -1 and same-type siblings at 1 and 2, Addr
                // becomes 3.
                if (ParsedElement.Address != -1)
                    Addr = ParsedElement.Address;
                else if (AAddr != -1)
                    Addr = AAddr;
                else
                    Addr = GetFreeAddr(AParent, DevType);
                // A fixed-address template keeps its name as is; otherwise the address is
                // appended, for example "Name 3".
                if (!string.IsNullOrEmpty(AName))
                    Name = AName;
                else if (ParsedElement.Address != -1)
                    Name = ParsedElement.Name;
                else
                    Name = $"{ParsedElement.Name} {Addr}";
                // The core device is created under the parent's core device (null for the driver).
                // Address and name are then copied so the core device matches this node, and
                // IsChanged makes sure it is written on save.
                BSubDevice = (AMainForm.Core.DeviceManager as IBDeviceManager2).CreateLogicDevice(AParent?.BSubDevice, DevType);
                BSubDevice.Address = Addr;
                BSubDevice.Name = Name;
                IsChanged = true;
            }
            else
            {
                // Existing devices take every field from the core, and IsChanged stays false until
                // something is edited.
                BSubDevice = ASubDevice;
                DevType = ASubDevice.DevType;
                Addr = ASubDevice.Address;
                Name = ASubDevice.Name;
            }
            // Attached before the children load, so that while they are built their Parent chain
            // reaches the driver.
            LoadParams();
            if (AParent != null)
                AParent.Add(this);
            LoadChilds(ACancel);
        }

        /// <summary>
        /// Параметры из шаблона: значения из ядра, у нового - по умолчанию
        /// </summary>
        private void LoadParams()
        {
            // New devices have nothing in the core yet, so their values come from
            // SetParamToDefaultValue.
            var LSpecificParams = IsNew ? null : BSubDevice.SpecificParams as IBSpecificParams;
            foreach (XmlNode LNode in ParsedElement.XMLNode.ChildNodes)
            {
                if (LNode.Name != "Params")
                    continue;
                foreach (XmlNode LParamNode in LNode.ChildNodes)
                {
                    // Params without an ID cannot be matched to core values and are skipped.
                    if (LParamNode.Name != "Param" || LParamNode.Attributes?["ID"] == null)
                        continue;
                    var LParam = new TParam(LParamNode.Attributes["ID"].Value, "", LParamNode.Attributes["Caption"]?.Value ?? "")
                    {
                        Default = LParamNode.Attributes["Default"]?.Value ?? "",
                        XMLNode = LParamNode
                    };
                    if (LSpecificParams != null)
                        LParam.Value = LSpecificParams.ReadStr(LParam.ID, LParam.Default);
                    else
                        FMainForm.SetParamToDefaultValue(LParam, false);
                    Params.Add(LParam);
                }
            }
        }

        /// <summary>
        /// Дочерние устройства: из ядра те, что описаны шаблоном; недостающие вершины по умолчанию создаются
        /// </summary>
        private void LoadChilds(CancellationToken ACancel)
        {
            if (!IsNew && BSubDevice.Childs != null)
            {
                var LChilds = BSubDevice.Childs;
                for (var I = 0; I < LChilds.Count; I++)
                {
                    // Cancellation returns at once and leaves the tree partly built.
                    if (ACancel.IsCancellationRequested)
                        return;
                    var LSubDevice = LChilds[I] as IBSubDevice;
                    var LTemplate = FMainForm.GetTemplateFromImportNode(LSubDevice.DevType, LSubDevice.Address, ParsedElement.XMLNode);
                    // Core children that no template describes are logged and left out of the
                    // tree.
                    if (LTemplate != null)
                        new TDeviceNodeData(FMainForm, this, LSubDevice, LTemplate, ACancel, false, -1, "", IsLoadConfigOnStart);
                    else
                        TLogCommonFunc.ErrorMes($"Устройство \"{LSubDevice.Name}\" (тип {LSubDevice.DevType}, адрес {LSubDevice.Address}) не описано шаблоном под \"{Name}\"");
                }
            }
            // Default nodes are checked after the core children, so a device already present in
            // the core is not created a second time.
            foreach (XmlNode LNode in ParsedElement.XMLNode.ChildNodes)
            {
                if (ACancel.IsCancellationRequested)
                    return;
                if (LNode.Name != "DefaultNode")
                    continue;
                var LElement = new TParsedElement(LNode);
                // A match needs the same DevType and the template's Address.
                if (!Exists(x => x.DevType == LElement.DevType && x.Addr == LElement.Address))
                    new TDeviceNodeData(FMainForm, this, null, LNode, ACancel, true, -1, "", IsLoadConfigOnStart);
            }
        }

        /// <summary>
        /// Устройства, которые шаблон позволяет добавить сюда (не вершины по умолчанию, меньше MaxCount)
        /// </summary>
        public List<TAddingElementFromMenu> GetAddingElements()
        {
            var LResult = new List<TAddingElementFromMenu>();
            foreach (XmlNode LNode in ParsedElement.XMLNode.ChildNodes)
            {
                if (LNode.Name != "Node")
                    continue;
                var LElement = new TParsedElement(LNode);
                // Instances are counted by their template node and capped at MaxCount. DefaultNode
                // entries never appear here because only "Node" is offered.
                if (FindAll(x => x.ParsedElement.XMLNode == LNode).Count < LElement.MaxCount)
                    LResult.Add(new TAddingElementFromMenu { MaxCount = LElement.MaxCount, Node = LNode });
            }
            return LResult;
        }

        /// <summary>
        /// Первый свободный адрес для устройства типа ADevType под родителем
        /// </summary>
        private static int GetFreeAddr(TDeviceNodeData AParent, int ADevType)
        {
            // Addresses start at 1, and only siblings of the same type count, so different types
            // may share an address. A null parent gives 1. If 1, 2 and 4 are taken, the result is
            // 3.
            var LAddr = 1;
            while (AParent != null && AParent.Exists(x => x.DevType == ADevType && x.Addr == LAddr))
                LAddr++;
            return LAddr;
        }

        /// <summary>
        /// Параметр по идентификатору
        /// </summary>
        public TParam GetParamByID(string AID)
        {
            return Params.Find(x => x.ID == AID);
        }

        /// <summary>
        /// Само устройство и все его потомки
        /// </summary>
        public IEnumerable<TDeviceNodeData> GetAllNodes()
        {
            // Pre-order: the device comes first, then each subtree in list order.
            yield return this;
            foreach (var LChild in this)
                foreach (var LNode in LChild.GetAllNodes())
                    yield return LNode;
        }

        /// <summary>
        /// Добавление дочернего устройства
        /// </summary>
        public new void Add(TDeviceNodeData AChild)
        {
            // Parent is set here because Driver and ChangeParent depend on it. This method hides
            // List.Add, so a call made through a List<TDeviceNodeData> reference skips it.
            AChild.Parent = this;
            base.Add(AChild);
        }

        /// <summary>
        /// Отсоединение дочернего устройства (перенос)
        /// </summary>
        public new bool Remove(TDeviceNodeData AChild)
        {
            // Parent is cleared only when the child really was in this list.
            if (!base.Remove(AChild))
                return false;
            AChild.Parent = null;
            return true;
        }

        /// <summary>
        /// Удаление устройства из дерева: при сохранении оно удаляется и из ядра
        /// </summary>
        public void Remove()
        {
            // The driver device has no parent, but its removal is still reported to the form.
            if (Parent != null)
                Parent.Remove(this);
            FMainForm.OnDeviceRemoved(this);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
