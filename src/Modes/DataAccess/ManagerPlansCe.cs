using System;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.BusinessLogic;
using Modes.Common;

namespace Modes.DataAccess
{
    /// <summary>
    /// Плановые графики в локальной базе.
    /// </summary>
    public class ManagerPlansCe : IManagerPlans
    {
        private readonly Database _database;

        public ManagerPlansCe(Database database)
        {
            _database = database;
        }

        public KeyValuePair<DateTime, KeyValuePair<string, PlanType>[]>[] GetPlanNoData(KeyValuePair<DateTime, PlanType>[][] query)
        {
            throw new NotImplementedException();
        }

        public IList<PlanFactorItem> GetPlanFactors()
        {
            throw new NotImplementedException();
        }

        public IList<PlanInfoItem> GetPlanVersionsByStation(DateTime dt, int stationInner)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<PlanValueItem> GetPlanValuesActual(DateTime dtFrom, DateTime dtTo, HeaderEquipments genObject, out PlanType actualPlan, out DateTime actualVersion)
        {
            throw new NotImplementedException();
        }

        public IList<PlanValueItem> GetPlanByDay(DateTime day, PlanType[] types, HeaderEquipments[] genObjects)
        {
            throw new NotImplementedException();
        }

        public GateTaskVersion[] GetCurrentGatePlanVersionByDay(DateTime dt, string clientId, string login)
        {
            throw new NotImplementedException();
        }
    }
}
