/*
 * Fills a point between two plan values by straight-line interpolation, and falls back to the left
 * value when there is no right neighbour.
 */
using Modes.Common;

namespace ModesApi.PowerPlans
{
    /// <summary>
    /// Линейный интерполятор
    /// </summary>
    internal sealed class LinearInterpolator : IInterpolator
    {
        public PowerPlanObjParamValue InterpolateValue(PowerPlanObjParamValue lhs, PowerPlanObjParamValue rhs, int time, bool isLast)
        {
            // Если lhs - последнее значение, то интерполировать не получится, берем lhs
            if (isLast)
            {
                return new PowerPlanObjParamValue { Time = time, Value = lhs.Value };
            }
            var x0 = lhs.Time;
            var x1 = rhs.Time;
            var y0 = lhs.Value;
            var y1 = rhs.Value;
            var x = time;
            // Example: lhs (0, 100), rhs (60, 160), time 30 gives 100 + 60 / 60 * 30 = 130.
            var value = y0 + (y1 - y0) / (x1 - x0) * (x - x0);
            return new PowerPlanObjParamValue { Time = time, Value = value };
        }
    }
}
