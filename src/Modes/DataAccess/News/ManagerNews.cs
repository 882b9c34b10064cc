/*
 * Reads per-user news from a MODES_News table through an Enterprise Library Database.
 * GetNewsByUser returns the user's news text in a date window, ordered by date.
 * GetNewsVersionsByLogin returns the date of the latest news item for one client.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.Common;

namespace Modes.DataAccess.News
{
    /// <summary>
    /// Новости в базе данных.
    /// </summary>
    public class ManagerNews
    {
        private readonly bool _isLocal;
        private readonly Database _database;

        public ManagerNews(bool isLocal, Database database)
        {
            _isLocal = isLocal;
            _database = database;
        }

        /// <summary>
        /// Новости пользователя с dtFrom по dtTo (без dtTo - все, начиная с dtFrom).
        /// </summary>
        public Modes.Common.News[] GetNewsByUser(string login, DateTime dtFrom, DateTime? dtTo)
        {
            // julianday turns both sides into Julian day numbers, so dates are compared as points
            // in time regardless of how they are stored. If @dtTo is null, the range has no upper
            // bound. Both ends of the range are inclusive.
            DbCommand cmd = _database.GetSqlStringCommand("select dt, text from MODES_News where login = @login and julianday(dt) >= julianday(@dtFrom) and (@dtTo is null or julianday(dt) <= julianday(@dtTo)) order by dt");
            _database.AddInParameter(cmd, "login", DbType.String, login);
            _database.AddInParameter(cmd, "dtFrom", DbType.DateTime, dtFrom);
            _database.AddInParameter(cmd, "dtTo", DbType.DateTime, dtTo);
            // If the text cell is DBNull, the as cast gives null text. If no rows match, the
            // method returns an empty array.
            return _database.ExecuteDataSet(cmd).Tables[0].Rows.Cast<DataRow>()
                .Select(row => new Modes.Common.News { Date = Convert.ToDateTime(row["dt"]), Text = row["text"] as string }).ToArray();
        }

        /// <summary>
        /// Последняя версия (дата) новостей пользователя для клиента clientId.
        /// </summary>
        public NewsVersion[] GetNewsVersionsByLogin(string login, string clientId)
        {
            // The filter fixes clientId, so grouping by it produces at most one row, whose version
            // is that client's latest dt.
            DbCommand cmd = _database.GetSqlStringCommand("select clientId, max(dt) as version from MODES_News where login = @login and clientId = @clientId group by clientId");
            _database.AddInParameter(cmd, "login", DbType.String, login);
            _database.AddInParameter(cmd, "clientId", DbType.String, clientId);
            // The method returns a single-element array when the user has news for the client and
            // an empty array when there is none.
            return _database.ExecuteDataSet(cmd).Tables[0].Rows.Cast<DataRow>()
                .Select(row => new NewsVersion { ClientId = row["clientId"] as string, Version = Convert.ToDateTime(row["version"]) }).ToArray();
        }
    }
}
