/*
 * Expands sparse plan values into a series at a fixed step, using the interpolator the provider
 * picks for each parameter id, plan type and model type. Both Get overloads change the objects
 * passed in and return those same objects.
 */
using Modes.Common;
using Modes.DataAccess;
using ModesApi.PowerPlans;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renteza.Modes.Subsystem
{
    internal sealed class ValuesStepper : IValuesStepper
    {
        private IInterpolatorProvider m_interpolatorProvider;

        public ValuesStepper(
            IInterpolatorProvider interpolatorProvider)
        {
            m_interpolatorProvider = interpolatorProvider;
        }

        public PowerPlan Get(PowerPlan powerPlan, int step, ModelType modelType = ModelType.Working)
        {
            //пробегаемся по всем значениям, чтобы расширить набор значений и выровнить по заполненному шагу
            for (int i = 0; i < powerPlan.Objects.Count; i++)
            {
                for (int j = 0; j < powerPlan.Objects[i].Params.Count; j++)
                {
                    var param = powerPlan.Objects[i].Params[j];
                    powerPlan.Objects[i].Params[j] = GetSteppedParam(param, step, powerPlan.Type, modelType);
                }
            }
            // The plan records the step its values now follow.
            powerPlan.ValueParamsStep = step;
            return powerPlan;
        }

        public PowerPlanObj Get(PowerPlanObj powerPlanObj, int step, int powerPlanType, ModelType modelType = ModelType.Working)
        {
            for (int j = 0; j < powerPlanObj.Params.Count; j++)
            {
                var param = powerPlanObj.Params[j];
                powerPlanObj.Params[j] = GetSteppedParam(param, step, powerPlanType, modelType);
            }

            return powerPlanObj;
        }

        /// <summary>
        /// Все значения с шагом "шаг шаблона"
        /// </summary>
        /// <param name="param">Параметр шаблона</param>
        /// <param name="step">Шаг заполнения параметра</param>
        /// <param name="modelType">Тип режимной модели под которую создается/коррект. шаблон</param>
        /// <returns></returns>
        private PowerPlanObjParam GetSteppedParam(PowerPlanObjParam param, int step, int powerPlanType, ModelType modelType)
        {
            var steppedValues = new List<PowerPlanObjParamValue>();
            var sortedValues = param.Values.OrderBy(n => n.Time).ToArray();
            // The series starts at the earliest given time. An empty value list throws here.
            var curTime = sortedValues[0].Time;
            var interpolator = m_interpolatorProvider.GetInterpolator(modelType, param.Id, powerPlanType);
            for (int i = 0; i < sortedValues.Length; i++)
            {
                var isLast = (i + 1) == sortedValues.Length;
                var lhs = sortedValues[i];
                // The last point gets a made-up right neighbour one step later, so the loop below
                // emits the last point itself.
                var rhs = (i + 1) == sortedValues.Length ? new PowerPlanObjParamValue { Time = sortedValues[i].Time + step, Value = sortedValues[i].Value } : sortedValues[i + 1];
                // This skips a segment whose end is already passed, for example a duplicate time.
                if (rhs.Time<= curTime)
                {
                    continue;
                }

                // curTime carries across segments. For example, with values at 0 and 5 and step 2,
                // this emits 0, 2 and 4, then 6 from the last point.
                while (curTime < rhs.Time)
                {
                    var writeValue = interpolator.InterpolateValue(lhs, rhs, curTime, isLast);
                    steppedValues.Add(writeValue);
                    curTime += step;
                }
            }
            // The stepped list replaces the original values on the same parameter object.
            param.Values = steppedValues;
            return param;
        }
    }
}
