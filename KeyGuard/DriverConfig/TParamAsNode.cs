namespace DriverConfig
{
    /// <summary>
    /// Класс, описывающий параметр, как вершину
    /// </summary>
    public class TParamAsNode
    {
        /// <summary>
        /// Вершина-родитель
        /// </summary>
        public readonly TDeviceNodeData Node;

        /// <summary>
        /// Параметр
        /// </summary>
        public readonly TParam Param;

        /// <summary>
        /// Список доступных устройств
        /// </summary>
        public TDeviceNodeData ValueNode;

        /// <summary>
        /// Конструктор параметра в виде вершины
        /// </summary>
        /// <param name="ANode">Вершина-родитель</param>
        /// <param name="AParam">Параметр</param>
        /// <param name="AValueNode">Список доступных устройств</param>
        public TParamAsNode(TDeviceNodeData ANode, TParam AParam, TDeviceNodeData AValueNode)
        {
            // Arguments are stored as given, with no null checks.
            Node = ANode;
            Param = AParam;
            // Only ValueNode stays writable after construction; Node and Param remain fixed for
            // the object's lifetime.
            ValueNode = AValueNode;
        }
    }
}
