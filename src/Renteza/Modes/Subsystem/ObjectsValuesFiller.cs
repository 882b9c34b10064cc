/*
 * Applies a stored power plan to equipment values for one day or for every day the plan covers.
 * FillValues loads the plan by the request's id and matches its objects to the plan-mode equipment
 * tree by IdInner. The data processor turns the matches into values grouped by UTC day. For each
 * day kept, the values processor builds saving requests, and the saver writes them one at a time.
 */
using ModesApi.PowerPlans;
using System;
using System.Linq;
using Modes;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;

namespace Renteza.Modes.Subsystem
{
    internal sealed class ObjectsValuesFiller
    {
        /// <summary>
        /// НСИ
        /// </summary>
        private INsiStorage m_nsiStorage;

        /// <summary>
        /// Хранилище шаблонов
        /// </summary>
        private IPowerPlansStore m_powerSettingPlansStore;

        /// <summary>
        /// Процессор параметров
        /// </summary>
        private IValuesProcessor m_valuesProcessor;

        /// <summary>
        /// Последлняя фаза сохранения
        /// </summary>
        private IValuesSaver m_valuesSaver;

        /// <summary>
        /// Обработчик данных заполнения
        /// </summary>
        private IPowerPlanDataProcessor m_powerPlanDataProcessor;

        /// <summary>
        /// Провайдер слоев
        /// </summary>
        private LayerProvider m_layerProvider;

        public ObjectsValuesFiller(
            INsiStorage nsiStorage,
            IPowerPlansStore powerSettingPlansStore,
            IValuesProcessor valuesProcessor,
            IValuesSaver valuesSaver,
            IPowerPlanDataProcessor powerPlanDataProcessor)
        {
            m_nsiStorage = nsiStorage;
            m_powerSettingPlansStore = powerSettingPlansStore;
            m_valuesProcessor = valuesProcessor;
            m_valuesSaver = valuesSaver;
            m_powerPlanDataProcessor = powerPlanDataProcessor;
            // The provider is read once here, so setting LayerProvider.Current later does not
            // affect this instance.
            m_layerProvider = LayerProvider.Current;
        }

        /// <summary>
        /// Subtracting 1 ms moves a midnight boundary into the previous day. For example, 00:00 on
        /// the 5th becomes 23:59:59.999 on the 4th, so dt is the start of the 4th.
        /// </summary>
        public void FillValues(FillObjectsRequest request, ModelType modelType)
        {
            //Далее дата - по гринвичу
            var dt = TimeProvider.Current.GetUtcDate(request.DateTime.AddMilliseconds(-1));
            var powerPlan = m_powerSettingPlansStore.GetPowerPlan(request.IdPowerPlan);

            // ToDictionary throws if two plan objects share an IdInner.
            var dctPowerPlanObjs = powerPlan.Objects.ToDictionary(n => n.IdInner);

            var genTree = m_nsiStorage.GetEquipmentTree(dt, (int)modelType, request.SyncZone, WorkModes.Plan).GenTree;

            var genDict = genTree.SelectMany(n => n.GetFlatList()).ToDictionary(n => n.IdInner);

            // Plan objects with no matching node in the tree are dropped without notice.
            var processingObjects = genTree
                .SelectMany(n => n.GetFlatList())
                .Where(n => dctPowerPlanObjs.ContainsKey(n.IdInner))
                .Select(n => new ProcessingGenObject
                    {
                        Equipment = n,
                        PowerPlanObj = dctPowerPlanObjs[n.IdInner],
                        PowerPlanType = powerPlan.Type
                    })
                    .ToList();

            // The processor gets the original request time, not the shifted day dt.
            var processedGenObjects = m_powerPlanDataProcessor.PreparePowerPlanValues(request.DateTime, processingObjects);

            var currentLayer = m_layerProvider.GetCurrentLayer(dt, request.SyncZone);
            // Only a fill over all days is refused here; a single-day fill still goes ahead under
            // that layer.
            if (currentLayer != null && currentLayer.IdTask == 2/*OU*/ && request.FillAllDates)
            {
                throw new InvalidOperationException("Нельзя заполнять на все сутки, если актуальный слой принадлежит ОУ.");
            }

            foreach (var item in processedGenObjects)
            {
                // Without FillAllDates, every day except the request's own day is skipped.
                if (!request.FillAllDates && dt != item.Key)
                {
                    continue;
                }

                int? layerId = null;
                // Only the request's own day carries the requested layer; other days pass a null
                // layer to the values processor.
                if (dt == item.Key)
                {
                    layerId = request.IdLayer;
                }

                try
                {
                    var savingRequests = m_valuesProcessor.PrepareSavingValues(item.Key, layerId, item.Value);
                    foreach (var savingRequest in savingRequests)
                    {
                        m_valuesSaver.Save(savingRequest);
                    }
                }
                catch (Exception ex)
                {
                    // The failing day is reported in local time. Saves already made for earlier
                    // days are not undone here.
                    var date = TimeProvider.Current.GetLocalDate(item.Key);
                    var strDate = date.ToString("dd.MM.yyyy");
                    var message = "С " + strDate + " не удалось применить данные: " + ex.Message;
                    throw new InvalidOperationException(message, ex);
                }
            }
        }
    }
}
