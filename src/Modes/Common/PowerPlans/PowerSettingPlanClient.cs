using System.Collections.Generic;

namespace Modes.Common.PowerPlans
{
    /// <summary>
    /// План установки мощности в виде для отображения.
    /// </summary>
    public class PowerSettingPlanClient
    {
        public int Id { get; set; }

        public int MainObjInner { get; set; }

        /// <summary>
        /// Наименование станции главного объекта.
        /// </summary>
        public string Description { get; set; }

        public string Comment { get; set; }

        public int Order { get; set; }

        public string StateControlFrom { get; set; }

        public string StateControlTo { get; set; }

        public string StateDescription { get; set; }

        public int ValueParamsStep { get; set; }

        public IList<PowerPlanObjClient> Objects { get; set; }
    }

    /// <summary>
    /// Объект плана в виде для отображения.
    /// </summary>
    public class PowerPlanObjClient
    {
        public string Description { get; set; }

        public bool IsMainObject { get; set; }

        public IList<PowerSettingPlanParamClient> ValueParams { get; set; }
    }

    /// <summary>
    /// Параметр объекта плана в виде для отображения.
    /// </summary>
    public class PowerSettingPlanParamClient
    {
        public string ParamName { get; set; }

        public IList<PowerSettingPlanParamValueClient> Values { get; set; }
    }

    /// <summary>
    /// Значение параметра плана в виде для отображения.
    /// </summary>
    public class PowerSettingPlanParamValueClient
    {
        public string Time { get; set; }

        public string Value { get; set; }
    }
}
