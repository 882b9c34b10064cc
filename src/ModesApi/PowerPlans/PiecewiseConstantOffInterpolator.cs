/*
 * Holds the left value across a gap: any time between lhs and rhs, and any time after the last
 * point, gets lhs.Value, so a change appears only from rhs.Time.
 */
using Modes.Common;

namespace ModesApi.PowerPlans
{
    /// <summary>
    /// ПКИ квант назад
    /// </summary>
    internal sealed class PiecewiseConstantOffInterpolator : IInterpolator
    {
        public PowerPlanObjParamValue InterpolateValue(PowerPlanObjParamValue lhs, PowerPlanObjParamValue rhs, int time, bool isLast)
        {
            if (isLast)
            {
                return new PowerPlanObjParamValue { Time = time, Value = lhs.Value };
            }
            return new PowerPlanObjParamValue { Time = time, Value = lhs.Value };
        }
    }
}
