/*
 * Takes the right value for every time inside a gap, so a change appears from the gap's start;
 * after the last point it keeps lhs.Value.
 */
using Modes.Common;

namespace ModesApi.PowerPlans
{
    /// <summary>
    /// ПКИ квант вперед
    /// </summary>
    internal sealed class PiecewiseConstantOnInterpolator : IInterpolator
    {
        public PowerPlanObjParamValue InterpolateValue(PowerPlanObjParamValue lhs, PowerPlanObjParamValue rhs, int time, bool isLast)
        {
            if (isLast)
            {
                return new PowerPlanObjParamValue { Time = time, Value = lhs.Value };
            }
            return new PowerPlanObjParamValue { Time = time, Value = rhs.Value };
        }
    }
}
