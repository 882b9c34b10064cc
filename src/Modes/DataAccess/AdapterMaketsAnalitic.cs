using System;
using System.Collections.Generic;
using System.Linq;
using Modes.Api;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.MdModules;

namespace Modes.DataAccess
{
    /// <summary>
    /// Проверка данных объекта по заявкам (ЗВК).
    /// </summary>
    public class AdapterMaketsAnalitic
    {
        /// <summary>
        /// Код результата проверки заявок.
        /// </summary>
        private const int ZVKCheckCode = 117;

        private readonly IAggregateApi _aggregateApi;
        private readonly IApiMaket53500 _apiMaket53500;

        public AdapterMaketsAnalitic(IAggregateApi aggregateApi, IApiMaket53500 apiMaket53500)
        {
            _aggregateApi = aggregateApi;
            _apiMaket53500 = apiMaket53500;
        }

        /// <summary>
        /// Пока заявка действует (плановый останов: от начала включительно до конца, без конца - до конца суток),
        /// аналоговые параметры объекта из карты параметров ЗВК не должны превышать мощность, оставшуюся по заявке
        /// (Power - PowerDown). Каждая точка с большим значением - ошибка проверки.
        /// </summary>
        public List<CheckResult> CheckObjectDataByZVK(IGenObject genObject, IZVKHeader zvk, IList<IZVKParamsMapItem> zvkParamMap)
        {
            var results = new List<CheckResult>();
            if (zvk.PlanDateBegin == null)
                return results;

            double limit = zvk.Power - zvk.PowerDown;
            foreach (IZVKParamsMapItem item in zvkParamMap)
            {
                IVarParam param = genObject.VarParams.FirstOrDefault(p => p.Id == item.IdParam);
                if (param == null || param.ValueType != ModesValueType.Analog || param.PointCount == 0)
                    continue;

                long step = TimeSpan.TicksPerDay / param.PointCount;
                for (int i = 0; i < param.PointCount; i++)
                {
                    DateTime point = genObject.TimeSlice.Date.AddTicks(step * i);
                    object value = param.GetValue(i);
                    if (point < zvk.PlanDateBegin.Value || (zvk.PlanDateEnd != null && point >= zvk.PlanDateEnd.Value) || value == null)
                        continue;

                    double v = Convert.ToDouble(value);
                    if (v > limit)
                        results.Add(new CheckResult(string.Format("Заявка {0}: значение {1} параметра '{2}' ({3}) больше мощности по заявке {4}",
                            zvk.Id, v, param.Name, item.Name, limit), ZVKCheckCode, i, genObject, param, CheckResultType.Error));
                }
            }
            return results;
        }
    }
}
