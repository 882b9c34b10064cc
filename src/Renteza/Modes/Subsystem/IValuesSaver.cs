using Modes.Common;
using Modes.DataAccess;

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
