/*
 * Reads and writes makets in three tables (headers, composition objects and point values) through
 * the Enterprise Library Database. Header queries filter on the kind column, which comes from the
 * model type, so autonomous-work makets and 53500 makets stay apart. GetMakets and GetMaketForSync
 * load headers first and then call FillContent for each header found, so content is fetched only
 * for makets of this kind. UpdateMakets walks a MaketListDataSet by row state and writes headers,
 * then objects, then values, and finally removes whole makets through DeleteMaket. Each header
 * insert, header update and gate answer stamps dtChanged, and GetMaketForSync later filters on
 * that column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Modes.DataAccess
{
    /// <summary>
    /// Список макетов в базе данных: MODES_Makets (заголовки), MODES_MaketObjects (состав),
    /// MODES_MaketValues (значения). Макеты автономной работы (ModelImport, OfflineModel) лежат
    /// в тех же таблицах с kind = 1, макеты 53500 - с kind = 0.
    /// Идентификаторы макетов передаются в запросы строкой.
    /// </summary>
    public class ManagerMaketList : IManagerMaketList
    {
        /// <summary>
        /// Shared column list for every header select and for the insert. The insert's values list
        /// and the parameters in UpdateMakets must use the same names. kind and dtChanged are
        /// appended separately because the selects never return them.
        /// </summary>
        private const string HeaderColumns = "mrid, dtTarget, idArea, idTask, idLayer, state, sender, comment, MPPMReply, MPPMComment, dtCreated, dtReceived, dtSent";

        private readonly Database _database;
        private readonly ModelType _modelType;
        private readonly string _login;

        /// <summary>
        /// modelType fixes the kind used by every header query of this instance.
        /// </summary>
        public ManagerMaketList(Database database, ModelType modelType, string login)
        {
            _database = database;
            _modelType = modelType;
            _login = login;
        }

        /// <summary>
        /// Вид макетов модели: 1 - макеты автономной работы, 0 - макеты 53500.
        /// </summary>
        private int Kind
        {
            // Example: an OfflineModel instance reads and writes only header rows with kind 1, and
            // every other model type uses kind 0.
            get { return _modelType == ModelType.ModelImport || _modelType == ModelType.OfflineModel ? 1 : 0; }
        }

        // Состояние макета хранится числом: папка + 10 * категория обработки.
        public static StatePosted ConvertMaketStateToStatePosted(int state)
        {
            // The folder is the remainder by 10: a stored state of 23 gives folder 3, and the next
            // method gives processing category 2.
            return (StatePosted)(state % 10);
        }

        public static StateProceed ConvertMaketStateToStateProceed(int state)
        {
            // Integer division drops the folder digit, so 23 / 10 = 2.
            return (StateProceed)(state / 10);
        }

        public static int ConvertMaketStateToInt(StatePosted statePosted, StateProceed stateProceed)
        {
            // Inverse of the two methods above: folder 3 and category 2 give 3 + 20 = 23. The
            // round trip holds only while the folder value stays within 0..9, since a larger one
            // would carry into the category digit.
            return (int)statePosted + 10 * (int)stateProceed;
        }

        public MaketListDataSet GetMaketHeaders(params Guid[] makets)
        {
            MaketListDataSet ds = new MaketListDataSet();
            // Runs one query per requested id. An id without a header of this kind adds no row,
            // and an empty array yields an empty dataset.
            foreach (Guid mrid in makets)
            {
                DbCommand cmd = _database.GetSqlStringCommand("select " + HeaderColumns + " from MODES_Makets where mrid = @mrid and kind = @kind");
                _database.AddInParameter(cmd, "mrid", DbType.String, mrid.ToString());
                _database.AddInParameter(cmd, "kind", DbType.Int32, Kind);
                DataUtil.Fill(_database, cmd, ds.MODES_Makets);
            }
            return ds;
        }

        /// <summary>
        /// Заголовки макетов, сформированных в интервале [dtFrom, dtTo].
        /// </summary>
        public MaketListDataSet GetMaketHeaders(DateTime dtFrom, DateTime dtTo)
        {
            MaketListDataSet ds = new MaketListDataSet();
            // Both bounds are inclusive, and results are sorted by dtCreated, oldest first.
            DbCommand cmd = _database.GetSqlStringCommand("select " + HeaderColumns + " from MODES_Makets where kind = @kind and dtCreated >= @dtFrom and dtCreated <= @dtTo order by dtCreated");
            _database.AddInParameter(cmd, "kind", DbType.Int32, Kind);
            _database.AddInParameter(cmd, "dtFrom", DbType.DateTime, DataUtil.Plain(dtFrom));
            _database.AddInParameter(cmd, "dtTo", DbType.DateTime, DataUtil.Plain(dtTo));
            DataUtil.Fill(_database, cmd, ds.MODES_Makets);
            return ds;
        }

        /// <summary>
        /// Макеты с составом объектов и (withData) значениями.
        /// </summary>
        public MaketListDataSet GetMakets(Guid[] makets, bool withData)
        {
            // Headers are loaded first, so FillContent runs only for makets actually found under
            // this kind. Missing ids are simply absent from the result.
            MaketListDataSet ds = GetMaketHeaders(makets);
            foreach (MaketListDataSet.MODES_MaketsRow maket in ds.MODES_Makets)
            {
                FillContent(ds, maket.mrid, withData);
            }
            return ds;
        }

        private void FillContent(MaketListDataSet ds, Guid mrid, bool withData)
        {
            // Content rows carry no kind, so this method relies on its callers having already
            // found the header under the current kind. Objects come back ordered by idObject.
            DbCommand cmd = _database.GetSqlStringCommand("select maketMrid, idObject, infrangible, idLayerAccept from MODES_MaketObjects where maketMrid = @mrid order by idObject");
            _database.AddInParameter(cmd, "mrid", DbType.String, mrid.ToString());
            DataUtil.Fill(_database, cmd, ds.MODES_MaketObjects);
            // Without withData the values table stays empty. Acceptance in ManagerModel asks for
            // values, while the membership and rights lookups there do not.
            if (withData)
            {
                // Sorting by object, parameter and point returns each parameter's points in point
                // order.
                cmd = _database.GetSqlStringCommand("select maketMrid, idObject, idParam, point, idSource, value, oldValue, oldSource from MODES_MaketValues where maketMrid = @mrid order by idObject, idParam, point");
                _database.AddInParameter(cmd, "mrid", DbType.String, mrid.ToString());
                DataUtil.Fill(_database, cmd, ds.MODES_MaketValues);
            }
        }

        /// <summary>
        /// Записывает добавленные, измененные и удаленные строки макетов и удаляет макеты deletedMakets.
        /// </summary>
        public void UpdateMakets(MaketListDataSet makets, Guid[] deletedMakets, string author)
        {
            // One timestamp is taken for the whole call, so every header written in this batch
            // gets the same dtChanged.
            DateTime now = DataUtil.Plain(DateTime.UtcNow);
            // A null dataset skips all row writes, but deletedMakets are still processed below.
            if (makets != null)
            {
                // Headers are written before the objects and values of the same dataset.
                foreach (MaketListDataSet.MODES_MaketsRow row in makets.MODES_Makets.Rows)
                {
                    DbCommand cmd;
                    switch (row.RowState)
                    {
                        case DataRowState.Added:
                            // Added headers use insert-or-replace, so an existing row that
                            // conflicts on a unique key is replaced by the new one.
                            cmd = _database.GetSqlStringCommand("insert or replace into MODES_Makets (" + HeaderColumns + ", kind, dtChanged) values " +
                                "(@mrid, @dtTarget, @idArea, @idTask, @idLayer, @state, @sender, @comment, @MPPMReply, @MPPMComment, @dtCreated, @dtReceived, @dtSent, @kind, @dtChanged)");
                            break;
                        case DataRowState.Modified:
                            // Modified headers are matched by mrid and kind. A row stored under
                            // the other kind is left unchanged and no error is raised.
                            cmd = _database.GetSqlStringCommand("update MODES_Makets set dtTarget = @dtTarget, idArea = @idArea, idTask = @idTask, idLayer = @idLayer, state = @state, " +
                                "sender = @sender, comment = @comment, MPPMReply = @MPPMReply, MPPMComment = @MPPMComment, dtCreated = @dtCreated, dtReceived = @dtReceived, " +
                                "dtSent = @dtSent, dtChanged = @dtChanged where mrid = @mrid and kind = @kind");
                            break;
                        case DataRowState.Deleted:
                            // A deleted row's current values can no longer be read, so its id is
                            // taken from the Original version. The whole maket, with its objects
                            // and values, is then removed.
                            DeleteMaket((Guid)row["mrid", DataRowVersion.Original]);
                            continue;
                        default:
                            // Unchanged and detached rows write nothing.
                            continue;
                    }
                    // Both statements use every parameter below, so a column added to one must
                    // also be added to the other and to HeaderColumns.
                    _database.AddInParameter(cmd, "mrid", DbType.String, row.mrid.ToString());
                    _database.AddInParameter(cmd, "dtTarget", DbType.DateTime, DataUtil.Plain(row.dtTarget));
                    _database.AddInParameter(cmd, "idArea", DbType.Int32, row.idArea);
                    _database.AddInParameter(cmd, "idTask", DbType.Int32, row.idTask);
                    _database.AddInParameter(cmd, "idLayer", DbType.Int32, row.idLayer);
                    _database.AddInParameter(cmd, "state", DbType.Int32, row.state);
                    _database.AddInParameter(cmd, "sender", DbType.String, row.sender);
                    _database.AddInParameter(cmd, "comment", DbType.String, row.comment);
                    _database.AddInParameter(cmd, "MPPMReply", DbType.String, row.MPPMReply);
                    _database.AddInParameter(cmd, "MPPMComment", DbType.String, row.MPPMComment);
                    // Nullable date columns go through PlainOrNull, so an empty date is passed as
                    // null instead of being cast to DateTime.
                    _database.AddInParameter(cmd, "dtCreated", DbType.DateTime, PlainOrNull(row, "dtCreated"));
                    _database.AddInParameter(cmd, "dtReceived", DbType.DateTime, PlainOrNull(row, "dtReceived"));
                    _database.AddInParameter(cmd, "dtSent", DbType.DateTime, PlainOrNull(row, "dtSent"));
                    // kind comes from this instance's model type, not from the row, so a dataset
                    // is always written under the current kind.
                    _database.AddInParameter(cmd, "kind", DbType.Int32, Kind);
                    _database.AddInParameter(cmd, "dtChanged", DbType.DateTime, now);
                    _database.ExecuteNonQuery(cmd);
                }

                // Deleted object rows are removed by their Original key values. Added and modified
                // rows are upserted, so changing idLayerAccept on an existing row rewrites the
                // whole row.
                foreach (MaketListDataSet.MODES_MaketObjectsRow row in makets.MODES_MaketObjects.Rows)
                {
                    DbCommand cmd;
                    if (row.RowState == DataRowState.Deleted)
                    {
                        cmd = _database.GetSqlStringCommand("delete from MODES_MaketObjects where maketMrid = @mrid and idObject = @idObject");
                        _database.AddInParameter(cmd, "mrid", DbType.String, row["maketMrid", DataRowVersion.Original].ToString());
                        _database.AddInParameter(cmd, "idObject", DbType.Int32, row["idObject", DataRowVersion.Original]);
                    }
                    else if (row.RowState == DataRowState.Added || row.RowState == DataRowState.Modified)
                    {
                        cmd = _database.GetSqlStringCommand("insert or replace into MODES_MaketObjects (maketMrid, idObject, infrangible, idLayerAccept) values (@mrid, @idObject, @infrangible, @idLayerAccept)");
                        _database.AddInParameter(cmd, "mrid", DbType.String, row.maketMrid.ToString());
                        _database.AddInParameter(cmd, "idObject", DbType.Int32, row.idObject);
                        _database.AddInParameter(cmd, "infrangible", DbType.Boolean, row.infrangible);
                        _database.AddInParameter(cmd, "idLayerAccept", DbType.Int32, row.idLayerAccept);
                    }
                    else
                    {
                        continue;
                    }
                    _database.ExecuteNonQuery(cmd);
                }

                // Value rows follow the same pattern with the key maketMrid, idObject, idParam and
                // point. oldValue and oldSource are saved with each row, which is how acceptance
                // keeps the values a reject restores.
                foreach (MaketListDataSet.MODES_MaketValuesRow row in makets.MODES_MaketValues.Rows)
                {
                    DbCommand cmd;
                    if (row.RowState == DataRowState.Deleted)
                    {
                        cmd = _database.GetSqlStringCommand("delete from MODES_MaketValues where maketMrid = @mrid and idObject = @idObject and idParam = @idParam and point = @point");
                        _database.AddInParameter(cmd, "mrid", DbType.String, row["maketMrid", DataRowVersion.Original].ToString());
                        _database.AddInParameter(cmd, "idObject", DbType.Int32, row["idObject", DataRowVersion.Original]);
                        _database.AddInParameter(cmd, "idParam", DbType.Int32, row["idParam", DataRowVersion.Original]);
                        _database.AddInParameter(cmd, "point", DbType.Int32, row["point", DataRowVersion.Original]);
                    }
                    else if (row.RowState == DataRowState.Added || row.RowState == DataRowState.Modified)
                    {
                        cmd = _database.GetSqlStringCommand("insert or replace into MODES_MaketValues (maketMrid, idObject, idParam, point, idSource, value, oldValue, oldSource) " +
                            "values (@mrid, @idObject, @idParam, @point, @idSource, @value, @oldValue, @oldSource)");
                        _database.AddInParameter(cmd, "mrid", DbType.String, row.maketMrid.ToString());
                        _database.AddInParameter(cmd, "idObject", DbType.Int32, row.idObject);
                        _database.AddInParameter(cmd, "idParam", DbType.Int32, row.idParam);
                        _database.AddInParameter(cmd, "point", DbType.Int32, row.point);
                        _database.AddInParameter(cmd, "idSource", DbType.Int32, row.idSource);
                        _database.AddInParameter(cmd, "value", DbType.Double, row.value);
                        _database.AddInParameter(cmd, "oldValue", DbType.Double, row.oldValue);
                        _database.AddInParameter(cmd, "oldSource", DbType.Int32, row.oldSource);
                    }
                    else
                    {
                        continue;
                    }
                    _database.ExecuteNonQuery(cmd);
                }
            }

            // Explicit deletions run last, after all row writes, so a maket listed here is removed
            // even if this same call has just written its rows.
            if (deletedMakets != null)
            {
                foreach (Guid mrid in deletedMakets)
                {
                    DeleteMaket(mrid);
                }
            }
        }

        private static object PlainOrNull(DataRow row, string column)
        {
            // Returns null for a null column; otherwise returns the stored date passed through
            // DataUtil.Plain, like the other date parameters.
            return row.IsNull(column) ? (object)null : DataUtil.Plain((DateTime)row[column]);
        }

        private void DeleteMaket(Guid mrid)
        {
            // Values and objects are deleted before the header because their exists check looks up
            // the header by mrid and kind; deleting the header first would leave the content
            // behind. A maket of the other kind keeps all its rows.
            foreach (string sql in new[]
            {
                "delete from MODES_MaketValues where maketMrid = @mrid and exists (select 1 from MODES_Makets where mrid = @mrid and kind = @kind)",
                "delete from MODES_MaketObjects where maketMrid = @mrid and exists (select 1 from MODES_Makets where mrid = @mrid and kind = @kind)",
                "delete from MODES_Makets where mrid = @mrid and kind = @kind"
            })
            {
                DbCommand cmd = _database.GetSqlStringCommand(sql);
                _database.AddInParameter(cmd, "mrid", DbType.String, mrid.ToString());
                _database.AddInParameter(cmd, "kind", DbType.Int32, Kind);
                _database.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Ответ шлюза на макет.
        /// </summary>
        public void SetMaketGateAnswer(Guid maketUid, string answer, string comment)
        {
            // Only the gate reply fields and dtChanged change, so a gate answer makes the maket
            // appear again in GetMaketForSync. An unknown id or a maket of the other kind updates
            // nothing.
            DbCommand cmd = _database.GetSqlStringCommand("update MODES_Makets set MPPMReply = @answer, MPPMComment = @comment, dtChanged = @dtChanged where mrid = @mrid and kind = @kind");
            _database.AddInParameter(cmd, "answer", DbType.String, answer);
            _database.AddInParameter(cmd, "comment", DbType.String, comment);
            _database.AddInParameter(cmd, "dtChanged", DbType.DateTime, DataUtil.Plain(DateTime.UtcNow));
            _database.AddInParameter(cmd, "mrid", DbType.String, maketUid.ToString());
            _database.AddInParameter(cmd, "kind", DbType.Int32, Kind);
            _database.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Последний по времени формирования макет отправителя clientId задачи task на сутки dtTarget в папке folder; null - нет такого.
        /// </summary>
        public Guid? GetLastMaket(string clientId, int task, DateTime dtTarget, StatePosted folder)
        {
            // The folder is compared as state % 10, the same split as
            // ConvertMaketStateToStatePosted, so the processing category does not matter. Among
            // the matches, the newest dtCreated wins.
            DbCommand cmd = _database.GetSqlStringCommand("select mrid from MODES_Makets where kind = @kind and sender = @sender and idTask = @idTask and dtTarget = @dtTarget " +
                "and state % 10 = @folder order by dtCreated desc limit 1");
            _database.AddInParameter(cmd, "kind", DbType.Int32, Kind);
            _database.AddInParameter(cmd, "sender", DbType.String, clientId);
            _database.AddInParameter(cmd, "idTask", DbType.Int32, task);
            _database.AddInParameter(cmd, "dtTarget", DbType.DateTime, DataUtil.Plain(dtTarget));
            _database.AddInParameter(cmd, "folder", DbType.Int32, (int)folder);
            object mrid = _database.ExecuteScalar(cmd);
            // ExecuteScalar returns null when no row matches, and the stored id is parsed back
            // from its string form.
            return mrid == null || mrid is DBNull ? (Guid?)null : new Guid(mrid.ToString());
        }

        /// <summary>
        /// Станции (неделимые объекты) зоны idArea (null - всех зон), действующие на сутки dtTarget, по которым нет
        /// отправленного (Sended, AutoSended) макета задачи task на эти сутки.
        /// </summary>
        public string[] GetStationUnSendMaket(DateTime dtTarget, int task, int? idArea)
        {
            // An object counts when its type is infrangible and dtTarget falls in [dt1, dt2), with
            // a null dt2 meaning open-ended. A null idArea makes the area condition true for every
            // object. An object drops out once any maket of this kind, task and day in the Sended
            // or AutoSended folder lists it, whatever that maket's processing category.
            DbCommand cmd = _database.GetSqlStringCommand("select o.name from MODES_Objects o join MODES_ObjectTypes t on t.id = o.idObjectType " +
                "where t.infrangible = 1 and o.dt1 <= @dtTarget and (o.dt2 is null or o.dt2 > @dtTarget) and (@idArea is null or o.idArea = @idArea) " +
                "and not exists (select 1 from MODES_MaketObjects mo join MODES_Makets m on m.mrid = mo.maketMrid where mo.idObject = o.[inner] " +
                "and m.kind = @kind and m.dtTarget = @dtTarget and m.idTask = @idTask and m.state % 10 in (@sended, @autoSended)) order by o.ord, o.[inner]");
            _database.AddInParameter(cmd, "dtTarget", DbType.DateTime, DataUtil.Plain(dtTarget));
            _database.AddInParameter(cmd, "idArea", DbType.Int32, idArea);
            _database.AddInParameter(cmd, "kind", DbType.Int32, Kind);
            _database.AddInParameter(cmd, "idTask", DbType.Int32, task);
            _database.AddInParameter(cmd, "sended", DbType.Int32, (int)StatePosted.Sended);
            _database.AddInParameter(cmd, "autoSended", DbType.Int32, (int)StatePosted.AutoSended);
            List<string> result = new List<string>();
            foreach (DataRow row in _database.ExecuteDataSet(cmd).Tables[0].Rows)
            {
                // A null name is kept as a null entry rather than skipped.
                result.Add(row.IsNull("name") ? null : (string)row["name"]);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Связи макетов автономной работы makets с макетами 53500.
        /// </summary>
        public MaketMaketOffLineCross[] GetMaketCross(Guid[] makets)
        {
            List<MaketMaketOffLineCross> result = new List<MaketMaketOffLineCross>();
            // Results keep the input order. Ids without a header of this kind, or without
            // crossMrid, are left out.
            foreach (Guid mrid in makets)
            {
                DbCommand cmd = _database.GetSqlStringCommand("select crossMrid from MODES_Makets where mrid = @mrid and kind = @kind and crossMrid is not null");
                _database.AddInParameter(cmd, "mrid", DbType.String, mrid.ToString());
                _database.AddInParameter(cmd, "kind", DbType.Int32, Kind);
                object cross = _database.ExecuteScalar(cmd);
                if (cross != null && !(cross is DBNull))
                {
                    result.Add(new MaketMaketOffLineCross { MaketOffline = mrid, Cross = new Guid(cross.ToString()) });
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Макеты, созданные или измененные в автономной работе с указанного момента.
        /// </summary>
        public MaketListDataSet GetMaketForSync(DateTime dtStart)
        {
            MaketListDataSet ds = new MaketListDataSet();
            // The lower bound on dtChanged is inclusive, and the oldest change comes first. Makets
            // deleted since dtStart are gone from the table, so they do not appear.
            DbCommand cmd = _database.GetSqlStringCommand("select " + HeaderColumns + " from MODES_Makets where kind = @kind and dtChanged >= @dtStart order by dtChanged");
            _database.AddInParameter(cmd, "kind", DbType.Int32, Kind);
            _database.AddInParameter(cmd, "dtStart", DbType.DateTime, DataUtil.Plain(dtStart));
            DataUtil.Fill(_database, cmd, ds.MODES_Makets);
            foreach (MaketListDataSet.MODES_MaketsRow maket in ds.MODES_Makets)
            {
                // Sync reads always include the values.
                FillContent(ds, maket.mrid, true);
            }
            return ds;
        }
    }
}
