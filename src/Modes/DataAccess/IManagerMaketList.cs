/*
 * Declares how makets move through MaketListDataSet: headers by uid or date range, full makets
 * with or without values, and saving changed makets with a list of deleted uids and an author.
 */
using System;

namespace Modes.DataAccess
{
    /// <summary>
    /// Список макетов.
    /// </summary>
    public interface IManagerMaketList
    {
        MaketListDataSet GetMaketHeaders(params Guid[] makets);

        MaketListDataSet GetMaketHeaders(DateTime dtFrom, DateTime dtTo);

        MaketListDataSet GetMakets(Guid[] makets, bool withData);

        void UpdateMakets(MaketListDataSet makets, Guid[] deletedMakets, string author);
    }
}
