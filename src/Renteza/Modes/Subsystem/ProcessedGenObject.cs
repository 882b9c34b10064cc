using Modes.BusinessLogic;
using System.Collections.Generic;

namespace Renteza.Modes.Subsystem
{
    /// <summary>
    /// Узел дерева эквивалента с параметрами, подготовленными под сохранение
    /// </summary>
    internal sealed class ProcessedGenObject
    {
        /// <summary>
        /// Объект
        /// </summary>
        public GenObjectNsi Equipment { get; set; }
        /// <summary>
        /// Параметры (id параметра НСИ - значения)
        /// </summary>
        public Dictionary<int, ProcessedGenObjectParam> Params { get; set; }
    }

    /// <summary>
    /// Параметр объекта эквивалента
    /// </summary>
    internal sealed class ProcessedGenObjectParam
    {
        /// <summary>
        /// Parameter id matching the key it is stored under.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Interval number from the day start to value.
        /// </summary>
        public Dictionary<int, double> Values { get; set; }
    }
}
