using System;
using System.Collections.Generic;
using Modes.Common;

namespace Renteza.Modes.Subsystem
{
	/// <summary>
	/// Процессор данных.
	/// Позволяет расчитать, в соотвествии с отметками времени, данные по каждому отдельному объекту. 
	/// </summary>
	internal interface IValuesProcessor
	{
		/// <summary>
		/// Расчитать данные по графикам.
		/// </summary>
		/// <param name="dt">Отметка времени.</param>
		/// <param name="idLayer">Идентификатор слоя.</param>
		/// <param name="processingGenObjects">Объекты, которые необходимо обработать.</param>
		/// <returns>Коллекция «Дата» - «Коллекция объектов со значениями».</returns>
		IList<SavingRequest> PrepareSavingValues(DateTime dt, int? idLayer, IList<ProcessedGenObject> processingGenObjects);
	}
}
