using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.Common;

namespace Modes.DataAccess
{
    /// <summary>
    /// Версии макетов обратного хода в локальной базе.
    /// </summary>
    public class ManagerBack53500Ce : IManagerBack
    {
        private readonly Database _database;

        public ManagerBack53500Ce(Database database)
        {
            _database = database;
        }

        /// <summary>
        /// Версии за сутки dt по всем клиентам.
        /// </summary>
        public GateTaskVersion[] GetVersions(DateTime dt)
        {
            return GetCurrentBackVersionByDay(dt, null, null);
        }

        /// <summary>
        /// Версии за сутки dt для клиента clientId (null - для всех); база одного пользователя, login не отбирает.
        /// </summary>
        public GateTaskVersion[] GetCurrentBackVersionByDay(DateTime dt, string clientId, string login)
        {
            DbCommand cmd = _database.GetSqlStringCommand("select gateTask, clientId, description, version from MODES_BackVersions where julianday(dt) = julianday(@dt) and (@clientId is null or clientId = @clientId) order by clientId");
            _database.AddInParameter(cmd, "dt", DbType.DateTime, dt);
            _database.AddInParameter(cmd, "clientId", DbType.String, clientId);
            return ReadVersions(_database, cmd);
        }

        /// <summary>
        /// Строки (gateTask, clientId, description, version) как версии задач шлюза.
        /// </summary>
        internal static GateTaskVersion[] ReadVersions(Database database, DbCommand cmd)
        {
            return database.ExecuteDataSet(cmd).Tables[0].Rows.Cast<DataRow>().Select(row => new GateTaskVersion
            {
                GateTask = (GateTasks)Convert.ToInt32(row["gateTask"]),
                ClientId = row["clientId"] as string,
                Description = row["description"] as string,
                Version = Convert.ToDateTime(row["version"])
            }).ToArray();
        }
    }
}
