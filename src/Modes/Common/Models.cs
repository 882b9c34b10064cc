using System;

namespace Modes.Common
{
    /// <summary>Фильтр журнала событий.</summary>
    public class EventFilter : DataModel
    {
    }

    /// <summary>Соответствие объектов для экспорта в ОИК (СК).</summary>
    public class ExportObjectMapping : DataModel
    {
    }

    /// <summary>Соответствие параметров для экспорта в ОИК (СК).</summary>
    public class ExportParamMapping : DataModel
    {
    }

    /// <summary>Расписание экспорта в ОИК (СК).</summary>
    public class CKExportShedule : DataModel
    {
    }

    /// <summary>Новость.</summary>
    public class News : DataModel
    {
        public DateTime Date { get; set; }

        public string Text { get; set; }
    }

    /// <summary>Версия новостей, прочитанных клиентом.</summary>
    public class NewsVersion : DataModel
    {
        public string ClientId { get; set; }

        public DateTime Version { get; set; }
    }

    /// <summary>Сохраненный оригинал документа шлюза.</summary>
    public class OriginalData : DataModel
    {
        public int Id { get; set; }

        public DateTime DtTarget { get; set; }

        /// <summary>Вид оригинала (OriginalStorageType).</summary>
        public int Type { get; set; }

        public int IdGate { get; set; }

        public DateTime Dt { get; set; }

        /// <summary>Документ и ответ шлюза (сжатые GZip), если запрошены с данными.</summary>
        public byte[] Data { get; set; }

        public byte[] SoResponse { get; set; }

        /// <summary>Отправитель и импортировавшие, если запрошены с корреспондентами.</summary>
        public string Sender { get; set; }

        public Guid? Importer { get; set; }

        public Guid? Author { get; set; }
    }

    /// <summary>Вид данных экспорта в ОИК (СК).</summary>
    public enum ExportToCKDataType
    {
    }

    /// <summary>
    /// Вид оригинала документа шлюза: 0-24 - плановые графики, 100-102 - макеты.
    /// </summary>
    public enum OriginalStorageType
    {
        PlanGraphAccept = 1
    }
}
