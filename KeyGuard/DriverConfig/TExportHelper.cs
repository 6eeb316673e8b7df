using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace DriverConfig
{
    /// <summary>
    /// Промежуточный результат экспорта: XML дерева и списки для расстановки групп
    /// </summary>
    public class TExportHelper
    {
        /// <summary>
        /// XML конфигурации (Config)
        /// </summary>
        public readonly XElement Config;

        /// <summary>
        /// Номер группы и устройство, входящее в неё
        /// </summary>
        public readonly List<Tuple<int, TDeviceNodeData>> GroupList;

        /// <summary>
        /// Вершина XML и устройство, которое она описывает
        /// </summary>
        public readonly List<Tuple<XElement, TDeviceNodeData>> DevicesXMLNodeList;

        /// <summary>
        /// SDN устройства, адрес аппаратной группы охраны-неохраны, может ли снимать
        /// </summary>
        public readonly List<Tuple<int, int, bool>> GUOGroupList;

        /// <summary>
        /// The lists are stored by reference, so the caller and this object share the same list
        /// instances.
        /// </summary>
        public TExportHelper(XElement AConfig, List<Tuple<int, TDeviceNodeData>> AGroupList, List<Tuple<XElement, TDeviceNodeData>> ADevicesXMLNodeList, List<Tuple<int, int, bool>> AGUOGroupList)
        {
            Config = AConfig;
            GroupList = AGroupList;
            DevicesXMLNodeList = ADevicesXMLNodeList;
            GUOGroupList = AGUOGroupList;
        }
    }
}
