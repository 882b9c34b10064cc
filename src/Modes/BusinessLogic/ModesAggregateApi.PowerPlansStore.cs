/*
 * Loads power plans from the local GI manager when the factory reports offline work, and otherwise
 * through a service model-data query of type OrganizationPowerPlans. The aggregate API and the
 * offline flag are read from the factory on every call. An empty service result gives an empty
 * array from the list method and null from the single lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Modes.Common;
using Modes.DataAccess;


namespace Modes.BusinessLogic
{
    public partial class ModesAggregateApi : uInterface, IAggregateApi, Modes.DataAccess.IApiGateConnect, Modes.Api.IApiMaket53500, Modes.Api.IApiMaketOffLine, Modes.DataAccess.IApiPlan, Modes.Api.IApiSchedule, Modes.Api.IApiSecurity, Modes.Api.IApiZVK, Modes.DataAccess.IApiBusinessProcesses
    {
        #region Реализация IPowerPlansStore
        internal sealed class PowerPlansStore : ModesApi.PowerPlans.IPowerPlansStore
        {
            public IList<Modes.Common.PowerPlan> GetPowerPlans(IList<Int32> idInners)
            {
                var api = (uInterface) ModesAggregateApiFactory.GetAggregateApi();
                // Offline, the service client is never called; a null idInners throws here or in
                // the online branch through ToArray.
                if (ModesAggregateApiFactory.OfflineWork) return api.GetManagerGI.GetPowerPlansByMainObject(idInners.ToArray()).ToArray();
                // The list query sets ParamA to true, while the single lookup sets it to false.
                var data = api.serviceClient.GetModelData(
                    new Modes.Common.DataQueryIds()
                    {
                        ModelType = Modes.Common.DataModelType.OrganizationPowerPlans, Ids = idInners.ToArray(), ParamA = true
                    });
                if (data == null || data.Length == 0) return new Modes.Common.PowerPlan[0];
                // Cast throws InvalidCastException if any returned element is not a PowerPlan.
                return data.Cast<Modes.Common.PowerPlan>().ToArray();
            }
            public Modes.Common.PowerPlan GetPowerPlan(Int32 id)
            {
                var api = (uInterface)ModesAggregateApiFactory.GetAggregateApi();
                if (ModesAggregateApiFactory.OfflineWork)
                {
                    return api.GetManagerGI.GetPowerPlan(id);
                }
                var data = api.serviceClient.GetModelData(
                    new DataQueryIds()
                    {
                        ModelType = DataModelType.OrganizationPowerPlans, Ids = new Int32[] { id }, ParamA = false
                    });
                if (data == null || data.Length == 0) return null;

                // Only the first element is used; the as cast yields null instead of throwing when
                // it is not a PowerPlan.
                return data[0] as PowerPlan;
            }
        }
        #endregion Реализация IPowerPlansStore
    }
}
