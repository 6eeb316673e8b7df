using System.Collections.Generic;
using System.Xml;

namespace DriverConfig
{
    /// <summary>
    /// Разобранная вершина шаблона (Node или DefaultNode)
    /// </summary>
    public class TParsedElement
    {
        /// <summary>
        /// Вершина шаблона
        /// </summary>
        public readonly XmlNode XMLNode;

        /// <summary>
        /// Вершина по умолчанию: создаётся вместе с родителем, не удаляется
        /// </summary>
        public readonly bool IsDefaultNode;

        /// <summary>
        /// Тип устройства
        /// </summary>
        public readonly int DevType;

        /// <summary>
        /// Адрес из шаблона (-1 - не задан, выбирается при добавлении)
        /// </summary>
        public readonly int Address;

        /// <summary>
        /// Имя устройства по умолчанию
        /// </summary>
        public readonly string Name;

        /// <summary>
        /// Наибольшее число таких устройств у родителя
        /// </summary>
        public readonly int MaxCount;

        /// <summary>
        /// Типы устройств, которые устройство может группировать (GroupDevTypes)
        /// </summary>
        public readonly List<int> GroupDevTypes = new List<int>();

        /// <summary>
        /// Номер значка
        /// </summary>
        public int IconIndex { get; set; }

        /// <summary>
        /// Разбор вершины шаблона
        /// </summary>
        /// <param name="AXMLNode">Вершина шаблона</param>
        public TParsedElement(XmlNode AXMLNode)
        {
            XMLNode = AXMLNode;
            // Only the exact name "DefaultNode" marks a default node; any other name is an
            // ordinary node.
            IsDefaultNode = AXMLNode.Name == "DefaultNode";
            DevType = GetInt(AXMLNode, "DevType", 0);
            Address = GetInt(AXMLNode, "Address", -1);
            // Without a Name attribute the name is built from the type, e.g. DevType 12 gives
            // "Устройство 12".
            Name = AXMLNode.Attributes?["Name"]?.Value ?? $"Устройство {DevType}";
            // A missing MaxCount means no practical limit (int.MaxValue).
            MaxCount = GetInt(AXMLNode, "MaxCount", int.MaxValue);
            // The icon index starts equal to the device type and can be changed later.
            IconIndex = DevType;
            var LGroup = AXMLNode.Attributes?["GroupDevTypes"]?.Value;
            if (!string.IsNullOrEmpty(LGroup))
            {
                // Comma, semicolon and space all separate entries and empty pieces are skipped, so
                // "3, 5;;7" gives 3, 5, 7. A non-numeric piece throws.
                foreach (var LType in LGroup.Split(new[] { ',', ';', ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
                    GroupDevTypes.Add(int.Parse(LType));
            }
        }

        private static int GetInt(XmlNode AXMLNode, string AName, int ADefault)
        {
            var LValue = AXMLNode.Attributes?[AName]?.Value;
            // A missing attribute gives the default; an empty or non-numeric value throws
            // FormatException.
            return LValue != null ? int.Parse(LValue) : ADefault;
        }
    }
}
