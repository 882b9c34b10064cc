using System;

namespace Modes.DataAccess
{
    /// <summary>
    /// Список макетов.
    /// </summary>
    public interface IManagerMaketList
    {
        MaketListDataSet GetMaketHeaders(params Guid[] makets);

        void UpdateMakets(MaketListDataSet makets, Guid[] deletedMakets, string author);
    }
}
