using Modes.Common;
using Modes.Common.Events;
using Modes.DataAccess;
using Modes.DataAccess.Generators;

namespace Renteza.Modes.Subsystem
{
	/// <summary>
	/// Сохраняет значения в БД.
	/// </summary>
	internal interface IValuesSaver
	{
		/// <summary>
		/// Сохранить значения.
		/// </summary>
		void Save(SavingRequest request);
	}
}
