/*
 * Reads and writes parameter values in MODES_VarVal and logs every write or delete into
 * [dbo.MODES_VarValHistory]. GetHistory later reads from that log the entries flagged for history.
 * GetActualDataForObjects returns one day's values with changes accepted. A caller then edits,
 * adds or deletes rows, or sets action, and passes the set to Update, which turns each changed row
 * into a write or delete plus one log row. Comments are kept in MODES_Comments, keyed by object,
 * parameter, date and layer without a point. ProceedCommandToDpc only inserts a row into
 * MODES_DpcCommands.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.BusinessLogic;

namespace Modes.DataAccess
{
    /// <summary>
    /// Значения параметров в базе данных: MODES_VarVal (значение точки по слою), журнал изменений
    /// [dbo.MODES_VarValHistory] (по нему идут история значений и синхронизация кэша) и комментарии.
    /// </summary>
    public class ManagerData : IManagerData
    {
        /// <summary>
        /// action строки значений: запись значения.
        /// </summary>
        public const int ActionSet = 0;

        /// <summary>
        /// action строки значений: удаление значения точки.
        /// </summary>
        public const int ActionDelete = 1;

        /// <summary>
        /// Shared by every method. Each command is executed on its own with no transaction spanning
        /// several commands.
        /// </summary>
        private readonly Database _database;
        private readonly ModelType _modelType;

        public ManagerData(Database database, ModelType modelType)
        {
            _database = database;
            _modelType = modelType;
        }

        /// <summary>
        /// Значения объектов за сутки dt по всем слоям (idTask != 0 - только слоям задачи).
        /// objInners/idParams null - без отбора.
        /// </summary>
        public DataDataSet GetActualDataForObjects(IList<int> objInners, DateTime dt, int sourceType = 0, int idTask = 0, IList<int> idParams = null)
        {
            DataDataSet ds = new DataDataSet();
            // +v.value: значение читается как хранится (число или текст строкового параметра), а не по типу столбца
            string sql = "select v.idObject, v.idParam, v.dt, v.point, v.idLayer, v.idSource, +v.value as value, v.user, v.dtWrite, 0 as action from MODES_VarVal v where v.dt = @dt";
            // idTask 0 means all layers; any other id keeps only layers whose MODES_Layers row
            // names that task.
            if (idTask != 0)
            {
                sql += " and v.idLayer in (select id from [dbo.MODES_Layers] where idTask = @idTask)";
            }
            // Only AllWithoutAdditional adds a source filter. Any other sourceType, including the
            // default 0, returns rows of every source.
            if (sourceType == (int)ValueSource.AllWithoutAdditional)
            {
                sql += " and v.idSource <> @additional";
            }
            DbCommand cmd = _database.GetSqlStringCommand(sql);
            // Every date in this class passes through DataUtil.Plain before binding, so dates
            // written and dates searched go through the same conversion.
            _database.AddInParameter(cmd, "dt", DbType.DateTime, DataUtil.Plain(dt));
            // @idTask and @additional are bound on every call, even when the SQL built above does
            // not reference them.
            _database.AddInParameter(cmd, "idTask", DbType.Int32, idTask);
            _database.AddInParameter(cmd, "additional", DbType.Int32, (int)ValueSource.Additional);
            DataUtil.Fill(_database, cmd, ds.MODES_VarVal);

            // Object and parameter filters run in memory after the whole day is loaded. null skips
            // a filter, while an empty list removes every row. Example: objInners [5, 9] with
            // idParams null keeps rows of objects 5 and 9 for any parameter and drops a row of
            // object 7.
            HashSet<int> objects = objInners == null ? null : new HashSet<int>(objInners);
            HashSet<int> pars = idParams == null ? null : new HashSet<int>(idParams);
            // ToList takes a snapshot of the rows first, because removing rows while enumerating
            // the table itself would break the enumeration.
            foreach (DataDataSet.MODES_VarValRow row in ds.MODES_VarVal.ToList())
            {
                if ((objects != null && !objects.Contains(row.idObject)) || (pars != null && !pars.Contains(row.idParam)))
                {
                    ds.MODES_VarVal.Rows.Remove(row);
                }
            }
            // Accepting changes leaves every row Unchanged. Passing this set to Update unedited
            // therefore writes nothing; only rows the caller later adds, edits or deletes are
            // saved.
            ds.AcceptChanges();
            return ds;
        }

        /// <summary>
        /// Записывает добавленные и измененные строки (action = ActionDelete или удаленная строка -
        /// удаление значения точки) и отмечает каждое изменение в журнале.
        /// writeInHistory - изменение видно в истории значений (GetHistory); синхронизация читает журнал целиком.
        /// </summary>
        public void Update(DataDataSet data, int userId, bool writeInHistory, bool overrideAuthRoles)
        {
            // One timestamp per call, so every value row and log row written together carry the
            // same dtWrite.
            DateTime now = DataUtil.Plain(DateTime.UtcNow);
            // Row states are not accepted afterwards. A failure stops the loop with the earlier
            // rows already written, and calling again with the same set writes those rows again.
            foreach (DataDataSet.MODES_VarValRow row in data.MODES_VarVal.Rows)
            {
                DataRowVersion version;
                bool delete;
                // The row state chooses both the operation and the row version to read. A Deleted
                // row only exposes Original values; reading Current on it would throw.
                switch (row.RowState)
                {
                    case DataRowState.Deleted:
                        version = DataRowVersion.Original;
                        delete = true;
                        break;
                    // An Added or Modified row can still request a delete by setting action to
                    // ActionDelete. A DBNull action means a write.
                    case DataRowState.Added:
                    case DataRowState.Modified:
                        version = DataRowVersion.Current;
                        delete = !row.IsNull("action") && (int)row["action"] == ActionDelete;
                        break;
                    // Unchanged and Detached rows are skipped. A row that was added and then
                    // deleted before this call is Detached, so it never reaches the database.
                    default:
                        continue;
                }

                // The delete removes one point of one layer, matched by object, parameter, date,
                // point and layer. The write uses insert or replace, so a row that conflicts with
                // the table's unique keys is replaced instead of failing.
                DbCommand cmd = _database.GetSqlStringCommand(delete
                    ? "delete from MODES_VarVal where idObject = @idObject and idParam = @idParam and dt = @dt and point = @point and idLayer = @idLayer"
                    : "insert or replace into MODES_VarVal (idObject, idParam, dt, point, idLayer, idSource, value, user, dtWrite) values (@idObject, @idParam, @dt, @point, @idLayer, @idSource, @value, @user, @dtWrite)");
                // The helper binds the same nine parameters for both statements; the delete text
                // uses only five of them.
                AddValueParameters(cmd, row, version, userId, now);
                _database.ExecuteNonQuery(cmd);

                // One log row is written for every processed row, deletes included, and action
                // records which operation ran. writeInHistory only sets inHistory, which
                // GetHistory filters on.
                cmd = _database.GetSqlStringCommand("insert into [dbo.MODES_VarValHistory] (idObject, idParam, dt, point, idLayer, idSource, value, user, dtWrite, action, comment, inHistory) " +
                    "values (@idObject, @idParam, @dt, @point, @idLayer, @idSource, @value, @user, @dtWrite, @action, @comment, @inHistory)");
                AddValueParameters(cmd, row, version, userId, now);
                _database.AddInParameter(cmd, "action", DbType.Int32, delete ? ActionDelete : ActionSet);
                // The comment is read from the same row version as the values, so a deleted row
                // logs its original comment.
                _database.AddInParameter(cmd, "comment", DbType.String, row["comment", version]);
                _database.AddInParameter(cmd, "inHistory", DbType.Boolean, writeInHistory);
                _database.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Reads the key and value columns from the chosen row version. user and dtWrite come from
        /// the caller, not from the row.
        /// </summary>
        private void AddValueParameters(DbCommand cmd, DataRow row, DataRowVersion version, int userId, DateTime now)
        {
            _database.AddInParameter(cmd, "idObject", DbType.Int32, row["idObject", version]);
            _database.AddInParameter(cmd, "idParam", DbType.Int32, row["idParam", version]);
            _database.AddInParameter(cmd, "dt", DbType.DateTime, DataUtil.Plain((DateTime)row["dt", version]));
            _database.AddInParameter(cmd, "point", DbType.Int32, row["point", version]);
            _database.AddInParameter(cmd, "idLayer", DbType.Int32, row["idLayer", version]);
            _database.AddInParameter(cmd, "idSource", DbType.Int32, row["idSource", version]);
            // The parameter type follows the runtime type of the value: a string binds as String,
            // and anything else, DBNull included, binds as Double. Example: "on" goes in as text,
            // 42.0 as a number, and DBNull as a null Double.
            _database.AddInParameter(cmd, "value", row["value", version] is string ? DbType.String : DbType.Double, row["value", version]);
            _database.AddInParameter(cmd, "user", DbType.Int32, userId);
            _database.AddInParameter(cmd, "dtWrite", DbType.DateTime, now);
        }

        public void SetComment(int objInner, int idPar, DateTime dt, int idLayer, string comment, int userId)
        {
            // insert or replace: when the table's keys match an existing comment for this object,
            // parameter, date and layer, the text, author and time are replaced.
            DbCommand cmd = _database.GetSqlStringCommand("insert or replace into MODES_Comments (idObject, idParam, dt, idLayer, comment, user, dtWrite) values (@idObject, @idParam, @dt, @idLayer, @comment, @user, @dtWrite)");
            _database.AddInParameter(cmd, "idObject", DbType.Int32, objInner);
            _database.AddInParameter(cmd, "idParam", DbType.Int32, idPar);
            _database.AddInParameter(cmd, "dt", DbType.DateTime, DataUtil.Plain(dt));
            _database.AddInParameter(cmd, "idLayer", DbType.Int32, idLayer);
            _database.AddInParameter(cmd, "comment", DbType.String, comment);
            _database.AddInParameter(cmd, "user", DbType.Int32, userId);
            _database.AddInParameter(cmd, "dtWrite", DbType.DateTime, DataUtil.Plain(DateTime.UtcNow));
            _database.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Комментарий; null - нет комментария.
        /// </summary>
        public CommentInfo GetComment(int objInner, int idPar, DateTime dt, int idLayer)
        {
            DbCommand cmd = _database.GetSqlStringCommand("select comment, user, dtWrite from MODES_Comments where idObject = @idObject and idParam = @idParam and dt = @dt and idLayer = @idLayer");
            _database.AddInParameter(cmd, "idObject", DbType.Int32, objInner);
            _database.AddInParameter(cmd, "idParam", DbType.Int32, idPar);
            _database.AddInParameter(cmd, "dt", DbType.DateTime, DataUtil.Plain(dt));
            _database.AddInParameter(cmd, "idLayer", DbType.Int32, idLayer);
            DataTable table = _database.ExecuteDataSet(cmd).Tables[0];
            // No matching row gives null. If several rows match, only the first one returned is
            // used.
            if (table.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = table.Rows[0];
            // Null columns fall back to null, 0 and DateTime.MinValue, so here a missing author
            // looks the same as user 0.
            return new CommentInfo
            {
                Comment = row.IsNull("comment") ? null : (string)row["comment"],
                UserId = row.IsNull("user") ? 0 : Convert.ToInt32(row["user"]),
                DtWrite = row.IsNull("dtWrite") ? DateTime.MinValue : Convert.ToDateTime(row["dtWrite"])
            };
        }

        /// <summary>
        /// История значений параметра объекта за сутки, в порядке записи.
        /// </summary>
        public DataDataSet GetHistory(int objInner, int idPar, DateTime dt)
        {
            DataDataSet ds = new DataDataSet();
            // Returns only log rows written with writeInHistory = true, for every layer of that
            // day, ordered by write time and then point. Each row's action shows whether it was a
            // write or a delete.
            DbCommand cmd = _database.GetSqlStringCommand("select idObject, idParam, dt, point, idLayer, idSource, value, user, dtWrite, action, comment from [dbo.MODES_VarValHistory] " +
                "where idObject = @idObject and idParam = @idParam and dt = @dt and inHistory = 1 order by dtWrite, point");
            _database.AddInParameter(cmd, "idObject", DbType.Int32, objInner);
            _database.AddInParameter(cmd, "idParam", DbType.Int32, idPar);
            _database.AddInParameter(cmd, "dt", DbType.DateTime, DataUtil.Plain(dt));
            DataUtil.Fill(_database, cmd, ds.MODES_VarVal);
            return ds;
        }

        /// <summary>
        /// Передача команды (значения параметра) в ДПЦ.
        /// </summary>
        public void ProceedCommandToDpc(int idInnerObject, int idParam, int? value, int idLayerBefore, DateTime dt, int idSimulationType, bool isOverride)
        {
            // Команда ставится в очередь команд ДПЦ хранилища.
            DbCommand cmd = _database.GetSqlStringCommand("insert into MODES_DpcCommands ([inner], idParam, value, idLayerBefore, dt, idSimulationType, isOverride, dtWrite) " +
                "values (@inner, @idParam, @value, @idLayerBefore, @dt, @idSimulationType, @isOverride, @dtWrite)");
            _database.AddInParameter(cmd, "inner", DbType.Int32, idInnerObject);
            _database.AddInParameter(cmd, "idParam", DbType.Int32, idParam);
            // value is nullable and bound as Int32, so the command can carry no value.
            _database.AddInParameter(cmd, "value", DbType.Int32, value);
            _database.AddInParameter(cmd, "idLayerBefore", DbType.Int32, idLayerBefore);
            _database.AddInParameter(cmd, "dt", DbType.DateTime, DataUtil.Plain(dt));
            _database.AddInParameter(cmd, "idSimulationType", DbType.Int32, idSimulationType);
            _database.AddInParameter(cmd, "isOverride", DbType.Boolean, isOverride);
            // The queue entry is stamped with the current UTC time through the same DataUtil.Plain
            // conversion used for dt.
            _database.AddInParameter(cmd, "dtWrite", DbType.DateTime, DataUtil.Plain(DateTime.UtcNow));
            _database.ExecuteNonQuery(cmd);
        }
    }
}
