/*
 * Serves plan queries from a remote service client, forwarding each call with its arguments
 * unchanged and holding no state besides that client. Nulls, empty results and exceptions come
 * back exactly as the service produces them. The login of GetCurrentGatePlanVersionByDay is the
 * only input not passed on.
 */
using System;
using System.Collections.Generic;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.NetAccess;

namespace Modes.DataAccess
{
    /// <summary>
    /// Плановые графики с сервера.
    /// </summary>
    public class ManagerPlansProxy : IManagerPlans
    {
        private readonly IServiceClient _serviceClient;

        public ManagerPlansProxy(IServiceClient serviceClient)
        {
            _serviceClient = serviceClient;
        }

        public KeyValuePair<DateTime, KeyValuePair<string, PlanType>[]>[] GetPlanNoData(KeyValuePair<DateTime, PlanType>[][] query)
        {
            return _serviceClient.GetPlanNoData(query);
        }

        public IList<PlanFactorItem> GetPlanFactors()
        {
            return _serviceClient.GetPlanFactors();
        }

        public IList<PlanInfoItem> GetPlanVersionsByStation(DateTime dt, int stationInner)
        {
            return _serviceClient.GetPlanVersionsByStation(dt, stationInner);
        }

        public IEnumerable<PlanValueItem> GetPlanValuesActual(DateTime dtFrom, DateTime dtTo, HeaderEquipments genObject, out PlanType actualPlan, out DateTime actualVersion)
        {
            // The out parameters are written by the service client call and returned straight to
            // the caller.
            return _serviceClient.GetPlanValuesActual(dtFrom, dtTo, genObject, out actualPlan, out actualVersion);
        }

        public IList<PlanValueItem> GetPlanByDay(DateTime day, PlanType[] types, HeaderEquipments[] genObjects)
        {
            // genObjects carries whole equipment trees to the service, which decides which
            // descendants' values come back.
            return _serviceClient.GetPlanByDay(day, types, genObjects);
        }

        public GateTaskVersion[] GetCurrentGatePlanVersionByDay(DateTime dt, string clientId, string login)
        {
            // Пользователя сервер берет из подключения.
            return _serviceClient.GetCurrentGatePlanVersionByDay(dt, clientId);
        }
    }
}
