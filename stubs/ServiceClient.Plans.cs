// Stand-in for the central Modes server (Modes.NetAccess.ServiceClient), part: Plans.
// See ServiceClient.cs: the stand-in answers in-process over the server database.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using Modes.MdModules;
using Renteza.Modes.Event.Filtration;

namespace Modes.NetAccess
{
    public partial class ServiceClient
    {
        public GateTaskVersion[] GetCurrentGatePlanVersionByDay(DateTime dt, string clientId)
        {
            throw new NotImplementedException();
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
    }
}
