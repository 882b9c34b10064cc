using System;
using System.Collections.Generic;

namespace Modes.DataAccess
{
    /// <summary>
    /// Заголовок макета.
    /// </summary>
    public interface IMaketHeader
    {
        Guid Mrid { get; }

        /// <summary>
        /// Связанный макет (для макета автономной работы - макет 53500).
        /// </summary>
        Guid CrossMaket { get; set; }

        DateTime DtTarget { get; }

        int IdArea { get; }

        int Id_Task { get; }
    }

    /// <summary>
    /// Оборудование макета с признаками акцепта.
    /// </summary>
    public interface IMaketEquipmentInfo
    {
        IList<IEquipmentInfo> EquipmentInfo { get; }
    }

    /// <summary>
    /// Оборудование в макете.
    /// </summary>
    public interface IEquipmentInfo
    {
        int IdInner { get; }
    }

    /// <summary>
    /// Оборудование макета с данными.
    /// </summary>
    public interface IMaketEquipment
    {
    }

    /// <summary>
    /// Папка (состояние отправки) макета; передается числом.
    /// </summary>
    public enum StatePosted
    {
        Draft = 0,
        Sended = 1,
        AutoSended = 2,
        Rejected = 3
    }

    /// <summary>
    /// Категория обработки макета (0 - не обработан).
    /// </summary>
    public enum StateProceed
    {
        spAccepted = 1,
        spRemoved = 2
    }
}
