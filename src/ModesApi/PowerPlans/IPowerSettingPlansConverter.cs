/*
 * Declares a single conversion from a list of PowerPlan objects to a list of
 * PowerSettingPlanClient objects.
 */
using System.Collections.Generic;
using Modes.Common;
using Modes.Common.PowerPlans;

namespace ModesApi.PowerPlans
{
    public interface IPowerSettingPlansConverter
    {
        IList<PowerSettingPlanClient> ConvertToPSPClient(IList<PowerPlan> lstPSP);
    }
}
