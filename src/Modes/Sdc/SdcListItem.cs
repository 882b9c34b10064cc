using System;

namespace Modes.Sdc
{
    /// <summary>
    /// Элемент списка СДК.
    /// </summary>
    public class SdcListItem
    {
    }

    /// <summary>
    /// Пакет СДК на согласование.
    /// </summary>
    public class SdcPackAgrInfo
    {
        public Guid Mrid { get; set; }
    }

    /// <summary>
    /// Запись истории изменений СДК.
    /// </summary>
    public class SdcChangeInfo
    {
    }

    /// <summary>
    /// Состояние доставки пакета СДК.
    /// </summary>
    public enum SdcPackDeliveredState
    {
        Accepted
    }

    /// <summary>
    /// Назначение СДК.
    /// </summary>
    public enum SdcPurpose
    {
    }
}
