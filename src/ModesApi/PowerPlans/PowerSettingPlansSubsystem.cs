/*
 * Serves power-setting plans to clients and passes incoming plan values on to be filled. The
 * constructor wires the collaborators once. Read methods fetch plans from the store and resample
 * each one with the values stepper to a 15, 30 or 60 step. They then convert the plans to client
 * form. The default-plan path adds a selector that picks one plan for a moment in time.
 * SetPowerPlan shifts the request time and hands the request to the objects-values filler.
 */
using System;
using System.Collections.Generic;
using static Modes.BusinessLogic.ModesAggregateApi;
using Modes.Common;
using Modes.Common.PowerPlans;
using Modes.DataAccess;
using Renteza.Modes.Subsystem;
using Modes;
using Modes.Api;
using Modes.BusinessLogic;

namespace ModesApi.PowerPlans
{
	public class PowerSettingPlansSubsystem
	{
		private IPowerPlansStore m_powerSettingPlansStore;
		private IValuesStepper m_valuesStepper;
		private IPowerSettingPlansConverter _powerSettingPlansConverter;
		private ObjectsValuesFiller m_objectsValuesFiller;
		private IPowerPlanSelector _powerPlanSelector;
		private IInterpolatorProvider m_interpolatorProvider;

		#region констуктор

		/// <summary>
		/// One NsiStorage feeds both the interpolator provider and the filler, and the store kept
		/// in the field is the same instance the filler gets. Creation order matters: the
		/// interpolator provider must exist before ValuesStepper, and the stepper before
		/// PowerPlanDataProcessor.
		/// </summary>
		public PowerSettingPlansSubsystem()
		{
			var nsiStorage = new NsiStorage();
			var layerService = new LayerService();
			var powerSettingPlansStore = new PowerPlansStore();
			var equipmentTreeRepository = new ModesEquipmentTreeRepository();
			var modesMetadataRepository = new ModesMetadataRepository();
			var controlCenterRepository = new ControlCenterRepository();
			var modelRepository = new ModelRepository();
			var autoEditService = new AutoEditService();
			var accessRightRepository = new AccessRightRepository();
			var commonModelEditor = new CommonModelEditor();
			var modelDataReader = new ModelDataReader();

			m_interpolatorProvider = new InterpolatorProvider(nsiStorage);
			m_powerSettingPlansStore = powerSettingPlansStore;
			m_valuesStepper = new ValuesStepper(m_interpolatorProvider);
			_powerSettingPlansConverter = new PowerSettingPlansConverter(equipmentTreeRepository, modesMetadataRepository, controlCenterRepository);
			// This sets a static provider, so each new instance of this class replaces the one
			// every other user sees.
			LayerProvider.Current = new DefaultLayerProvider(layerService);
			var valuesProcessor = new ValuesProcessor(modelRepository, autoEditService);
			var valuesSaver = new ValuesSaver(accessRightRepository, commonModelEditor);
			var powerPlanDataProcessor = new PowerPlanDataProcessor(m_valuesStepper);
			m_objectsValuesFiller = new ObjectsValuesFiller(nsiStorage, powerSettingPlansStore, valuesProcessor, valuesSaver, powerPlanDataProcessor);
			_powerPlanSelector = new PowerPlanSelector(modelRepository, modelDataReader,accessRightRepository);
		}

		#endregion

		#region методы

		public IList<PowerSettingPlanClient> GetPowerSettingPlans(IList<int> idInners, int step)
		{
			// Any step other than 15, 30 or 60 throws before the store is touched; for example,
			// step 45 raises ArgumentOutOfRangeException.
			switch (step)
			{
				case 15:
				case 30:
				case 60:
					var lstResult = new List<PowerPlan>();
					// Each plan the store returns is resampled to the requested step, and the
					// whole list goes to the converter in one call.
					foreach (var powerSettingPlan in m_powerSettingPlansStore.GetPowerPlans(idInners))
					{
						lstResult.Add(m_valuesStepper.Get(powerSettingPlan, step, ModelType.Application));
					}
					return _powerSettingPlansConverter.ConvertToPSPClient(lstResult);
				default:
					throw new ArgumentOutOfRangeException("step", "Допустимые значения шага: 15, 30, 60.");
			}
		}

		public IList<PowerSettingPlanClient> GetPowerSettingPlansByIdPlan(IList<int> ids, int step)
		{
			switch (step)
			{
				case 15:
				case 30:
				case 60:
					var lstResult = new List<PowerPlan>();
					// Plans are fetched one id at a time, so an id repeated in the list is fetched
					// and resampled twice.
					foreach (var id in ids)
					{
						var powerSettingPlan = m_powerSettingPlansStore.GetPowerPlan(id);
						lstResult.Add(m_valuesStepper.Get(powerSettingPlan, step, ModelType.Application));
					}
					return _powerSettingPlansConverter.ConvertToPSPClient(lstResult);
				default:
					throw new ArgumentOutOfRangeException("step", "Допустимые значения шага: 15, 30, 60.");
			}
		}

		#region получение плана по умолчанию

		/// <summary>
		/// Получение плана по умолчанию по текущему времени.
		/// </summary>
		/// <param name="dt">Текущее время.</param>
		/// <param name="idInner">Идентификатор графика суммарного потребления.</param>
		/// <param name="step">Интервал.</param>
		/// <param name="idSyncZone">Id аытом.групп.</param>
		/// <returns>План.</returns>
		public DefaultPowerPlan GetDefaultPowerPlan(DateTime dt, int idInner, int step, int idSyncZone, int idLayer)
		{
			switch (step)
			{
				case 15:
				case 30:
				case 60:
					DefaultPowerPlan aRes = new DefaultPowerPlan() { DT = dt, Step = step };
					List<PowerPlan> lstResult = new List<PowerPlan>();
					// The store is queried with a one-element list holding only idInner.
					IList<PowerPlan> powerPlans = m_powerSettingPlansStore.GetPowerPlans(new List<int> { idInner });

					// When the store returns no plans, aRes is returned non-null with only DT and
					// Step set. When the selector finds nothing, the method returns null instead.
					if (powerPlans.Count > 0)
					{
						string strDur = "";
						bool isDef = false;
						var powerSettingPlan = _powerPlanSelector.GetDefaultPowerPlan(powerPlans, dt, idInner, idSyncZone, idLayer, out strDur, out isDef);

						if (powerSettingPlan != null)
						{
							// The optional model-type argument is left at its default,
							// ModelType.Application.
							lstResult.Add(m_valuesStepper.Get(powerSettingPlan, step));
							var lstRes = _powerSettingPlansConverter.ConvertToPSPClient(lstResult);
							// If the converter yields an empty list, aRes keeps only DT and Step,
							// and StateDuration and IsDefault stay unset.
							if(lstRes.Count > 0)
							{
								aRes.PowerPlan = lstRes[0];
								aRes.StateDuration = strDur;
								aRes.IsDefault = isDef;
							}
						}
						else
						{
							aRes = null;
						}
					}
					return aRes;
				default:
					throw new ArgumentOutOfRangeException("step", "Допустимые значения шага: 15, 30, 60.");
			}
		}

		#endregion

		public void SetPowerPlan(FillObjectsRequest request)
		{
			//Перевод переданной BUI в тайм зону Сервера
			request.DateTime = TimeConverter.SystemToLocalHqEx(request.DateTime);

			// Filling always targets ModelType.Application.
			m_objectsValuesFiller.FillValues(request, ModelType.Application);
		}

		#endregion
	}
}
