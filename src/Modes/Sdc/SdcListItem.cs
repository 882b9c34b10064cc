using System;

namespace Modes.Sdc
{
    /// <summary>
    /// Элемент списка СДК.
    /// </summary>
    public class SdcListItem
    {
        public Guid Uid { get; set; }

        /// <summary>
        /// Пакет, в котором пришел элемент.
        /// </summary>
        public Guid PackUid { get; set; }

        /// <summary>
        /// Идентификатор ГОУ.
        /// </summary>
        public string GouId { get; set; }

        public DateTime Dt { get; set; }

        public string Name { get; set; }

        public SdcProceedState ProceedState { get; set; }
    }

    /// <summary>
    /// Пакет СДК на согласование.
    /// </summary>
    public class SdcPackAgrInfo
    {
        public Guid Mrid { get; set; }

        public DateTime Day { get; set; }

        public int IdGate { get; set; }

        public string Name { get; set; }

        public SdcPackDeliveredState DeliveryState { get; set; }

        public DateTime? DeliveryDt { get; set; }

        public string DeliveryMessage { get; set; }

        public SdcProceedState ProceedState { get; set; }

        public SdcListItem[] Items { get; set; }
    }

    /// <summary>
    /// Запись истории изменений СДК.
    /// </summary>
    public class SdcChangeInfo
    {
        /// <summary>
        /// СДК или пакет.
        /// </summary>
        public Guid Uid { get; set; }

        public DateTime Dt { get; set; }

        public string User { get; set; }

        public string Description { get; set; }
    }

    /// <summary>
    /// Состояние доставки пакета СДК.
    /// </summary>
    public enum SdcPackDeliveredState
    {
        NotDelivered,
        Delivered,
        Accepted,
        Rejected
    }

    /// <summary>
    /// Состояние согласования СДК.
    /// </summary>
    public enum SdcProceedState
    {
        NotProceed,
        Agreed,
        NotAgreed
    }

    /// <summary>
    /// Назначение СДК.
    /// </summary>
    public enum SdcPurpose
    {
        Agreement,
        Information
    }
}
