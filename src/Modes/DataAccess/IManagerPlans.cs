/*
 * Declares read-only access to planned schedules: which plans lack data per date, plan factors,
 * versions by station, actual and per-day plan values, and current gate plan versions.
 */
using System;
using System.Collections.Generic;
using Modes.BusinessLogic;
using Modes.Common;

namespace Modes.DataAccess
{
    /// <summary>
    /// Плановые графики.
    /// </summary>
    public interface IManagerPlans
    {
        /// <summary>
        /// The query is a jagged array of date and plan type pairs. The result pairs each date with
        /// name and plan type pairs.
        /// </summary>
        KeyValuePair<DateTime, KeyValuePair<string, PlanType>[]>[] GetPlanNoData(KeyValuePair<DateTime, PlanType>[][] query);

        IList<PlanFactorItem> GetPlanFactors();

        IList<PlanInfoItem> GetPlanVersionsByStation(DateTime dt, int stationInner);

        /// <summary>
        /// Besides the values, the call reports which plan type and version supplied them through
        /// actualPlan and actualVersion.
        /// </summary>
        IEnumerable<PlanValueItem> GetPlanValuesActual(DateTime dtFrom, DateTime dtTo, HeaderEquipments genObject, out PlanType actualPlan, out DateTime actualVersion);

        IList<PlanValueItem> GetPlanByDay(DateTime day, PlanType[] types, HeaderEquipments[] genObjects);

        GateTaskVersion[] GetCurrentGatePlanVersionByDay(DateTime dt, string clientId, string login);
    }
}
