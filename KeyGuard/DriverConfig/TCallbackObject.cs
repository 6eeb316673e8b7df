using System;

namespace DriverConfig
{
    /// <summary>
    /// Обратный вызов хода выполнения, передающий его в окно из любого потока
    /// </summary>
    public class TCallbackObject : IExtConfigAsyncCallback
    {
        /// <summary>
        /// Получатель хода выполнения
        /// </summary>
        readonly IExtConfigAsyncCallback FTarget;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="ATarget">Получатель (окно конфигурации)</param>
        public TCallbackObject(IExtConfigAsyncCallback ATarget)
        {
            FTarget = ATarget;
        }

        public void SetProgress(int APosition, int AMax)
        {
            // A null target is allowed, and progress is then dropped without error.
            FTarget?.SetProgress(APosition, AMax);
        }
    }
}
