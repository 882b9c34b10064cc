using System;

namespace Modes.Common
{
    /// <summary>
    /// Базовый класс моделей, передаваемых через GetModelData/SetModelData.
    /// </summary>
    public class DataModel
    {
    }

    /// <summary>
    /// Вид запрашиваемой или сохраняемой модели.
    /// </summary>
    public enum DataModelType
    {
        Maintain,
        EventFilter,
        ExportObjectMapping,
        ExportParamMapping,
        Templates,
        InterlevelAbonent,
        Original,
        CKExportShedule,
        News,
        GetLastNewsVersion,
        GateInteractionOptions,
        GateOpts,
        OrganizationPowerPlans,
        ZVKMapping,
        MetaDataZVK
    }

    /// <summary>
    /// Запрос модели по ее виду.
    /// </summary>
    public class DataQuery
    {
        public DataModelType ModelType { get; set; }
    }

    /// <summary>
    /// Запрос модели по идентификаторам.
    /// </summary>
    public class DataQueryIds : DataQuery
    {
        public int[] Ids { get; set; }

        public bool ParamA { get; set; }

        public bool ParamB { get; set; }
    }

    /// <summary>
    /// Запрос модели за интервал дат.
    /// </summary>
    public class DataQueryDate : DataQuery
    {
        public DateTime? From { get; set; }

        public DateTime? To { get; set; }

        public bool ParamA { get; set; }

        public bool ParamB { get; set; }
    }

    /// <summary>
    /// Запрос модели со строковым параметром.
    /// </summary>
    public class DataQueryString : DataQuery
    {
        public string Param { get; set; }
    }
}
