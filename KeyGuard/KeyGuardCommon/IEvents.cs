using System;

namespace KeyGuardCommon
{
    /// <summary>
    /// Обратные вызовы протокольной части (реализует TKeyGuardInt)
    /// </summary>
    public interface IEvents
    {
        /// <summary>
        /// Состояние устройства
        /// </summary>
        /// <param name="ADevSDN">сдн устр</param>
        /// <param name="AState">статус устр (TBastionDevStates)</param>
        void OnState(int ADevSDN, int AState);

        /// <summary>
        /// Процент и результат инициализации (-1 - ошибка, 100 - завершено)
        /// </summary>
        /// <param name="ASDN">сдн устр</param>
        /// <param name="APercent">процент</param>
        /// <param name="ANoData">нет данных для записи</param>
        void InitProgressAndResult(int ASDN, short APercent, bool ANoData = false);

        /// <summary>
        /// Событие
        /// </summary>
        /// <param name="ASDN">сдн устр</param>
        /// <param name="AMsgID">ид события</param>
        /// <param name="ADateTime">дата и время события</param>
        /// <param name="ACardNo">код ключа</param>
        /// <param name="AModuleNo">номер модуля расширения</param>
        /// <param name="APlaceNo">место на модуле расширения</param>
        void OnEvent(int ASDN, int AMsgID, DateTime ADateTime, string ACardNo = "", int AModuleNo = 0, int APlaceNo = 0);
    }
}
