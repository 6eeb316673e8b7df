using System.Xml;

namespace DriverConfig
{
    /// <summary>
    /// Класс описывает элемент, созданный из меню
    /// </summary>
    public class TAddingElementFromMenu
    {
        /// <summary>
        /// Максимальное количество элементов
        /// </summary>
        public int MaxCount;

        /// <summary>
        /// Тип устройства
        /// </summary>
        public XmlNode Node;
    }
}
