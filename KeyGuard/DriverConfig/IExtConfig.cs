using System;
using System.Threading;
using System.Threading.Tasks;

namespace DriverConfig
{
    /// <summary>
    /// Расширение конфигурации драйвера: импорт и экспорт в своём формате
    /// </summary>
    public interface IExtConfig
    {
        /// <summary>
        /// Импорт: из входных данных драйвера в XML конфигурации (Config/Node/Params)
        /// </summary>
        /// <returns>Успех и XML конфигурации или текст ошибки</returns>
        Task<Tuple<bool, string>> ConfigImport(string AInput, IExtConfigAsyncCallback ACallback, CancellationToken ACancel);

        /// <summary>
        /// Экспорт: из XML конфигурации в формат драйвера
        /// </summary>
        /// <returns>Успех и данные в формате драйвера или текст ошибки</returns>
        Task<Tuple<bool, string>> ConfigExport(string AInput, IExtConfigAsyncCallback ACallback, CancellationToken ACancel);
    }
}
