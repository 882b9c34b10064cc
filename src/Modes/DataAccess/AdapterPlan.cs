/*
 * Passes each plan-graph request straight to the plans manager with its arguments unchanged and
 * returns the manager's result as is. The adapter keeps no state other than that manager, so every
 * call reaches the manager and no reset is needed.
 */
using System;
using System.Collections.Generic;
using Modes.BusinessLogic;
using Modes.Common;

namespace Modes.DataAccess
{
    /// <summary>
    /// Доступ к плановым графикам.
    /// </summary>
    public class AdapterPlan
    {
        private readonly IManagerPlans _managerPlans;

        public AdapterPlan(IManagerPlans managerPlans)
        {
            _managerPlans = managerPlans;
        }

        public KeyValuePair<DateTime, KeyValuePair<string, PlanType>[]>[] GetPlanNoData(KeyValuePair<DateTime, PlanType>[][] query)
        {
            return _managerPlans.GetPlanNoData(query);
        }

        public IList<PlanFactorItem> GetPlanFactors()
        {
            return _managerPlans.GetPlanFactors();
        }

        public IList<PlanInfoItem> GetPlanVersionsByStation(DateTime dt, int stationInner)
        {
            return _managerPlans.GetPlanVersionsByStation(dt, stationInner);
        }

        /// <summary>
        /// actualPlan and actualVersion are whatever the manager assigns; the adapter only passes
        /// them back out.
        /// </summary>
        public IEnumerable<PlanValueItem> GetPlanValuesActual(DateTime dtFrom, DateTime dtTo, HeaderEquipments genObject, out PlanType actualPlan, out DateTime actualVersion)
        {
            return _managerPlans.GetPlanValuesActual(dtFrom, dtTo, genObject, out actualPlan, out actualVersion);
        }

        public IList<PlanValueItem> GetPlanByDay(DateTime day, PlanType[] types, HeaderEquipments[] genObjects)
        {
            return _managerPlans.GetPlanByDay(day, types, genObjects);
        }

        /// <summary>
        /// Forwards the client id and login unchanged; the adapter itself does no checks on them.
        /// </summary>
        public GateTaskVersion[] GetCurrentGatePlanVersionByDay(DateTime dt, string clientId, string login)
        {
            return _managerPlans.GetCurrentGatePlanVersionByDay(dt, clientId, login);
        }
    }
}
