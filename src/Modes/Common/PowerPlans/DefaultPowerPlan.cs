using System;

namespace Modes.Common.PowerPlans
{
    /// <summary>
    /// План установки мощности, выбранный по умолчанию на момент времени.
    /// </summary>
    public class DefaultPowerPlan
    {
        public DateTime DT { get; set; }

        public int Step { get; set; }

        public PowerSettingPlanClient PowerPlan { get; set; }

        /// <summary>
        /// Продолжительность текущего состояния, текстом.
        /// </summary>
        public string StateDuration { get; set; }

        public bool IsDefault { get; set; }
    }
}
