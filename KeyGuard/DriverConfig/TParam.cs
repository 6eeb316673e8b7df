using System.Xml;

namespace DriverConfig
{
    /// <summary>
    /// Параметр устройства
    /// </summary>
    public class TParam
    {
        /// <summary>
        /// Идентификатор параметра (имя в специфических параметрах устройства)
        /// </summary>
        public string ID { get; }

        /// <summary>
        /// Значение
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Описание (подпись в таблице параметров)
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Значение по умолчанию из шаблона
        /// </summary>
        public string Default { get; set; } = "";

        /// <summary>
        /// Описание параметра в шаблоне (null - параметра нет в шаблоне)
        /// </summary>
        public XmlNode XMLNode { get; set; }

        /// <summary>
        /// Только для чтения: не изменяется и не записывается в ядро
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Значение - SDN другого устройства (Type="Device" в шаблоне)
        /// </summary>
        public bool IsDeviceRef
        {
            // True only when the template node has a Type exactly equal to "Device". A parameter
            // with no template node, no attributes or no Type gives false.
            get { return XMLNode?.Attributes?["Type"]?.Value == "Device"; }
        }

        /// <summary>
        /// Конструктор параметра
        /// </summary>
        /// <param name="AID">Идентификатор</param>
        /// <param name="AValue">Значение</param>
        /// <param name="ADescription">Описание</param>
        public TParam(string AID, string AValue, string ADescription)
        {
            // Default starts as an empty string, XMLNode as null and IsReadOnly as false; they are
            // set after construction.
            ID = AID;
            Value = AValue;
            Description = ADescription;
        }
    }
}
