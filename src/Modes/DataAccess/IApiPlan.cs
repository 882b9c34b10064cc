/*
 * Declares read-only plan queries: versions, factors, values for a day or for an actual range,
 * gate plan versions, and a plan slice returned as MEventPG events.
 */
using System;
using System.Collections.Generic;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.NetAccess;

namespace Modes.DataAccess
{
    /// <summary>
    /// Чтение планов.
    /// </summary>
    public interface IApiPlan
    {
        KeyValuePair<DateTime, KeyValuePair<string, PlanType>[]>[] GetPlanNoData(KeyValuePair<DateTime, PlanType>[][] query);

        IList<PlanFactorItem> GetPlanFactors();

        IList<PlanInfoItem> GetPlanVersions(DateTime dt, int stationInner);

        /// <summary>
        /// ActualPlan and ActualVersion are ref parameters, so the caller supplies starting values
        /// and reads back whatever the implementation writes.
        /// </summary>
        IList<PlanValueItem> GetPlanValuesActual(DateTime dtFrom, DateTime dtTo, HeaderEquipments genObject, ref PlanType ActualPlan, ref DateTime ActualVersion);

        IList<PlanValueItem> GetPlanByDay(DateTime day, IList<PlanType> types, IList<HeaderEquipments> genObjects);

        /// <summary>
        /// The overload is chosen by the type of the object list, HeaderEquipments or IGenObject.
        /// </summary>
        IList<PlanValueItem> GetPlanByDay(DateTime day, IList<PlanType> types, IList<IGenObject> lstGenObjects);

        GateTaskVersion[] GetCurrentGatePlanVersionByDay(DateTime dt, string ClientId);

        IEnumerable<MEventPG> GetPlanSlice();
    }
}
