using System;
using System.Collections.Generic;

namespace Renteza.Modes.Subsystem
{
	/// <summary>
	/// Процессор данных графиков.
	/// Позволяет расчитать, в соотвествии с отметками времени, данные по каждому отдельному объекту. 
	/// </summary>
	internal interface IPowerPlanDataProcessor
	{
		/// <summary>
		/// Расчитать данные по графикам.
		/// </summary>
		/// <param name="dateTime">Отметка времени.</param>
		/// <param name="processingGenObjects">Объекты, которые необходимо обработать.</param>
		/// <returns>Коллекция «Дата» - «Коллекция объектов со значениями».</returns>
		Dictionary<DateTime, IList<ProcessedGenObject>> PreparePowerPlanValues(DateTime dateTime,
		                                                                       IList<ProcessingGenObject>
		                                                                       	processingGenObjects);
	}
}
