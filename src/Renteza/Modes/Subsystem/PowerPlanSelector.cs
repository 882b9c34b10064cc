using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Modes;
using Modes.BusinessLogic;
using Modes.Common;
using static Modes.BusinessLogic.ModesAggregateApi;

using ModesApi.PowerPlans;

namespace Renteza.Modes.Subsystem
{
    /// <summary>
    /// Класс выбора Энергетического плана по согласованным алгоритмам
    /// </summary>
    internal class PowerPlanSelector : IPowerPlanSelector
    {
        ModelRepository _modelRepository;
        IModelDataReader _modelDataReader53500;
        AccessRightRepository _accessRightRepository;

        public PowerPlanSelector(ModelRepository modelRepository, IModelDataReader modelDataReader53500, AccessRightRepository accessRightRepository)
        {
            _modelRepository = modelRepository;
            _modelDataReader53500 = modelDataReader53500;
            _accessRightRepository = accessRightRepository;
        }

        /// <summary>
        /// Получение плана по умолчанию
        /// </summary>
        /// <param name="plans">Список для обработки</param>
        /// <param name="dt">Дата и время в формате TimeReference.System</param>
        /// <param name="idInner">Id состояния</param>
        /// <param name="idSyncZone">Id зоны синхронизации</param>
        /// <param name="idLayer">Id слоя состояния, отвечающего за дату и время</param>
        /// <param name="planDuration">Продолжительность плана для dt</param>
        /// <param name="isDefault">План по умолчанию или нет</param>
        public PowerPlan GetDefaultPowerPlan(IList<PowerPlan> plans, DateTime dt, int idInner, int idSyncZone, int idLayer, out string planDuration, out bool isDefault)
        {
            planDuration = "";
            isDefault = true;
            
            // With no plans there is nothing to pick; the out values stay "" and true.
            if (plans.Count == 0)
                return null;

            bool lastPoint = false;

            //Переопределяю дату с учётом интервалов суток
            if (TimeConverter.SystemToLocalHqEx(dt) == TimeConverter.SystemToLocalHqEx(dt).Date)
            {
                dt = dt.AddMilliseconds(-1);
                lastPoint = true;
            }

            CardUser user = _accessRightRepository.GetCurrentUser();

            Dictionary<int, int> plansCorrectDuration = new Dictionary<int, int>(); // В словаре  для каждого плана указана требуемая длительность
            Dictionary<int, int> plansOriginalDuration = new Dictionary<int, int>();
            Dictionary<int, string> plansDurationDesc = new Dictionary<int, string>();
            // Every plan is walked back over the same span, the largest StateControlFrom of all
            // plans, so their durations are measured alike.
            int maxDurationInPlans = plans.Max(v => v.StateControlFrom); 
            int duration;
            string durationDescr;
            foreach (var plan in plans)
            {
                duration = 0;
                durationDescr = "";
                // Записываем все подходящие планы (без учета фактической продолжительности)
                if (CheckObjAnalyzeState(plan, dt, user, idSyncZone, idLayer, maxDurationInPlans, out duration, out durationDescr, lastPoint))
                    plansCorrectDuration[plan.Id] = plan.Order;

                // Записываем все планы с их фактической продолжительностью. Если фактическая продолжительность -1, значит она недоступна.
                plansOriginalDuration[plan.Id] = duration;
                plansDurationDesc[plan.Id] = durationDescr;
            }

            // A passing plan wins outright and isDefault stays true. Among passing plans the
            // lowest Order is chosen.
            if (plansCorrectDuration.Count > 0)  // Если есть план с корректной длительностью (дефолтный план)
            {
                int minOrder = plansCorrectDuration.Min(v => v.Value);

                int idPlan = plansCorrectDuration.FirstOrDefault(v => v.Value == minOrder).Key;
                planDuration = plansDurationDesc[idPlan];
                return plans.FirstOrDefault(v => v.Id == idPlan);
            }

            // Fallback when no plan passes: only plans with a known duration (>= 0) take part.
            int minIntervalValue, maxIntervalValue;
            Dictionary<int, PowerPlan> plansBelowMinimum = new Dictionary<int, PowerPlan>(); // Словарь разницы в длительности по возрастанию и самого плана
            Dictionary<int, PowerPlan> plansAboveMaximum = new Dictionary<int, PowerPlan>();
            foreach (var plan in plans)
            {
                if (plansOriginalDuration.ContainsKey(plan.Id) && plansOriginalDuration[plan.Id] >= 0)
                {
                    // Если фактическая продолжительность меньше минимальной для плана
                    if (plan.StateControlFrom > plansOriginalDuration[plan.Id])
                    {
                        // Gap below the plan's minimum, e.g. StateControlFrom 60 and measured 45
                        // gives 15. On equal gaps the plan with the lower Order is kept.
                        minIntervalValue = plan.StateControlFrom - plansOriginalDuration[plan.Id];

                        if (!plansBelowMinimum.ContainsKey(minIntervalValue))
                            plansBelowMinimum[minIntervalValue] = plan;
                        else if (plansBelowMinimum[minIntervalValue].Order > plan.Order)
                            plansBelowMinimum[minIntervalValue] = plan;
                    }
                    else if (plan.StateControlTo != null)
                    {
                        // Excess over the plan's maximum, e.g. measured 150 and StateControlTo 120
                        // gives 30. On equal excess the lower Order is kept.
                        maxIntervalValue = plansOriginalDuration[plan.Id] - plan.StateControlTo.Value;
                        if (!plansAboveMaximum.ContainsKey(maxIntervalValue))
                            plansAboveMaximum[maxIntervalValue] = plan;
                        else if (plansAboveMaximum[maxIntervalValue].Order > plan.Order)
                            plansAboveMaximum[maxIntervalValue] = plan;
                    }
                }
            }

            // Выбираем Энергетический план с продолжительностью наиболее близкой к заданному
            if (plansBelowMinimum.Count > 0)
            {
                minIntervalValue = plansBelowMinimum.Min(v => v.Key);
                var plan = plansBelowMinimum[minIntervalValue];
                planDuration = plansDurationDesc[plan.Id];
                isDefault = false;
                return plan;
            }

            if (plansAboveMaximum.Count > 0)
            {
                maxIntervalValue = plansAboveMaximum.Min(v => v.Key);
                var plan = plansAboveMaximum[maxIntervalValue];
                planDuration = plansDurationDesc[plan.Id];
                isDefault = false;
                return plan;
            }

            // Reached when every plan lacked data or failed the value check.
            return null;
        }

        /// <summary>
        /// Проверка плана на вхождение в его интервал длительности
        /// </summary>
        /// <param name="plan">План для проверки</param>
        /// <param name="dt">Дата и время для поиска расчетных значений</param>
        /// <param name="cardUser">Пользователь</param>
        /// <param name="idSyncZone">Id зоны синхронизации</param>
        /// <param name="idLayer">Id слоя для поиска</param>
        /// <param name="maxDuration">Максимальная длительность из всех планов</param>
        /// <param name="duration">Для расчета нет данных - out = -1, иначе - найденная продолжительность в минутах</param>
        /// <param name="durationDesc">Описание длительности для вывода в журнал</param>
        /// <param name="isLastInterval">Информация об использовании последнего интервала, т.к. его нет в балковых срезах</param>
        /// <returns>Является ли план корректным</returns>
        private bool CheckObjAnalyzeState(PowerPlan plan, DateTime dt, CardUser cardUser, int idSyncZone, int idLayer, int maxDuration, out int duration, out string durationDesc, bool isLastInterval)
        {
            duration = 0;              
            durationDesc = "";

            // Only the plan's main object is loaded, and its analysed parameter is looked up on
            // that object.
            IModesTimeSlice timeSlice = _modelRepository.GetModel(TimeProvider.Current.GetSystemDate(dt), (int)TimeReference.System, idSyncZone, ValueSource.Manual, idLayer, new List<int>(new int[] { plan.MainObj }), WorkModes.Plan); //загружаю указанный в плане ОА
            _modelDataReader53500.Read(timeSlice, TimeProvider.Current.GetSystemDate(dt), idLayer, (int)TimeReference.System, (int)ValueSource.Manual, cardUser, new int[] { plan.MainObj });

            List<IGenObject> genObjects = timeSlice.GenTree.SelectMany(v => v.GetFlatList()).ToList();
            IGenObject mainGenObj = genObjects.FirstOrDefault(v => v.IdInner == plan.MainObj); //Так мы узнали текущие срезы для состояния    
                       
            IVarParam analyzedParam = mainGenObj.VarParams.FirstOrDefault(v => v.Id == plan.AnalyzeParam);
                       
            DateTime locDt = TimeConverter.SystemToLocalHqEx(dt);

            // Получаем для плана максимальную длительность (продолжительность [до срабатывания] + количество интервалов [интервал расчета] )
            int endIntervalPlan = plan.StateControlTo != null ? plan.StateControlTo.Value : plan.StateControlFrom;
            // The walk never stops before the largest span of any plan, so all plans give
            // comparable duration descriptions in the log.
            endIntervalPlan = Math.Max(endIntervalPlan, maxDuration); //выбираем максимальное в машину состояния, чтобы построить спаренные машины состояния в журнале

            // Рассчитываем индекс в массиве записей для еще не рассчитанного за текущие сутки параметра
            int intervalCount = timeSlice.GridStep != 0 ? 86400 / timeSlice.GridStep : 0; //регулярный шаг
            // The extra 1 ms moves a time that lies exactly on a boundary into the interval that
            // ends there. For example, 14:00 with 30-minute intervals gives index 27, not 28.
            var timeOfDay = locDt.AddMilliseconds(-1) - locDt.Date;

            int index = (int)(timeOfDay.TotalMinutes / ((double)1440 / intervalCount));

            object val = analyzedParam.GetValue(index);
            // The current interval must hold a value and match the plan's values before any
            // history is checked. Otherwise the duration is unknown (-1).
            if (val == null) // Нет данных для расчета для необходимого значения 
            {
                duration = -1;
                return false;
            }
            if (!CheckAnalyzeParam(analyzedParam, index, plan.AnalyzeParamValues))
            {
                duration = -1;
                return false;
            }

            // Length of one interval in minutes, the step used to move back in time.
            int deltaIndex = (int)((double)1440 / intervalCount);
            int startIdx = 0;
            // Each pass moves one interval further into the past. startIdx is the minutes from dt
            // back to the start of the hour or half-hour containing the current point.
            while (startIdx <= endIntervalPlan) //проверяем срезы в зависимости от количества интервалов из всех планов
            {
                var elapsed = TimeConverter.SystemToLocalHqEx(dt) - GetStartInterval(locDt, deltaIndex);//23:58 - 23:56
                startIdx = (int)elapsed.TotalMinutes;

                // Adds back the minute removed at midnight, so a full day measures 1440 rather
                // than 1439.
                if(isLastInterval)
                    startIdx += 1;                    

                DateTime idxDt = locDt.AddMinutes(-deltaIndex);

                //Проверка смены группы срезов по сутками выше.
                if (idxDt.Date != locDt.Date)
                {
                    #region Смена группы срезов по сутками выше
                    int idLayer_last = GetIdLayer(TimeProvider.Current.GetUtcDate(idxDt), idSyncZone);
                    timeSlice = _modelRepository.GetModel(TimeProvider.Current.GetUtcDate(idxDt), (int)TimeReference.System, idSyncZone, ValueSource.Manual, idLayer_last, new List<int>(new int[] { plan.MainObj }), WorkModes.Plan); //загружаю указанный в плане ОА
                    _modelDataReader53500.Read(timeSlice, TimeProvider.Current.GetUtcDate(idxDt), idLayer_last, (int)TimeReference.System, (int)ValueSource.Manual, cardUser, new int[] { plan.MainObj });
                    genObjects = timeSlice.GenTree.SelectMany(v => v.GetFlatList()).ToList();
                    mainGenObj = genObjects.FirstOrDefault(v => v.IdInner == plan.MainObj); //Так мы узнали текущие срезы для состояния    
                    #endregion
                }
                                    
                analyzedParam = mainGenObj.VarParams.FirstOrDefault(v => v.Id == plan.AnalyzeParam);
                locDt = idxDt;//Теперь проверяем в требуемом периоде
                timeOfDay = locDt - locDt.Date;// С новыми параметрами продолжительности периода 
                index = (int)(timeOfDay.TotalMinutes / ((double)1440 / intervalCount));
                
                // The earlier point still matches, so the state goes on further back; the loop
                // continues unless a limit below is reached.
                if (CheckAnalyzeParam(analyzedParam, index, plan.AnalyzeParamValues)) //срабатывание условия анализа энергетического плана
                {
                    #region Срабатывание условия анализа энергетического плана
                    // A plan with no upper bound passes once the state has lasted at least the
                    // common span. The text is "Более" plus the span.
                    if (plan.StateControlTo == null && startIdx >= endIntervalPlan)
                    {
                        duration = startIdx;
                        #region Если план активен не меньше максимального интервала
                        var shownSpan = TimeConverter.SystemToLocalHqEx(dt) - GetStartInterval(locDt.AddMinutes(deltaIndex), deltaIndex);//23:49 - 23:45
                        int shownMinutes = (int)shownSpan.TotalMinutes;
                        durationDesc = "Более " + ConvertToDurationDesc(shownMinutes, isLastInterval); 
                        #endregion
                        return true;
                    }

                    // The state lasted longer than the walked span, so a bounded plan fails here.
                    if (startIdx > endIntervalPlan)
                    {
                        duration = startIdx;
                        #region Если план активен больше максимального интервала
                        durationDesc = "Более " + ConvertToDurationDesc(endIntervalPlan, false);
                        #endregion
                        return false;
                    }
                    #endregion  
                }
                else //когда условие анализа не сработает, берем предыдущий индекс
                {
                    // The state began less than the plan's minimum ago, so the plan fails. The
                    // duration is still kept for the fallback choice.
                    if (startIdx < plan.StateControlFrom) //резкий просадка
                    {
                        #region Резкая просадка
                        duration = startIdx; //Для графиков, переход к другому плану произошел ранее                        
                        // Measured up to the start of the last matching interval, one step after
                        // the point that failed.
                        var shownSpan = TimeConverter.SystemToLocalHqEx(dt) - GetStartInterval(locDt.AddMinutes(deltaIndex), deltaIndex);//23:49 - 23:45 
                        int shownMinutes = (int)shownSpan.TotalMinutes;
                        durationDesc = ConvertToDurationDesc(shownMinutes, isLastInterval);
                        return false;
                        #endregion
                    }
                    else if (plan.StateControlTo == null && startIdx >= plan.StateControlFrom) // только минимальное условие. Минимальное срабатывает, а анализ - нет
                    {
                        #region Только минимальное срабатывает, а анализ  - нет
                        duration = startIdx;
                        var shownSpan = TimeConverter.SystemToLocalHqEx(dt) - GetStartInterval(locDt.AddMinutes(deltaIndex), deltaIndex);//23:49 - 23:45 
                        int shownMinutes = (int)shownSpan.TotalMinutes;
                        durationDesc = ConvertToDurationDesc(shownMinutes, isLastInterval);
                        return true;
                        #endregion
                    }
                    else if (plan.StateControlTo != null && startIdx < plan.StateControlTo && startIdx >= plan.StateControlFrom) //исходный кейс. Минимальное срабатывает, а анализ - нет
                    {
                        #region Исходный кейс. Минимальное срабатывает, а анализ  - нет
                        duration = startIdx;
                        var shownSpan = TimeConverter.SystemToLocalHqEx(dt) - GetStartInterval(locDt.AddMinutes(deltaIndex), deltaIndex);//23:49 - 23:45
                        int shownMinutes = (int)shownSpan.TotalMinutes;
                        durationDesc = ConvertToDurationDesc(shownMinutes, isLastInterval);
                        return true;
                        #endregion
                    }
                    else if (plan.StateControlTo != null && startIdx > plan.StateControlTo) // Продолжительность больше максимальной для плана
                    {
                        #region Если план активен больше максимального интервала для плана
                        duration = startIdx;
                        durationDesc = "Более " + ConvertToDurationDesc(plan.StateControlTo.Value, false);
                        return false;
                        #endregion
                    }
                    else
                    {
                        // Remaining case, a duration exactly equal to StateControlTo, fails but
                        // still reports the measured time.
                        var shownSpan = TimeConverter.SystemToLocalHqEx(dt) - GetStartInterval(locDt.AddMinutes(deltaIndex), deltaIndex); //23:49 - 23:45 
                        duration = startIdx;
                        int shownMinutes = (int)shownSpan.TotalMinutes;
                        durationDesc = ConvertToDurationDesc(shownMinutes, isLastInterval);
                        return false;
                    }
                }                
            }                      
            
            return false;
        }

        /// <summary>
        /// Получить актуальный слой
        /// </summary>
        /// <param name="dateTime">Дата и время в формате TimeReference.Utc</param>
        /// <param name="idSyncZone">Id зоны синхронизации</param>
        /// <returns>Id слоя в котором находимся</returns>
        private int GetIdLayer(DateTime dateTime, int idSyncZone)
        {
            return LayerProvider.Current.GetCurrentLayerOrLast(dateTime, idSyncZone).Id;
        }

        /// <summary>
        ///     Для конкретных случаев находит начало самого ближнего интервала       
        /// </summary>
        private DateTime GetStartInterval(DateTime targetDate, int step)
        {
            // With a 30-minute step a time in the second half of the hour rounds down to :30, e.g.
            // 14:40 gives 14:30. Any other step rounds down to the full hour, e.g. 14:40 gives
            // 14:00.
            if (step == 30 && targetDate.Minute >= 30)
                return targetDate.Date.AddHours(targetDate.Hour).AddMinutes(30);
            
            return targetDate.Date.AddHours(targetDate.Hour);
        }       

        private string ConvertToDurationDesc(int durForDesc, bool isLastInterval)
        {
            // Restores the minute removed when dt was at local midnight.
            if(isLastInterval)
                durForDesc += 1;

            if (durForDesc == 0)
                return "0мин.";

            StringBuilder sb = new StringBuilder();
            // Days, hours and minutes are shown, and zero parts are left out, e.g. 1500 minutes
            // gives "1д. 1ч. ". An exact zero gives "0мин.".
            TimeSpan span = TimeSpan.FromMinutes(durForDesc);
            if(span.TotalDays >= 1)
                sb.Append((int)span.TotalDays + "д. ");
            if(span.Hours > 0)
                sb.Append(span.Hours + "ч. ");
            if (span.Minutes > 0)
                sb.Append(span.Minutes + "мин.");

            return sb.ToString();
        }

        /// <summary>
        /// Проверка вхождения параметра в заданные значения
        /// </summary>
        /// <param name="analyzeParam">Контроллируемый параметр</param>
        /// <param name="i">Индекс</param>
        /// <param name="list">Значения из плана</param>
        private bool CheckAnalyzeParam(IVarParam analyzeParam, int i, IList<double> list)
        {
            object val = analyzeParam.GetValue(i);
            // A missing value counts as a match, so gaps in the data do not end a state while
            // walking back.
            if (val == null)
                return true;
            double valToCheck = Convert.ToDouble(val);

            // The value must equal one of the plan's values exactly as a double, with no
            // tolerance.
            if (list.Contains(valToCheck))
                return true;

            return false;
        }
    }
}
