// Stand-in for the central Modes server (Modes.NetAccess.ServiceClient), part: Plans.
// See ServiceClient.cs: the stand-in answers in-process over the server database.
// The plans are read through ManagerPlansCe, the power setting plans (model data OrganizationPowerPlans)
// through ManagerGI, both over the server database.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using Modes.DataAccess.GraphInitialization;
using Modes.MdModules;
using Renteza.Modes.Event.Filtration;

namespace Modes.NetAccess
{
    public partial class ServiceClient
    {
        /// <summary>
        /// Версии планов за сутки для пользователя подключения.
        /// </summary>
        public GateTaskVersion[] GetCurrentGatePlanVersionByDay(DateTime dt, string clientId)
        {
            return new ManagerPlansCe(Db).GetCurrentGatePlanVersionByDay(dt, clientId, Login);
        }

        public KeyValuePair<DateTime, KeyValuePair<string, PlanType>[]>[] GetPlanNoData(KeyValuePair<DateTime, PlanType>[][] query)
        {
            return new ManagerPlansCe(Db).GetPlanNoData(query);
        }

        public IList<PlanFactorItem> GetPlanFactors()
        {
            return new ManagerPlansCe(Db).GetPlanFactors();
        }

        public IList<PlanInfoItem> GetPlanVersionsByStation(DateTime dt, int stationInner)
        {
            return new ManagerPlansCe(Db).GetPlanVersionsByStation(dt, stationInner);
        }

        public IEnumerable<PlanValueItem> GetPlanValuesActual(DateTime dtFrom, DateTime dtTo, HeaderEquipments genObject, out PlanType actualPlan, out DateTime actualVersion)
        {
            return new ManagerPlansCe(Db).GetPlanValuesActual(dtFrom, dtTo, genObject, out actualPlan, out actualVersion);
        }

        public IList<PlanValueItem> GetPlanByDay(DateTime day, PlanType[] types, HeaderEquipments[] genObjects)
        {
            return new ManagerPlansCe(Db).GetPlanByDay(day, types, genObjects);
        }

        /// <summary>
        /// Планы установки мощности: ParamA - по главным объектам Ids, иначе - по идентификаторам планов Ids.
        /// </summary>
        partial void GetModelDataPlans(DataQuery query, ref DataModel[] result)
        {
            if (query.ModelType != DataModelType.OrganizationPowerPlans)
            {
                return;
            }
            DataQueryIds ids = (DataQueryIds)query;
            ManagerGI manager = new ManagerGI(Db);
            result = ids.ParamA
                ? manager.GetPowerPlansByMainObject(ids.Ids).ToArray<DataModel>()
                : ids.Ids.Select(manager.GetPowerPlan).Where(n => n != null).ToArray<DataModel>();
        }
    }
}
