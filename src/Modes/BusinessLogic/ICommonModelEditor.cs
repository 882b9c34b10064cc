using System;
using System.Collections.Generic;
using Modes.Common;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Пакетное редактирование значений модели.
    /// </summary>
    public interface ICommonModelEditor
    {
        EditResult BulkLoad(BulkEditRequest query, CardUser user);
    }

    /// <summary>
    /// Запрос пакетной загрузки значений в модель.
    /// </summary>
    public class BulkEditRequest
    {
        public DateTime DT { get; set; }

        public int IdLayer { get; set; }

        public int IdSourceModel { get; set; }

        public int ModelType { get; set; }

        public int SyncZone { get; set; }

        public bool ValidateCheckRules { get; set; }

        public List<BulkLoadRequestItem> BulkLoadRequestItems { get; set; }
    }

    /// <summary>
    /// Значение параметра объекта на интервал (или диапазон интервалов до TimeIntervalEnd).
    /// </summary>
    public class BulkLoadRequestItem
    {
        public int IdInner { get; set; }

        public int IdParam { get; set; }

        public int TimeInterval { get; set; }

        /// <summary>
        /// Последний интервал диапазона; null - до конца суток.
        /// </summary>
        public int? TimeIntervalEnd { get; set; }

        public double? Value { get; set; }

        /// <summary>
        /// Удалить значение точки вместо записи.
        /// </summary>
        public bool DeletePoint { get; set; }
    }

    /// <summary>
    /// Результат пакетного редактирования.
    /// </summary>
    public class EditResult
    {
        public bool Completed { get; set; }

        public string ErrorMessage { get; set; }

        public Exception OperationException { get; set; }
    }
}
