using Modes;
using Modes.BusinessLogic;
using Modes.Common;
using ModesApi.PowerPlans;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renteza.Modes.Subsystem
{
    /// <summary>
    /// Converts plan values into per-day dictionaries of interval number to value.
    /// </summary>
    internal sealed class PowerPlanDataProcessor : IPowerPlanDataProcessor
    {
        /// <summary>
        /// Интерполятор данных
        /// </summary>
        private IValuesStepper m_valuesStepper;

        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="valuesStepper"></param>
        public PowerPlanDataProcessor(IValuesStepper valuesStepper)
        {
            m_valuesStepper = valuesStepper;
        }

        /// <summary>
        /// Подготовка данных под сохранение в результирующий шаблон.
        /// </summary>
        /// <param name="dateTime">Начиная с даты-времении (по гринвичу)</param>
        /// <param name="processingGenObjects">Обрабатываемые объекты</param>
        /// <returns></returns>
        public Dictionary<DateTime, IList<ProcessedGenObject>> PreparePowerPlanValues(DateTime dateTime, IList<ProcessingGenObject> processingGenObjects)
        {
            Dictionary<DateTime, IList<ProcessedGenObject>> result = new Dictionary<DateTime, IList<ProcessedGenObject>>();
            //Костыль на изменение алгоритма подготовки значений
            int gridStep = 0;
            // With an empty list the grid step stays 0 and the result is empty.
            if (processingGenObjects.Count > 0)
            {
                // The first object's grid step is used for all objects.
                gridStep = processingGenObjects[0].Equipment.TimeSlice.GridStep;
            }
            // The start moves back one grid step so the step before the requested time is
            // included.
            dateTime = dateTime.AddSeconds(-gridStep);
            foreach (var processingGenObject in processingGenObjects)
            {
                var dtDictionary = PreparePowerSettingValues(dateTime, gridStep, processingGenObject);
                foreach (var timeSliceValues in dtDictionary)
                {
                    if (!result.ContainsKey(timeSliceValues.Key))
                    {
                        result.Add(timeSliceValues.Key, new List<ProcessedGenObject>());
                    }
                    result[timeSliceValues.Key].Add(timeSliceValues.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Подготовка значений объекта выравниванием по сетке
        /// </summary>
        /// <param name="startDt">Начиная с даты-времении (по гринвичу)</param>
        /// <param name="gridStep">Шаг сетки</param>
        /// <param name="processingGenObject">Описание подготавливаемого объекта</param>
        /// <returns></returns>
        private Dictionary<DateTime, ProcessedGenObject> PreparePowerSettingValues(
            DateTime startDt,
            int gridStep,
            ProcessingGenObject processingGenObject)
        {
            Dictionary<DateTime, ProcessedGenObject> result = new Dictionary<DateTime, ProcessedGenObject>();

            //заполняем поминутно
            //заполняем с запасом, чтобы потом отсечь сетку
            var steppedPowerPlanObj = this.m_valuesStepper.Get(processingGenObject.PowerPlanObj, 1, processingGenObject.PowerPlanType);
            var paramDict = processingGenObject.Equipment.AllVarParams.ToDictionary(n => n.Id);

            foreach (var param in steppedPowerPlanObj.Params)
            {
                // Throws if the plan has a parameter the equipment lacks; Step is in seconds, as
                // GetPossiblePoints uses it.
                int paramStep = paramDict[param.Id].Step;
                var maxTime = param.Values.Max(n => n.Time);
                DateTime endDt = startDt.AddMinutes(maxTime);
                var possiblePoints = GetPossiblePoints(startDt, endDt, paramStep);
                var lastPossiblePoint = possiblePoints.Max();
                IList<PowerPlanObjParamValue> values;

                // When the last grid point falls past the data end, the final value is repeated
                // there.
                if (lastPossiblePoint > endDt)
                {
                    var lastVal = param.Values.First(n => n.Time == maxTime);
                    int finalPointTime = (int)(lastPossiblePoint - startDt).TotalMinutes;
                    values = new List<PowerPlanObjParamValue>(param.Values);
                    values.Add(new PowerPlanObjParamValue { Time = finalPointTime, Value = lastVal.Value });
                }
                else
                {
                    values = new List<PowerPlanObjParamValue>(param.Values);
                }

                foreach (var value in values.OrderBy(n => n.Time))
                {
                    var date = startDt.AddMinutes(value.Time);
                    if (possiblePoints.Contains(date))
                    {
                        // Values group by the system-time day of each point, not by startDt's day.
                        var dbDate = TimeProvider.Current.GetUtcDate(date);
                        if (!result.ContainsKey(dbDate))
                        {
                            result.Add(dbDate, new ProcessedGenObject { Equipment = processingGenObject.Equipment, Params = new Dictionary<int, ProcessedGenObjectParam>() });
                        }
                        if (!result[dbDate].Params.ContainsKey(param.Id))
                        {
                            var obj = new ProcessedGenObjectParam { Id = param.Id, Values = new Dictionary<int, double>() };
                            result[dbDate].Params.Add(param.Id, obj);
                        }
                        var intervalNumber = this.GetIntervalNumber(date, gridStep);
                        // Add throws if two values fall into the same interval of one day.
                        result[dbDate].Params[param.Id].Values.Add(intervalNumber, value.Value);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Метод возвращает если номер интервала в списке доступных моментов времени.
        /// </summary>
        /// <param name="dt">Момент времени, для которого необходимо определить номер интервала.</param>
        /// <param name="gridStep">Шаг, кратный которому отдаются данные на клиент.</param>
        /// <returns></returns>
        private int GetIntervalNumber(DateTime dt, int gridStep)
        {
            // Seconds since midnight divided by the step; for example 01:30 with a 1800 s step
            // gives interval 3.
            int intervalNumber = (int)(dt.TimeOfDay.TotalSeconds / gridStep);
            return intervalNumber;
        }

        /// <summary>
        /// Метод возвращает список доступных моментов времени в рамках указанного периода.
        /// </summary>
        /// <param name="startDt">Дата-время, начиная с которой необходимо определить список доступных моментов времени.</param>
        /// <param name="endDt">Дата-время, начиная по которую необходимо определить список доступных моментов времени.</param>
        /// <param name="step">Шаг, кратный которому отдаются данные на клиент.</param>
        /// <returns></returns>
        private HashSet<DateTime> GetPossiblePoints(DateTime startDt, DateTime endDt, int step)
        {
            DateTime curDt = startDt.Date;
            DateTime possiblePoint = curDt;
            // Grid points start from midnight of startDt, so they stay aligned to the day.
            while (possiblePoint < startDt)
            {
                possiblePoint = possiblePoint.AddSeconds(step);
                continue;
            }
            HashSet<DateTime> result = new HashSet<DateTime>();
            do
            {
                result.Add(possiblePoint);
                possiblePoint = possiblePoint.AddSeconds(step);
                continue;
            }
            while (possiblePoint <= endDt);

            // An endDt off the grid adds the next point after it.
            if (!result.Contains(endDt))
            {
                result.Add(possiblePoint);
            }

            return result;
        }
    }
}
