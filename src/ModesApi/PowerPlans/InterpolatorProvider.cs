using Modes;
using Modes.BusinessLogic;
using Modes.DataAccess;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModesApi.PowerPlans
{
    /// <summary>
    /// Picks an interpolator per parameter and plan type, with overrides rebuilt when the day or
    /// the model type changes.
    /// </summary>
    internal sealed class InterpolatorProvider : IInterpolatorProvider
    {
        /// <summary>
        /// Интерполяторы
        /// </summary>
        private Dictionary<Interpolation, IInterpolator> m_interpolators;

        /// <summary>
        /// НСИ
        /// </summary>
        private INsiStorage m_nsiStorage;

        /// <summary>
        /// Зоны синхронизации для заполнения правил интерполяции параметров
        /// </summary>
        private IList<SyncZone> m_syncZones;

        /// <summary>
        /// Словарь параметров с переопределенными типами интерполяции ТП (параметр-тип ТП-тип интерполяции)
        /// </summary>
        private Dictionary<int, Dictionary<int, Interpolation>> m_paramInterpolations;

        /// <summary>
        /// Дата, на которую вычислены переопределения интерполяции
        /// </summary>
        private DateTime m_paramInterpolationsDate;

        /// <summary>
        /// Тип ПС, для которого вычислены переопределения интерполяции
        /// </summary>
        private ModelType m_paramInterpolationsModelType;

        public InterpolatorProvider(INsiStorage nsiStorage)
        {
            m_nsiStorage = nsiStorage;

            m_interpolators = new Dictionary<Interpolation, IInterpolator>();
            m_interpolators.Add(Interpolation.Linear, new LinearInterpolator());
            m_interpolators.Add(Interpolation.PiecewiseConstantOff, new PiecewiseConstantOffInterpolator());
            m_interpolators.Add(Interpolation.PiecewiseConstantOn, new PiecewiseConstantOnInterpolator());

            // Every SyncZone enum value is scanned, so a parameter seen in any zone gets rules.
            m_syncZones = Enum.GetValues(typeof(SyncZone)).Cast<SyncZone>().ToList();
            m_paramInterpolations = new Dictionary<int, Dictionary<int, Interpolation>>();
            m_paramInterpolationsDate = DateTime.MinValue;
        }

        /// <summary>
        /// Throws KeyNotFoundException when the parameter is missing from the metadata or the plan
        /// type is neither 0 nor 1.
        /// </summary>
        public IInterpolator GetInterpolator(ModelType modelType, int idParam, int powerPlanType)
        {
            FillParamsInterpolationTypes(modelType);
            var interpolationType = m_paramInterpolations[idParam][powerPlanType];
            return m_interpolators[interpolationType];
        }

        /// <summary>
        /// Only the date is reset, so the next lookup rebuilds the map while the old entries stay
        /// until then.
        /// </summary>
        public void ResetCache()
        {
            m_paramInterpolationsDate = DateTime.MinValue;
        }

        #region Приватные
        /// <summary>
        /// Заполняет словарь, где каждому параметру сопоставлен словарь, в котором по типу ТП переопределена интерполяция
        /// </summary>
        /// <param name="modelType">Тип ПС</param>
        private void FillParamsInterpolationTypes(ModelType modelType)
        {
            var date = TimeProvider.Current.UtcNowDate;
            // The cache is keyed by date and model type; another modelType rebuilds the map.
            if (date == m_paramInterpolationsDate && modelType == m_paramInterpolationsModelType)
            {
                return;
            }

            m_paramInterpolations.Clear();
            foreach (var syncZone in m_syncZones)
            {
                var metadata = m_nsiStorage.GetEquipmentMetaData(date, (int)modelType, (int)syncZone);
                var varParams = metadata.EquipmentTypes.SelectMany(n => n.VarParams);
                foreach (var param in varParams)
                {
                    // A parameter found in several zones keeps the rules from the first zone that
                    // listed it.
                    if (!m_paramInterpolations.ContainsKey(param.Id))
                    {
                        m_paramInterpolations.Add(param.Id, new Dictionary<int, Interpolation>());
                        if (param.ValueType == ModesValueType.Analog)
                        {
                            m_paramInterpolations[param.Id].Add(0, Interpolation.Linear);
                            m_paramInterpolations[param.Id].Add(1, Interpolation.Linear);
                        }
                        else
                        {
                            /* Для отключенного оборудования (0) будет квант назад - прямоугольник - int', для включенного (1) - quant forward - прямоугольник + int' */
                            m_paramInterpolations[param.Id].Add(0, Interpolation.PiecewiseConstantOff); // Модес2: типы интерполяции для дискретов: ID=1 [Выкл]/ID=2 [Вкл]
                            m_paramInterpolations[param.Id].Add(1, Interpolation.PiecewiseConstantOn); // Модес2: типы интерполяции для дискретов: ID=1 [Выкл]/ID=2 [Вкл]
                        }
                    }
                }
            }
            // The date is stored only after all zones load, so a failed metadata read leaves the
            // next call to rebuild.
            m_paramInterpolationsModelType = modelType;
            m_paramInterpolationsDate = date;
        }
        #endregion
    }
}
