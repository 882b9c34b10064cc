// Stand-in for the central Modes server (Modes.NetAccess.ServiceClient), part: Sync.
// See ServiceClient.cs: the stand-in answers in-process over the server database.
// IApiSynchronize: the client's background synchronization (ModesAggregateApi.Synchronizer) takes the
// server's tables for its local cache from here, whole, on every download.
using System.Data;
using System.Data.Common;
using System.Linq;
using Modes.DataAccess;

namespace Modes.NetAccess
{
    public partial class ServiceClient : IApiSynchronize
    {
        /// <summary>
        /// Переинициализация кэша клиента: сервер отдает таблицы кэша целиком при каждой загрузке
        /// (GetLocalCashTables), так что готовить к повторной загрузке ему нечего.
        /// </summary>
        public void ReloadLocalCash()
        {
        }

        public DataSet GetLocalCashTables(string[] tables)
        {
            DataSet result = new DataSet();
            foreach (string table in tables)
            {
                string name = "[" + table.Replace("]", "]]") + "]";
                DataTable rows = Db.ExecuteDataSet(Db.GetSqlStringCommand("select * from " + name + " where 0")).Tables[0];
                if (rows.Columns.Contains("value"))
                {
                    // значение читается как хранится (число или текст строкового параметра), как его читает ManagerData (+value)
                    rows.Columns["value"].DataType = typeof(object);
                    DataUtil.Fill(Db, Db.GetSqlStringCommand("select " + string.Join(", ", rows.Columns.Cast<DataColumn>()
                        .Select(n => n.ColumnName == "value" ? "+value as value" : "[" + n.ColumnName + "]")) + " from " + name), rows);
                }
                else
                {
                    rows = Db.ExecuteDataSet(Db.GetSqlStringCommand("select * from " + name)).Tables[0];
                }
                rows.TableName = table;
                rows.DataSet.Tables.Remove(rows);
                result.Tables.Add(rows);
            }
            return result;
        }

        public DataSet GetLocalCashUsers(string[] logins)
        {
            DataSet result = new DataSet();
            foreach (string login in logins)
            {
                DataTable user = SyncRows("select * from MODES_Users where lower(login) = @value", "MODES_Users", DbType.String, login.ToLower());
                result.Merge(user);
                foreach (DataRow row in user.Rows)
                {
                    foreach (string table in new[] { "MODES_UserRoles", "MODES_UserStations", "MODES_UserExcludeRoles" })
                    {
                        result.Merge(SyncRows("select * from " + table + " where idUser = @value", table, DbType.Int32, row["idUser"]));
                    }
                }
            }
            return result;
        }

        private DataTable SyncRows(string sql, string table, DbType type, object value)
        {
            DbCommand cmd = Db.GetSqlStringCommand(sql);
            Db.AddInParameter(cmd, "value", type, value);
            DataTable rows = Db.ExecuteDataSet(cmd).Tables[0];
            rows.TableName = table;
            return rows;
        }
    }
}
