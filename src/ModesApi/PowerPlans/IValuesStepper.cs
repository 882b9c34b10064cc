using Modes.Common;
using Modes.DataAccess;

namespace ModesApi.PowerPlans
{
	/// <summary>
	/// Resamples plan values to a new time step; the subsystem passes only 15, 30 or 60.
	/// </summary>
	public interface IValuesStepper
	{
		/// <summary>
		/// Изменение шага значений.
		/// </summary>
		/// <param name="powerSettingPlan">План мощности.</param>
		/// <param name="step">Шаг.</param>
		/// <param name="modelType">Тип образа.</param>
		/// <returns>План мощности с новым шагом.</returns>
		PowerPlan Get(PowerPlan powerSettingPlan, int step, ModelType modelType = ModelType.Application);

		/// <summary>
		/// Изменение шага значений.
		/// </summary>
		/// <param name="powerPlanObj">Объект с параметрами плана мощности.</param>
		/// <param name="step">Шаг.</param>
		/// <param name="powerPlanType">Тип графика.</param>
		/// <param name="modelType">Тип образа.</param>
		/// <returns>Объект с параметрами плана мощности с новым шагом.</returns>
		PowerPlanObj Get(PowerPlanObj powerPlanObj, int step, int powerPlanType, ModelType modelType = ModelType.Application);
	}
}
