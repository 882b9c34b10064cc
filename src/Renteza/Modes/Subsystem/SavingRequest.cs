using System;
using System.Collections.Generic;
using Modes;

namespace Renteza.Modes.Subsystem
{
    /// <summary>
    /// Объекты и их параметры для сохранения
    /// </summary>
    internal sealed class SavingObj
    {
        /// <summary>
        /// Matches the equipment IdInner.
        /// </summary>
        public int IdInner { get; set; }
        public IList<SavingValue> Values { get; set; }
    }

    /// <summary>
    /// Запрос на сохранение объектов.
    /// </summary>
    internal sealed class SavingRequest
    {
        public DateTime Dt { get; set; }
        public SyncZone SyncZone { get; set; }
        /// <summary>
        /// An int here, while the filler passes a nullable layer id for days other than the request
        /// day.
        /// </summary>
        public int IdLayer { get; set; }
        public IList<SavingObj> Objects { get; set; }
    }

    /// <summary>
    /// Параметр объекта при сохранении
    /// </summary>
    internal sealed class SavingValue
    {
        /// <summary>
        /// Interval number within the day, as produced by the grid step.
        /// </summary>
        public int Interval { get; set; }
        public int IdParam { get; set; }
        public double Value { get; set; }
    }
}
