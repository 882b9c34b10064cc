// Stand-in for the central Modes server (Modes.NetAccess.ServiceClient), part: Model.
// See ServiceClient.cs: the stand-in answers in-process over the server database, through the model's
// database managers (ManagerMetadataCe, ManagerEquipmentsCe, ManagerData); saved data is announced to the
// client as MEventDataInfo (LockEquipments: the stations changed on a day), metadata edits as NSI "md".
// Station locks are kept in MODES_StationLocks.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;

namespace Modes.NetAccess
{
    public partial class ServiceClient
    {
        private int UserId
        {
            get { return UserInfoRoles == null ? 0 : UserInfoRoles.UserId; }
        }

        public DateTime GetMetaDataVersion(int syncZone)
        {
            return new ManagerMetadataCe(Db, ModelType.ModelARM).GetMetaDataVersion(syncZone);
        }

        public MetadataDataSet GetMetadata()
        {
            return new ManagerMetadataCe(Db, ModelType.ModelARM).GetMetadataByDay(DateTime.MinValue, 0);
        }

        public EquipmentsDataSet GetEquipmentsByDay(DateTime dt, int workMode)
        {
            return new ManagerEquipmentsCe(Db, ModelType.ModelARM, Login).GetEquipmentsByDay(dt);
        }

        public ResultOperation AddVarParam(int idObjectType, int idParam, bool const_, DateTime dt1, DateTime? dt2, bool input, bool required, int? defSource, string defVal, int idSource, int order, string description, int[] idAreas, int step, int[] idTasks)
        {
            DbCommand cmd = Db.GetSqlStringCommand("insert into MODES_ObjectTypeParams (idObjectType, idParam, isConst, dt1, dt2, input, required, defSource, defVal, idSource, ord, description, step) " +
                "values (@idObjectType, @idParam, @isConst, @dt1, @dt2, @input, @required, @defSource, @defVal, @idSource, @ord, @description, @step); select last_insert_rowid()");
            Db.AddInParameter(cmd, "idObjectType", DbType.Int32, idObjectType);
            Db.AddInParameter(cmd, "idParam", DbType.Int32, idParam);
            Db.AddInParameter(cmd, "isConst", DbType.Boolean, const_);
            AddVarParamValues(cmd, dt1, dt2, input, required, defSource, defVal, idSource, order, description, step);
            int id = Convert.ToInt32(Db.ExecuteScalar(cmd));
            SetVarParamLinks(id, idAreas, idTasks);
            return MetadataChanged(dt1);
        }

        public ResultOperation AddParam(string paramName, int paramIdValueType, string paramXmlTag)
        {
            DbCommand cmd = Db.GetSqlStringCommand("insert into MODES_Params (name, idValueType, xmlTag) values (@name, @idValueType, @xmlTag)");
            Db.AddInParameter(cmd, "name", DbType.String, paramName);
            Db.AddInParameter(cmd, "idValueType", DbType.Int32, paramIdValueType);
            Db.AddInParameter(cmd, "xmlTag", DbType.String, paramXmlTag);
            Db.ExecuteNonQuery(cmd);
            return MetadataChanged(DateTime.UtcNow.Date);
        }

        /// <summary>
        /// Удаляет параметр вместе с его воплощениями в типах объектов.
        /// </summary>
        public ResultOperation DelParam(int id)
        {
            foreach (DataRow row in Select("select id from MODES_ObjectTypeParams where idParam = @id", id).Rows)
            {
                DeleteVarParam(Convert.ToInt32(row[0]));
            }
            DbCommand cmd = Db.GetSqlStringCommand("delete from MODES_Params where id = @id");
            Db.AddInParameter(cmd, "id", DbType.Int32, id);
            Db.ExecuteNonQuery(cmd);
            return MetadataChanged(DateTime.UtcNow.Date);
        }

        public ResultOperation DelVarParam(int idObjectTypeParam)
        {
            DeleteVarParam(idObjectTypeParam);
            return MetadataChanged(DateTime.UtcNow.Date);
        }

        /// <summary>
        /// Записывает свойства воплощений (по Id); тип объекта и параметр воплощения не меняются.
        /// </summary>
        public ResultOperation EditVarParam(VarParamPropertyes[] varReincarnations)
        {
            foreach (VarParamPropertyes item in varReincarnations)
            {
                DbCommand cmd = Db.GetSqlStringCommand("update MODES_ObjectTypeParams set isConst = @isConst, dt1 = @dt1, dt2 = @dt2, input = @input, required = @required, defSource = @defSource, " +
                    "defVal = @defVal, idSource = @idSource, ord = @ord, description = @description, step = @step where id = @id");
                Db.AddInParameter(cmd, "id", DbType.Int32, item.Id);
                Db.AddInParameter(cmd, "isConst", DbType.Boolean, item.Const);
                AddVarParamValues(cmd, item.Dt1, item.Dt2, item.Input, item.Required, item.DefSource, item.DefVal, item.IdSource, item.Order, item.Description, item.Step);
                Db.ExecuteNonQuery(cmd);
                DeleteVarParamLinks(item.Id);
                SetVarParamLinks(item.Id, item.IdAreas.ToArray(), item.IdTasks.ToArray());
            }
            return MetadataChanged(varReincarnations.Length > 0 ? varReincarnations.Min(n => n.Dt1) : DateTime.UtcNow.Date);
        }

        private void AddVarParamValues(DbCommand cmd, DateTime dt1, DateTime? dt2, bool input, bool required, int? defSource, string defVal, int idSource, int order, string description, int step)
        {
            Db.AddInParameter(cmd, "dt1", DbType.DateTime, DataUtil.Plain(dt1));
            Db.AddInParameter(cmd, "dt2", DbType.DateTime, dt2.HasValue ? (object)DataUtil.Plain(dt2.Value) : null);
            Db.AddInParameter(cmd, "input", DbType.Boolean, input);
            Db.AddInParameter(cmd, "required", DbType.Boolean, required);
            Db.AddInParameter(cmd, "defSource", DbType.Int32, defSource);
            Db.AddInParameter(cmd, "defVal", DbType.String, defVal);
            Db.AddInParameter(cmd, "idSource", DbType.Int32, idSource);
            Db.AddInParameter(cmd, "ord", DbType.Int32, order);
            Db.AddInParameter(cmd, "description", DbType.String, description);
            Db.AddInParameter(cmd, "step", DbType.Int32, step);
        }

        private void SetVarParamLinks(int idObjectTypeParam, int[] idAreas, int[] idTasks)
        {
            foreach (int idArea in idAreas)
            {
                DbCommand cmd = Db.GetSqlStringCommand("insert into MODES_ObjectTypeParamAreas (idObjectTypeParam, idArea) values (@id, @idArea)");
                Db.AddInParameter(cmd, "id", DbType.Int32, idObjectTypeParam);
                Db.AddInParameter(cmd, "idArea", DbType.Int32, idArea);
                Db.ExecuteNonQuery(cmd);
            }
            foreach (int idTask in idTasks)
            {
                DbCommand cmd = Db.GetSqlStringCommand("insert into MODES_ObjectTypeParamTasks (idObjectTypeParam, idTask) values (@id, @idTask)");
                Db.AddInParameter(cmd, "id", DbType.Int32, idObjectTypeParam);
                Db.AddInParameter(cmd, "idTask", DbType.Int32, idTask);
                Db.ExecuteNonQuery(cmd);
            }
        }

        private void DeleteVarParamLinks(int idObjectTypeParam)
        {
            foreach (string sql in new[] { "delete from MODES_ObjectTypeParamAreas where idObjectTypeParam = @id", "delete from MODES_ObjectTypeParamTasks where idObjectTypeParam = @id" })
            {
                DbCommand cmd = Db.GetSqlStringCommand(sql);
                Db.AddInParameter(cmd, "id", DbType.Int32, idObjectTypeParam);
                Db.ExecuteNonQuery(cmd);
            }
        }

        private void DeleteVarParam(int idObjectTypeParam)
        {
            DeleteVarParamLinks(idObjectTypeParam);
            DbCommand cmd = Db.GetSqlStringCommand("delete from MODES_ObjectTypeParams where id = @id");
            Db.AddInParameter(cmd, "id", DbType.Int32, idObjectTypeParam);
            Db.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Сообщает клиенту об изменении метаданных (НСИ "md").
        /// </summary>
        private ResultOperation MetadataChanged(DateTime dtTarget)
        {
            RaiseServiceEvent(new MEventNSIInfo(EventType.NSIAction) { Type = NSIType.md, Date = DateTime.UtcNow, DTTarget = dtTarget, User = Login });
            return new ResultOperation { Completed = true };
        }

        private DataTable Select(string sql, int id)
        {
            DbCommand cmd = Db.GetSqlStringCommand(sql);
            Db.AddInParameter(cmd, "id", DbType.Int32, id);
            return Db.ExecuteDataSet(cmd).Tables[0];
        }

        public ResultOperation SetData53500(DataDataSet data)
        {
            Update(ModelType.ModelARM, data, UserId, true, false);
            return new ResultOperation { Completed = true, CompletedMessage = "Сохранение уведомлений по оборудованию 53500 выполнено" };
        }

        public void SetComment53500(int objInner, int idPar, DateTime dt, int idLayer, string comment)
        {
            new ManagerData(Db, ModelType.ModelARM).SetComment(objInner, idPar, dt, idLayer, comment, UserId);
        }

        public CommentInfo GetComment53500(int objInner, int idPar, DateTime dt, int idLayer)
        {
            CommentInfo comment = new ManagerData(Db, ModelType.ModelARM).GetComment(objInner, idPar, dt, idLayer);
            if (comment != null)
            {
                comment.UserName = UserLogin(comment.UserId);
            }
            return comment;
        }

        public HistoryValue[] GetHistory53500(int objInner, int idPar, DateTime dt)
        {
            DataDataSet history = GetHistory(ModelType.ModelARM, objInner, idPar, dt);
            return history.MODES_VarVal.Select(row => new HistoryValue
            {
                Comment = row.comment,
                LayerId = row.idLayer,
                Source = (ValueSource)row.idSource,
                UserId = row.user,
                UserName = UserLogin(row.user),
                DtWrite = row.dtWrite,
                Action = row.action,
                Value = row.IsNull("value") ? 0 : row.value
            }).ToArray();
        }

        private string UserLogin(int idUser)
        {
            object login = Select("select login from MODES_Users where idUser = @id", idUser).Rows.Cast<DataRow>().Select(n => n[0]).FirstOrDefault();
            return login as string;
        }

        /// <summary>
        /// Удаляет значения объектов суток в слое с источником idSource.
        /// </summary>
        public ResultOperation DeleteData53500(int[] objInners, int idLayer, int idSource, DateTime dt)
        {
            DataDataSet data = GetActualDataForObjects(ModelType.ModelARM, objInners, dt, 0, 0, null);
            data.MODES_VarVal.DeleteData(objInners, idLayer, idSource);
            Update(ModelType.ModelARM, data, UserId, true, false);
            return new ResultOperation { Completed = true, CompletedMessage = "Удаление данных по оборудованию 53500 выполнено" };
        }

        /// <summary>
        /// Блокирует станции на сутки за подключенным пользователем; станции, заблокированные другим
        /// пользователем, возвращаются с сообщением (тогда не блокируется ничего).
        /// </summary>
        public List<InfoLock> BlockStations(List<TaskToLock> stationsToLock)
        {
            List<InfoLock> conflicts = new List<InfoLock>();
            foreach (TaskToLock ttl in stationsToLock)
            {
                DbCommand cmd = Db.GetSqlStringCommand("select l.login, l.lockTime, o.description from MODES_StationLocks l left join MODES_Objects o on o.[inner] = l.idObject where l.idObject = @idObject and l.dt = @dt and l.login <> @login");
                AddLockParameters(cmd, ttl);
                foreach (DataRow row in Db.ExecuteDataSet(cmd).Tables[0].Rows)
                {
                    conflicts.Add(new InfoLock
                    {
                        IdInner = ttl.IdInnerObject,
                        DT = ttl.DT,
                        ObjectName = row["description"] as string,
                        User = (string)row["login"],
                        LockTime = Convert.ToDateTime(row["lockTime"]),
                        Message = string.Format("Станция {0} редактируется пользователем {1}", row["description"], row["login"])
                    });
                }
            }
            if (conflicts.Count > 0)
            {
                return conflicts;
            }
            foreach (TaskToLock ttl in stationsToLock)
            {
                DbCommand cmd = Db.GetSqlStringCommand("insert or replace into MODES_StationLocks (idObject, dt, login, lockTime) values (@idObject, @dt, @login, @lockTime)");
                AddLockParameters(cmd, ttl);
                Db.AddInParameter(cmd, "lockTime", DbType.DateTime, DataUtil.Plain(DateTime.UtcNow));
                Db.ExecuteNonQuery(cmd);
            }
            return conflicts;
        }

        /// <summary>
        /// Снимает блокировки подключенного пользователя.
        /// </summary>
        public void ResetStation(List<TaskToLock> stationsToLock)
        {
            foreach (TaskToLock ttl in stationsToLock)
            {
                DbCommand cmd = Db.GetSqlStringCommand("delete from MODES_StationLocks where idObject = @idObject and dt = @dt and login = @login");
                AddLockParameters(cmd, ttl);
                Db.ExecuteNonQuery(cmd);
            }
        }

        private void AddLockParameters(DbCommand cmd, TaskToLock ttl)
        {
            Db.AddInParameter(cmd, "idObject", DbType.Int32, ttl.IdInnerObject);
            Db.AddInParameter(cmd, "dt", DbType.DateTime, DataUtil.Plain(ttl.DT));
            Db.AddInParameter(cmd, "login", DbType.String, Login);
        }

        public MetadataDataSet GetMetadataByDay(ModelType modelType, DateTime dt, int idArea)
        {
            return new ManagerMetadataCe(Db, modelType).GetMetadataByDay(dt, idArea);
        }

        public EquipmentsDataSet GetEquipments(ModelType modelType)
        {
            return new ManagerEquipmentsCe(Db, modelType, Login).GetEquipments();
        }

        public DataDataSet GetActualDataForObjects(ModelType modelType, int[] objInners, DateTime dt, int sourceType, int idTask, int[] idParams)
        {
            return new ManagerData(Db, modelType).GetActualDataForObjects(objInners, dt, sourceType, idTask, idParams);
        }

        /// <summary>
        /// Записывает значения и сообщает клиенту о сохранении: по суткам - станции (неделимые объекты) измененных объектов.
        /// </summary>
        public void Update(ModelType modelType, DataDataSet data, int userId, bool writeInHistory, bool overrideAuthRoles)
        {
            List<KeyValuePair<int, DateTime>> changed = data.MODES_VarVal.Rows.Cast<DataRow>()
                .Where(n => n.RowState != DataRowState.Unchanged)
                .Select(n =>
                {
                    DataRowVersion version = n.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
                    return new KeyValuePair<int, DateTime>((int)n["idObject", version], (DateTime)n["dt", version]);
                })
                .Distinct().ToList();
            new ManagerData(Db, modelType).Update(data, userId, writeInHistory, overrideAuthRoles);

            foreach (var day in changed.GroupBy(n => n.Value))
            {
                RaiseServiceEvent(new MEventDataInfo((int)EventType.LockEquipments)
                {
                    Equipments = day.Select(n => StationOf(n.Key)).Where(n => n.HasValue).Select(n => n.Value).Distinct().ToArray(),
                    DTTarget = DateTime.SpecifyKind(day.Key, DateTimeKind.Utc),
                    User = Login
                });
            }
        }

        /// <summary>
        /// Станция объекта: он сам или ближайший владелец неделимого типа; null - нет такой.
        /// </summary>
        private int? StationOf(int inner)
        {
            int? current = inner;
            while (current.HasValue)
            {
                DataRow row = Select("select o.idOwner, t.infrangible from MODES_Objects o left join MODES_ObjectTypes t on t.id = o.idObjectType where o.[inner] = @id", current.Value)
                    .Rows.Cast<DataRow>().FirstOrDefault();
                if (row == null)
                {
                    return null;
                }
                if (!row.IsNull("infrangible") && Convert.ToBoolean(row["infrangible"]))
                {
                    return current;
                }
                current = row.IsNull("idOwner") ? (int?)null : Convert.ToInt32(row["idOwner"]);
            }
            return null;
        }

        public DataDataSet GetHistory(ModelType modelType, int objInner, int idPar, DateTime dt)
        {
            return new ManagerData(Db, modelType).GetHistory(objInner, idPar, dt);
        }
    }
}
