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
    }

    /// <summary>Версия новостей, прочитанных клиентом.</summary>
    public class NewsVersion : DataModel
    {
    }

    /// <summary>Сохраненный оригинал документа шлюза.</summary>
    public class OriginalData : DataModel
    {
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
