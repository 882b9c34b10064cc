namespace Modes
{
    /// <summary>
    /// Коды событий журнала (значения MEvent.Id).
    /// </summary>
    public enum EventType
    {
        /// <summary>Данные 53500 сохранены, оборудование заблокировано</summary>
        LockEquipments = 101,
        /// <summary>Одобрение макета</summary>
        MaketAccept = 204,
        /// <summary>Отказ по макету</summary>
        MaketReject = 205,
        /// <summary>Макет разослан</summary>
        MaketSend = 206,
        /// <summary>Изменение НСИ</summary>
        NSIAction = 301
    }

    /// <summary>
    /// Тип планового графика (код приходит числом).
    /// </summary>
    public enum PlanType
    {
    }
}
