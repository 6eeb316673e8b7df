namespace DriverConfig
{
    /// <summary>
    /// Обратный вызов длительных операций расширения конфигурации (ход выполнения)
    /// </summary>
    public interface IExtConfigAsyncCallback
    {
        /// <summary>
        /// Текущее положение хода выполнения
        /// </summary>
        /// <param name="APosition">Выполнено</param>
        /// <param name="AMax">Всего</param>
        void SetProgress(int APosition, int AMax);
    }
}
