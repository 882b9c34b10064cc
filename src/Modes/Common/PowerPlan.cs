using System.Collections.Generic;

namespace Modes.Common
{
    /// <summary>
    /// План (график) установки мощности организации: главный объект, условие анализа состояния
    /// и значения параметров объектов. Время значений - минуты от начала плана.
    /// </summary>
    public class PowerPlan : DataModel
    {
        public int Id { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Внутренний идентификатор главного объекта плана.
        /// </summary>
        public int MainObj { get; set; }

        public int Order { get; set; }

        /// <summary>
        /// Минимальная продолжительность состояния (в интервалах), с которой план применим.
        /// </summary>
        public int StateControlFrom { get; set; }

        /// <summary>
        /// Максимальная продолжительность состояния; null - без ограничения.
        /// </summary>
        public int? StateControlTo { get; set; }

        public string StateDescription { get; set; }

        /// <summary>
        /// Шаг значений параметров, минуты.
        /// </summary>
        public int ValueParamsStep { get; set; }

        /// <summary>
        /// Тип плана (0 или 1), выбирает способ интерполяции дискретных параметров.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Идентификатор анализируемого параметра главного объекта.
        /// </summary>
        public int AnalyzeParam { get; set; }

        /// <summary>
        /// Значения анализируемого параметра, при которых состояние продолжается.
        /// </summary>
        public IList<double> AnalyzeParamValues { get; set; }

        public IList<PowerPlanObj> Objects { get; set; }
    }

    /// <summary>
    /// Объект плана установки мощности и его параметры.
    /// </summary>
    public class PowerPlanObj
    {
        public int IdInner { get; set; }

        public IList<PowerPlanObjParam> Params { get; set; }
    }

    /// <summary>
    /// Параметр объекта плана и его значения.
    /// </summary>
    public class PowerPlanObjParam
    {
        public int Id { get; set; }

        public IList<PowerPlanObjParamValue> Values { get; set; }
    }

    /// <summary>
    /// Значение параметра плана; Time - минуты от начала плана.
    /// </summary>
    public class PowerPlanObjParamValue
    {
        public int Time { get; set; }

        public double Value { get; set; }
    }
}
