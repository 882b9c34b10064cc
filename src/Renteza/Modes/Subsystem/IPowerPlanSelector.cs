using System;
using System.Collections.Generic;
using Modes.Common;

namespace Renteza.Modes.Subsystem
{
    /// <summary>
    /// Предоставляет метод, с помощью которого происходит выборка плана мощности. 
    /// </summary>
    internal interface IPowerPlanSelector
    {
        /// <summary>
        /// Возвращает план мощности.
        /// </summary>
        /// <param name="plans">Коллекция планов, которых мы должны отобрать в соответствии с критериями.</param>
        /// <param name="dt">Дата, на которую необходимо получить план.</param>
        /// <param name="idInner">Идентификатор внутреннего графика.</param>
        /// <param name="idSyncZone">Id акт.гр.</param>
        /// <param name="idLayer">Идентификатор слоя.</param>
        PowerPlan GetDefaultPowerPlan(IList<PowerPlan> plans, DateTime dt, int idInner, int idSyncZone, int idLayer, out string planDuration, out bool isDefault);
    }
}
