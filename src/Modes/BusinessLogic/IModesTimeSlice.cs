using System;
using System.Collections.Generic;
using Modes.MdModules;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Временной срез модели: дерево объектов генерации на дату и подключенные модули.
    /// </summary>
    public interface IModesTimeSlice
    {
        DateTime Date { get; set; }

        int IdArea { get; }

        /// <summary>
        /// Начало действия среза (включительно); null - не ограничено.
        /// </summary>
        DateTime? DtFrom { get; }

        /// <summary>
        /// Конец действия среза (исключительно); null - не ограничено.
        /// </summary>
        DateTime? DtTo { get; }

        /// <summary>
        /// Шаг сетки, секунды.
        /// </summary>
        int GridStep { get; }

        /// <summary>
        /// Корневые объекты.
        /// </summary>
        IList<IGenObject> GenTree { get; }

        IList<IGenObject> GetGenObjectFlatList();

        IGenObject FindGenObjectByIdInner(int idInner);

        ICheck Checker { get; set; }

        ICalc Calculator { get; set; }

        IAutoFill AutoFill { get; set; }

        IAutoFill UneditableAutoFill { get; set; }

        ICheck LocalChecker { get; set; }

        ICalc LocalCalculator { get; set; }

        IAutoFill LocalAutoFill { get; set; }
    }
}
