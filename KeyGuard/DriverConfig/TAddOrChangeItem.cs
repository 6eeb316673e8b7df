using System.Xml;

namespace DriverConfig
{
    /// <summary>
    /// Элемент импорта: вершина XML и устройство дерева, которое она добавляет или изменяет
    /// </summary>
    public class TAddOrChangeItem
    {
        /// <summary>
        /// Вершина импортируемого XML (Node с DevType, Address, Name, Params, Groups)
        /// </summary>
        public readonly XmlNode XMLNode;

        /// <summary>
        /// Изменяемое устройство; для добавляемого - сначала родитель, после создания - само устройство
        /// </summary>
        public TDeviceNodeData DeviceNodeData { get; set; }

        /// <summary>
        /// Устройство, под которое надо перенести изменяемое (найдено по ID)
        /// </summary>
        public TDeviceNodeData ParentDeviceNodeForIDs { get; set; }

        /// <summary>
        /// Элемент только что добавленного родителя (устройство которого ещё создаётся)
        /// </summary>
        public readonly TAddOrChangeItem ParentJustNowAddedNode;

        /// <summary>
        /// Конструктор элемента импорта
        /// </summary>
        /// <param name="AXMLNode">Вершина XML</param>
        /// <param name="ADeviceNodeData">Устройство (или родитель добавляемого)</param>
        /// <param name="AParentJustNowAddedNode">Элемент добавляемого родителя</param>
        public TAddOrChangeItem(XmlNode AXMLNode, TDeviceNodeData ADeviceNodeData, TAddOrChangeItem AParentJustNowAddedNode)
        {
            XMLNode = AXMLNode;
            DeviceNodeData = ADeviceNodeData;
            ParentJustNowAddedNode = AParentJustNowAddedNode;
        }

        /// <summary>
        /// Перенос устройства под другого родителя
        /// </summary>
        /// <param name="ANewParent">Новый родитель</param>
        public void ChangeParent(TDeviceNodeData ANewParent)
        {
            // Nothing to move without a device or a new parent, or when it is already there;
            // returning early also leaves the IsChanged flags untouched.
            if (DeviceNodeData == null || ANewParent == null || DeviceNodeData.Parent == ANewParent)
                return;
            // The core device is re-parented as well as the tree node, so the core and the tree
            // agree after the move.
            DeviceNodeData.BSubDevice.ParentDevice = ANewParent.BSubDevice;
            if (DeviceNodeData.Parent != null)
            {
                // The old parent is flagged before Remove because Remove clears
                // DeviceNodeData.Parent, and after that the old parent can no longer be reached.
                DeviceNodeData.Parent.IsChanged = true;
                DeviceNodeData.Parent.Remove(DeviceNodeData);
            }
            ANewParent.Add(DeviceNodeData);
            ANewParent.IsChanged = true;
            DeviceNodeData.IsChanged = true;
        }

        /// <summary>
        /// Адрес из вершины XML ("" - нет)
        /// </summary>
        public string GetAddr()
        {
            // A missing XML node, attribute collection or Address attribute all give "", so
            // callers test a single value.
            return XMLNode?.Attributes?["Address"]?.Value ?? "";
        }

        /// <summary>
        /// Тип устройства из вершины XML ("" - нет)
        /// </summary>
        public string GetDevType()
        {
            return XMLNode?.Attributes?["DevType"]?.Value ?? "";
        }
    }
}
