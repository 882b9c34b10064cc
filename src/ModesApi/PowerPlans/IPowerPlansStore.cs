using System.Collections.Generic;
using Modes.DataAccess;

namespace ModesApi.PowerPlans
{
	/// <summary>
	/// Интерфейс хранилища планов мощности.
	/// </summary>
	public interface IPowerPlansStore
	{
		/// <summary>
		/// Получить планы мощности по идентификаторам графиков.
		/// </summary>
		/// <param name="idInners">Идентификаторы графика.</param>
		/// <returns>Список.</returns>
		IList<Modes.Common.PowerPlan> GetPowerPlans(IList<int> idInners);

		/// <summary>
		/// Fetches a single plan by its own id, unlike GetPowerPlans which takes chart ids.
		/// </summary>
		Modes.Common.PowerPlan GetPowerPlan(int id);
	}
}
