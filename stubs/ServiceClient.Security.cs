// Stand-in for the central Modes server (Modes.NetAccess.ServiceClient), part: Security.
// See ServiceClient.cs: the stand-in answers in-process over the server database.
// Users and roles (the same users it checks at connect), ZVK requests with their dictionaries and transfer
// history, SDC packs with their states and history, business processes and the stations' stages are kept
// in the server database (schema section "users' rights, ZVK, SDC, business processes").
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System;
using Modes.Api;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using Modes.Sdc;
using ResultOperation = Modes.Common.ResultOperation;

namespace Modes.NetAccess
{
    public partial class ServiceClient : IApiZVK
    {
        /// <summary>
        /// Код события сервера "изменились права пользователя".
        /// </summary>
        private const int EventUserRightsChanged = 501;

        #region Доступ к базе

        /// <summary>
        /// Команда с параметрами: пары имя, значение (тип параметра - по типу значения).
        /// </summary>
        private DbCommand SecCommand(string sql, params object[] args)
        {
            DbCommand cmd = Db.GetSqlStringCommand(sql);
            for (int i = 0; i < args.Length; i += 2)
            {
                object value = args[i + 1] is DateTime ? DataUtil.Plain((DateTime)args[i + 1]) : args[i + 1];
                DbType type = value is int ? DbType.Int32 : value is long ? DbType.Int64 : value is double ? DbType.Double
                    : value is DateTime ? DbType.DateTime : value is bool ? DbType.Boolean : DbType.String;
                Db.AddInParameter(cmd, (string)args[i], type, value);
            }
            return cmd;
        }

        private IEnumerable<DataRow> SecRows(string sql, params object[] args)
        {
            return Db.ExecuteDataSet(SecCommand(sql, args)).Tables[0].Rows.Cast<DataRow>();
        }

        private int SecExecute(string sql, params object[] args)
        {
            return Db.ExecuteNonQuery(SecCommand(sql, args));
        }

        private static string Str(DataRow row, string column)
        {
            return row.IsNull(column) ? null : Convert.ToString(row[column]);
        }

        private static int Int(DataRow row, string column)
        {
            return row.IsNull(column) ? 0 : Convert.ToInt32(row[column]);
        }

        private static DateTime? Date(DataRow row, string column)
        {
            return row.IsNull(column) ? (DateTime?)null : Convert.ToDateTime(row[column]);
        }

        private static ResultOperation Done(bool completed, string message = null)
        {
            return new ResultOperation { Completed = completed, CompletedMessage = message };
        }

        #endregion

        #region Пользователи и роли

        public CardRole[] GetAllRoles()
        {
            return SecRows("select name, description from MODES_Roles order by name")
                .Select(r => new CardRole(Str(r, "name"), Str(r, "description"))).ToArray();
        }

        public CardUser[] GetAllUsers()
        {
            return ReadCards(SecRows("select * from MODES_Users order by login"));
        }

        public CardUser[] GetUsers(string[] logins)
        {
            var wanted = new HashSet<string>(logins.Select(l => l.ToLower()));
            return ReadCards(SecRows("select * from MODES_Users order by login").Where(r => wanted.Contains(Str(r, "login").ToLower())));
        }

        private CardUser[] ReadCards(IEnumerable<DataRow> users)
        {
            var cards = new List<CardUser>();
            foreach (DataRow r in users)
            {
                int id = Int(r, "idUser");
                var card = new CardUser(Str(r, "login"), id, Str(r, "name"), Str(r, "description"), Str(r, "email"), Str(r, "phone"),
                    Str(r, "passwordHash"), Date(r, "lastLogin"), Int(r, "isBlocked") != 0);
                foreach (DataRow role in SecRows("select role from MODES_UserRoles where idUser = @id", "id", id))
                    card.AddRole(Str(role, "role"));
                foreach (DataRow st in SecRows("select [inner] from MODES_UserStations where idUser = @id", "id", id))
                    card.AddControlledStation(Int(st, "inner"));
                foreach (DataRow ex in SecRows("select [inner], role from MODES_UserExcludeRoles where idUser = @id", "id", id))
                    card.AddExcludeRole(Int(ex, "inner"), Str(ex, "role"));
                cards.Add(card);
            }
            return cards.ToArray();
        }

        /// <summary>
        /// Записывает карточки пользователей (по логину: новый пользователь или замена существующего) и сообщает об изменении прав.
        /// Пустой хэш пароля в карточке оставляет прежний пароль.
        /// </summary>
        public void SetUsers(CardUser[] users)
        {
            foreach (CardUser user in users)
            {
                DataRow old = SecRows("select idUser, passwordHash from MODES_Users where lower(login) = @login", "login", user.Login.ToLower()).FirstOrDefault();
                int id;
                if (old != null)
                    id = Int(old, "idUser");
                else if (user.UserId > 0 && !SecRows("select idUser from MODES_Users where idUser = @id", "id", user.UserId).Any())
                    id = user.UserId;
                else
                    id = Convert.ToInt32(Db.ExecuteScalar(Db.GetSqlStringCommand("select ifnull(max(idUser), 0) + 1 from MODES_Users")));
                string hash = string.IsNullOrEmpty(user.PasswordHash) && old != null ? Str(old, "passwordHash") : user.PasswordHash;

                if (old == null)
                    SecExecute("insert into MODES_Users (idUser, login, userUid) values (@id, @login, @uid)", "id", id, "login", user.Login.ToLower(),
                        "uid", Guid.NewGuid().ToString());
                SecExecute("update MODES_Users set login = @login, name = @name, description = @description, email = @email, phone = @phone, " +
                    "passwordHash = @hash, lastLogin = @lastLogin, isBlocked = @isBlocked where idUser = @id",
                    "id", id, "login", user.Login.ToLower(), "name", user.Name, "description", user.Description, "email", user.Email,
                    "phone", user.Phone, "hash", hash, "lastLogin", user.LastLogin, "isBlocked", user.IsBlocked);
                WriteRights(id, user);
                RaiseServiceEvent(new MEventUserAccess(EventUserRightsChanged) { UserAffected = user.Login.ToLower(), User = Login });
            }
        }

        private void WriteRights(int id, CardUser user)
        {
            SecExecute("delete from MODES_UserRoles where idUser = @id", "id", id);
            SecExecute("delete from MODES_UserStations where idUser = @id", "id", id);
            SecExecute("delete from MODES_UserExcludeRoles where idUser = @id", "id", id);
            foreach (string role in user.Roles)
                SecExecute("insert into MODES_UserRoles (idUser, role) values (@id, @role)", "id", id, "role", role);
            foreach (int inner in user.ControlledStations)
                SecExecute("insert into MODES_UserStations (idUser, [inner]) values (@id, @inner)", "id", id, "inner", inner);
            foreach (var ex in user.ExcludeRoles)
                foreach (string role in ex.Value)
                    SecExecute("insert into MODES_UserExcludeRoles (idUser, [inner], role) values (@id, @inner, @role)", "id", id, "inner", ex.Key, "role", role);
        }

        /// <summary>
        /// Удаляет пользователей по логинам.
        /// </summary>
        public void RemoveUsers(string[] ids)
        {
            foreach (string login in ids)
            {
                DataRow user = SecRows("select idUser from MODES_Users where lower(login) = @login", "login", login.ToLower()).FirstOrDefault();
                if (user == null)
                    continue;
                int id = Int(user, "idUser");
                WriteRights(id, new CardUser(login, id, null, null, null, null, null, null, false));
                SecExecute("delete from MODES_Users where idUser = @id", "id", id);
                RaiseServiceEvent(new MEventUserAccess(EventUserRightsChanged) { UserAffected = login.ToLower(), User = Login });
            }
        }

        #endregion

        #region ЗВК

        partial void GetModelDataSecurity(DataQuery query, ref DataModel[] result)
        {
            if (query.ModelType == DataModelType.ZVKMapping)
            {
                result = LoadModels<ZVKMapping>(DataModelType.ZVKMapping);
            }
            else if (query.ModelType == DataModelType.MetaDataZVK)
            {
                result = new DataModel[]
                {
                    new ZVKMetaData(ZVKDictionary<ZVKRepairType>("RepairType"), ZVKDictionary<ZVKCategory>("Category"),
                        ZVKDictionary<ZVKUserState>("UserState"), ZVKDictionary<ZVKWorkState>("WorkState"),
                        ZVKDictionary<ZVKDeviceType>("DeviceType"))
                };
            }
        }

        partial void SetModelDataSecurity(DataModel[] models, ref ResultOperation result)
        {
            if (models != null && models.Length > 0 && models.All(m => m is ZVKMapping))
            {
                SaveModels(DataModelType.ZVKMapping, models.Cast<ZVKMapping>().ToArray());
                result = Done(true);
            }
        }

        private T[] ZVKDictionary<T>(string kind) where T : ZVKDictionaryItem, new()
        {
            return SecRows("select id, name from ZVK_Dictionary where kind = @kind order by id", "kind", kind)
                .Select(r => new T { Id = Int(r, "id"), Name = Str(r, "name") }).ToArray();
        }

        private IEnumerable<ZVK> ReadZVK(DateTime dtBegin, DateTime dtEnd)
        {
            return SecRows("select * from ZVK_Requests order by id").Select(ToZVK)
                .Where(z => z.CreateDate >= dtBegin && z.CreateDate <= dtEnd);
        }

        private static ZVK ToZVK(DataRow r)
        {
            return new ZVK
            {
                Id = Convert.ToInt64(r["id"]), IdZVKEquipment = Int(r, "idZVKEquipment"), RepairType = Int(r, "repairType"),
                DtCreate = Date(r, "dtCreate").Value, SelfNumber = Int(r, "selfNumber"), AlienNumber = Int(r, "alienNumber"),
                UserState = Str(r, "userState"), WorkState = Str(r, "workState"), DeviceState = Str(r, "deviceState"),
                CreateDate = Date(r, "createDate").Value, PlanDateBegin = Date(r, "planDateBegin"), PlanDateEnd = Date(r, "planDateEnd"),
                NeedRepairDateBegin = Date(r, "needRepairDateBegin"), NeedRepairDateEnd = Date(r, "needRepairDateEnd"),
                PermitRepairDateBegin = Date(r, "permitRepairDateBegin"), PermitRepairDateEnd = Date(r, "permitRepairDateEnd"),
                FactRepairDateBegin = Date(r, "factRepairDateBegin"), FactRepairDateEnd = Date(r, "factRepairDateEnd"),
                EnterpriseName = Str(r, "enterpriseName"), Category = Int(r, "category"), CondConstruction = Str(r, "condConstruction"),
                DeviceTypeId = Int(r, "deviceTypeId"), ContentWorks = Str(r, "contentWorks"), SecureInstructions = Str(r, "secureInstructions"),
                RelayInstructions = Str(r, "relayInstructions"), OperationalInstructions = Str(r, "operationalInstructions"),
                RemainInWork = Str(r, "remainInWork"), DerivedFromWork = Str(r, "derivedFromWork"),
                Power = r.IsNull("power") ? 0 : Convert.ToDouble(r["power"]), PowerDown = r.IsNull("powerDown") ? 0 : Convert.ToDouble(r["powerDown"]),
                GtpgValues = Str(r, "gtpgValues"), ChildDeviceId = Int(r, "childDeviceId"), IdZvkHost = Int(r, "idZvkHost")
            };
        }

        public IList<IZVKHeader> GetZVK53500ByFilter(DateTime dtBegin, DateTime dtEnd)
        {
            return ReadZVK(dtBegin, dtEnd).Select(z => (IZVKHeader)new ZVKHeader
            {
                Id = z.Id, IdZVKEquipment = z.IdZVKEquipment, RepairType = z.RepairType, DtCreate = z.DtCreate, SelfNumber = z.SelfNumber,
                AlienNumber = z.AlienNumber, UserState = z.UserState, WorkState = z.WorkState, DeviceState = z.DeviceState,
                CreateDate = z.CreateDate, PlanDateBegin = z.PlanDateBegin, PlanDateEnd = z.PlanDateEnd, Category = z.Category,
                Power = z.Power, PowerDown = z.PowerDown, IdZvkHost = z.IdZvkHost
            }).ToList();
        }

        /// <summary>
        /// Заявка по id; null - нет такой.
        /// </summary>
        public IZVK GetZVK(long idZVK)
        {
            return SecRows("select * from ZVK_Requests where id = @id", "id", idZVK).Select(ToZVK).FirstOrDefault();
        }

        /// <summary>
        /// Заявки, созданные в периоде, по спискам объектов, состояний (id справочников), категорий и видов работ;
        /// пустой или null список не ограничивает выборку. Тип объекта УСВБ в базе заявок не хранится и выборку не ограничивает.
        /// </summary>
        public IList<IZVK> GetZVKByFilter(DateTime dtBegin, DateTime dtEnd, ModelType? objectType, List<int> objectInner,
            List<int> zvkWorkState, List<int> zvkUserState, List<int> zvkCat, List<int> repairType)
        {
            Func<List<int>, int, bool> match = (list, value) => list == null || list.Count == 0 || list.Contains(value);
            Func<List<int>, string, ZVKDictionaryItem[], bool> matchState = (list, state, dictionary) =>
                list == null || list.Count == 0 || dictionary.Any(d => list.Contains(d.Id) && d.Name == state);
            ZVKWorkState[] workStates = ZVKDictionary<ZVKWorkState>("WorkState");
            ZVKUserState[] userStates = ZVKDictionary<ZVKUserState>("UserState");
            return ReadZVK(dtBegin, dtEnd).Where(z => match(objectInner, z.IdZVKEquipment) && match(zvkCat, z.Category)
                    && match(repairType, z.RepairType) && matchState(zvkWorkState, z.WorkState, workStates)
                    && matchState(zvkUserState, z.UserState, userStates))
                .Cast<IZVK>().ToList();
        }

        /// <summary>
        /// Новая заявка (id = 0) или запись существующей.
        /// </summary>
        public ResultOperation AddZVK(int id, int idZVKEquipment, int repairType, DateTime dtCreate, int selfNumber, int alienNumber,
            string userState, string workState, string deviceState, DateTime createDate, DateTime? planDateBegin,
            DateTime? planDateEnd, DateTime? NeedRepairDateBegin, DateTime? NeedRepairDateEnd, DateTime? permitRepairDateBegin,
            DateTime? permitRepairDateEnd, DateTime? factRepairDateBegin, DateTime? factRepairDateEnd, string enterpriseName,
            int category, string condConstruction, int deviceTypeId, string contentWorks, string secureInstructions,
            string relayInstructions, string operationalInstructions, string remainInWork, string derivedFromWork,
            double power, double powerDown, string gtpgValues, int childDeviceId, int idZvkHost)
        {
            if (id != 0 && SecExecute("delete from ZVK_Requests where id = @id", "id", id) == 0)
                return Done(false, string.Format("Заявка {0} не найдена", id));

            SecExecute("insert into ZVK_Requests (id, idZVKEquipment, repairType, dtCreate, selfNumber, alienNumber, userState, workState, " +
                "deviceState, createDate, planDateBegin, planDateEnd, needRepairDateBegin, needRepairDateEnd, permitRepairDateBegin, " +
                "permitRepairDateEnd, factRepairDateBegin, factRepairDateEnd, enterpriseName, category, condConstruction, deviceTypeId, " +
                "contentWorks, secureInstructions, relayInstructions, operationalInstructions, remainInWork, derivedFromWork, power, " +
                "powerDown, gtpgValues, childDeviceId, idZvkHost) values (@id, @idZVKEquipment, @repairType, @dtCreate, @selfNumber, " +
                "@alienNumber, @userState, @workState, @deviceState, @createDate, @planDateBegin, @planDateEnd, @needRepairDateBegin, " +
                "@needRepairDateEnd, @permitRepairDateBegin, @permitRepairDateEnd, @factRepairDateBegin, @factRepairDateEnd, " +
                "@enterpriseName, @category, @condConstruction, @deviceTypeId, @contentWorks, @secureInstructions, @relayInstructions, " +
                "@operationalInstructions, @remainInWork, @derivedFromWork, @power, @powerDown, @gtpgValues, @childDeviceId, @idZvkHost)",
                "id", id == 0 ? null : (object)id, "idZVKEquipment", idZVKEquipment, "repairType", repairType, "dtCreate", dtCreate,
                "selfNumber", selfNumber, "alienNumber", alienNumber, "userState", userState, "workState", workState,
                "deviceState", deviceState, "createDate", createDate, "planDateBegin", planDateBegin, "planDateEnd", planDateEnd,
                "needRepairDateBegin", NeedRepairDateBegin, "needRepairDateEnd", NeedRepairDateEnd,
                "permitRepairDateBegin", permitRepairDateBegin, "permitRepairDateEnd", permitRepairDateEnd,
                "factRepairDateBegin", factRepairDateBegin, "factRepairDateEnd", factRepairDateEnd, "enterpriseName", enterpriseName,
                "category", category, "condConstruction", condConstruction, "deviceTypeId", deviceTypeId, "contentWorks", contentWorks,
                "secureInstructions", secureInstructions, "relayInstructions", relayInstructions,
                "operationalInstructions", operationalInstructions, "remainInWork", remainInWork, "derivedFromWork", derivedFromWork,
                "power", power, "powerDown", powerDown, "gtpgValues", gtpgValues, "childDeviceId", childDeviceId, "idZvkHost", idZvkHost);
            return Done(true);
        }

        public ResultOperation DeleteZVK(long idZVK)
        {
            if (SecExecute("delete from ZVK_Requests where id = @id", "id", idZVK) == 0)
                return Done(false, string.Format("Заявка {0} не найдена", idZVK));
            SecExecute("delete from ZVK_Transfer where id = @id", "id", idZVK);
            return Done(true);
        }

        public IList<IZVKParamsMapItem> GetZVKParamsMap()
        {
            return SecRows("select name, address, idParam from ZVK_ParamsMap order by name")
                .Select(r => (IZVKParamsMapItem)new ZVKParamsMapItem { Name = Str(r, "name"), Address = Str(r, "address"), IdParam = Int(r, "idParam") })
                .ToList();
        }

        public IList<IZVKObjectMap> GetZVKObjectsMap()
        {
            return SecRows("select id, name, idInner from ZVK_ObjectsMap order by id")
                .Select(r => (IZVKObjectMap)new ZVKObjectMap { Id = Int(r, "id"), Name = Str(r, "name"), IdInner = Int(r, "idInner") })
                .ToList();
        }

        /// <summary>
        /// Заменяет справочник ЦП/УСЧ переданным.
        /// </summary>
        public ResultOperation SetZVKObjectsMap(IList<IZVKObjectMap> zvkObjectsMap)
        {
            SecExecute("delete from ZVK_ObjectsMap");
            foreach (IZVKObjectMap item in zvkObjectsMap)
                SecExecute("insert into ZVK_ObjectsMap (id, name, idInner) values (@id, @name, @idInner)",
                    "id", item.Id, "name", item.Name, "idInner", item.IdInner);
            return Done(true);
        }

        /// <summary>
        /// Связи с АСУТП у заменителя сервера нет: словарь в его базе и есть синхронизированный.
        /// </summary>
        public ResultOperation ZVKSyncDictionary()
        {
            return Done(true);
        }

        public IList<IZVKEquipment> ZVKGetEquipments()
        {
            return SecRows("select id, name, idInner from ZVK_Equipments order by id")
                .Select(r => (IZVKEquipment)new ZVKEquipment { Id = Int(r, "id"), Name = Str(r, "name"), IdInner = Int(r, "idInner") })
                .ToList();
        }

        public IList<IZVKTransferItem> ZVKGetHistoryTransfer()
        {
            return SecRows("select id, idZvkHost, dt, status from ZVK_Transfer order by dt")
                .Select(r => (IZVKTransferItem)new ZVKTransferItem { Id = Int(r, "id"), IdZvkHost = Int(r, "idZvkHost"), Dt = Date(r, "dt").Value, Status = Int(r, "status") })
                .ToList();
        }

        /// <summary>
        /// Текст REST запроса (JSON); null - нет такого запроса.
        /// </summary>
        public string ZVKGetTransferItem(int id, int idZvkHost)
        {
            return SecRows("select request from ZVK_Transfer where id = @id and idZvkHost = @host", "id", id, "host", idZvkHost)
                .Select(r => Str(r, "request")).FirstOrDefault();
        }

        public ResultOperation ZVKResetStatusTransferItem(int id, int idZvkHost)
        {
            bool found = SecExecute("update ZVK_Transfer set status = 0 where id = @id and idZvkHost = @host", "id", id, "host", idZvkHost) > 0;
            return Done(found, found ? null : "Запрос не найден");
        }

        public ResultOperation ZVKDeleteTransferItem(int id, int idZvkHost)
        {
            bool found = SecExecute("delete from ZVK_Transfer where id = @id and idZvkHost = @host", "id", id, "host", idZvkHost) > 0;
            return Done(found, found ? null : "Запрос не найден");
        }

        #endregion

        #region Бизнес-процессы

        private BPStationState ToState(DataRow r)
        {
            return new BPStationState(Int(r, "inner"), Int(r, "stage"), Date(r, "dt").Value)
            {
                IdBP = Int(r, "id"), Mrid = r.IsNull("mrid") ? (Guid?)null : Guid.Parse(Str(r, "mrid")), Comment = Str(r, "comment"),
                IdPH = Int(r, "idPH"), BlockedBy = Str(r, "blockedBy")
            };
        }

        /// <summary>
        /// Строка этапа станции на дату; null - нет.
        /// </summary>
        private DataRow StateRow(int idInner, DateTime dt)
        {
            return SecRows("select * from MODES_BPStates where [inner] = @inner", "inner", idInner).FirstOrDefault(r => Date(r, "dt") == dt);
        }

        /// <summary>
        /// Станции пользователя с правом на задачу по дням периода (сутки по времени ЦДУ), кроме заблокированных
        /// другим пользователем и остановленных; этап - записанный или -1.
        /// </summary>
        public BPStationState[] GetSendAbleProcesses(DateTime dtFrom, DateTime dtTo, ModesTaskType targetTask)
        {
            var result = new List<BPStationState>();
            for (DateTime dt = dtFrom; dt <= dtTo; dt = TimeConverter.LocalHqToSystemEx(TimeConverter.SystemToLocalHqEx(dt).AddDays(1)))
            {
                foreach (int inner in UserInfoRoles.ControlledStations)
                {
                    if (!UserInfoRoles.IsRoles(inner, targetTask))
                        continue;
                    DataRow row = StateRow(inner, dt);
                    if (row == null)
                        result.Add(new BPStationState(inner, -1, dt));
                    else if (Int(row, "stopped") == 0 && (row.IsNull("blockedBy") || Str(row, "blockedBy") == Login))
                        result.Add(ToState(row));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Удаляет макет этапа станции на дату.
        /// </summary>
        public ResultOperation DeleteMaket(DateTime dtTarget, int idInner)
        {
            DataRow row = StateRow(idInner, dtTarget);
            if (row == null || row.IsNull("mrid"))
                return Done(false, "Нет макета бизнес-процесса станции на дату");
            ResultOperation result = DeleteMaketOffLine(new[] { Guid.Parse(Str(row, "mrid")) }, ModelType.Mode535_00);
            if (result.Completed)
                SecExecute("update MODES_BPStates set mrid = null where id = @id", "id", Int(row, "id"));
            return result;
        }

        public ResultOperation StopBP(int idBP)
        {
            bool found = SecExecute("update MODES_BPStates set stopped = 1 where id = @id", "id", idBP) > 0;
            return Done(found, found ? null : "Бизнес-процесс не найден");
        }

        /// <summary>
        /// Снимает блокировку процессов станции (или всех станций при inner = null) на дату; чужую блокировку - только принудительно.
        /// </summary>
        public ResultOperation UnBlockBProcess(int? inner, DateTime dt, bool forced)
        {
            var rows = SecRows("select * from MODES_BPStates where blockedBy is not null")
                .Where(r => Date(r, "dt") == dt && (inner == null || Int(r, "inner") == inner.Value)).ToList();
            DataRow alien = rows.FirstOrDefault(r => Str(r, "blockedBy") != Login);
            if (alien != null && !forced)
                return Done(false, string.Format("Бизнес-процесс станции {0} заблокирован пользователем {1}", Int(alien, "inner"), Str(alien, "blockedBy")));
            foreach (DataRow row in rows)
                SecExecute("update MODES_BPStates set blockedBy = null where id = @id", "id", Int(row, "id"));
            return Done(true);
        }

        public ResultOperation BlockBProcess(int inner, DateTime dt, int? idTask)
        {
            DataRow row = StateRow(inner, dt);
            if (row == null)
            {
                SecExecute("insert into MODES_BPStates ([inner], dt, stage, idTask, blockedBy) values (@inner, @dt, -1, @idTask, @login)",
                    "inner", inner, "dt", dt, "idTask", idTask, "login", Login);
                return Done(true);
            }
            if (!row.IsNull("blockedBy") && Str(row, "blockedBy") != Login)
                return Done(false, string.Format("Бизнес-процесс станции {0} заблокирован пользователем {1}", inner, Str(row, "blockedBy")));
            SecExecute("update MODES_BPStates set blockedBy = @login, idTask = @idTask where id = @id", "login", Login, "idTask", idTask, "id", Int(row, "id"));
            return Done(true);
        }

        private List<BusinessProcess> ReadModel()
        {
            return SecRows("select id, name, idTask from MODES_BP order by id").Select(r => new BusinessProcess
            {
                Id = Int(r, "id"), Name = Str(r, "name"), Task = (ModesTaskType)Int(r, "idTask"),
                Stations = SecRows("select [inner] from MODES_BPStations where idBP = @id order by [inner]", "id", Int(r, "id")).Select(s => Int(s, "inner")).ToList()
            }).ToList();
        }

        public List<BusinessProcess> GetModel()
        {
            return ReadModel();
        }

        /// <summary>
        /// Записывает процессы (id = 0 - новый процесс) с их станциями.
        /// </summary>
        public ResultOperation SetModel(List<BusinessProcess> bps)
        {
            foreach (BusinessProcess bp in bps)
            {
                if (bp.Id == 0)
                    bp.Id = Convert.ToInt32(Db.ExecuteScalar(Db.GetSqlStringCommand("select ifnull(max(id), 0) + 1 from MODES_BP")));
                SecExecute("delete from MODES_BP where id = @id", "id", bp.Id);
                SecExecute("delete from MODES_BPStations where idBP = @id", "id", bp.Id);
                SecExecute("insert into MODES_BP (id, name, idTask) values (@id, @name, @idTask)", "id", bp.Id, "name", bp.Name, "idTask", (int)bp.Task);
                foreach (int inner in bp.Stations)
                    SecExecute("insert into MODES_BPStations (idBP, [inner]) values (@id, @inner)", "id", bp.Id, "inner", inner);
            }
            return Done(true);
        }

        /// <summary>
        /// Включает станции в процессы или исключает из них.
        /// </summary>
        public ResultOperation SetBPContent(BPRefine[] bpr)
        {
            foreach (BPRefine refine in bpr)
            {
                SecExecute("delete from MODES_BPStations where idBP = @id and [inner] = @inner", "id", refine.IdBP, "inner", refine.IdInner);
                if (refine.Include)
                    SecExecute("insert into MODES_BPStations (idBP, [inner]) values (@id, @inner)", "id", refine.IdBP, "inner", refine.IdInner);
            }
            return Done(true);
        }

        /// <summary>
        /// Процессы, в которых есть станции пользователя.
        /// </summary>
        public List<BusinessProcess> GetModelByUser()
        {
            return ReadModel().Where(bp => bp.Stations.Any(UserInfoRoles.ControlledStations.Contains)).ToList();
        }

        /// <summary>
        /// Неостановленные процессы станций с датами в периоде.
        /// </summary>
        public List<BPStationState> GetActiveBusinessProcess(DateTime dtStart, DateTime dtEnd)
        {
            return SecRows("select * from MODES_BPStates where stopped = 0 order by dt, [inner]").Select(ToState)
                .Where(s => s.Dt >= dtStart && s.Dt <= dtEnd).ToList();
        }

        public BPStationState GetBPStationStage(int idInner, DateTime dt)
        {
            DataRow row = StateRow(idInner, dt);
            return row == null ? null : ToState(row);
        }

        public ResultOperation SetBPStationStage(int idInner, int idStage, DateTime dt, Guid? mrid, string comment, int idPH)
        {
            DataRow row = StateRow(idInner, dt);
            string uid = mrid == null ? null : mrid.Value.ToString();
            if (row == null)
                SecExecute("insert into MODES_BPStates ([inner], dt, stage, mrid, comment, idPH) values (@inner, @dt, @stage, @mrid, @comment, @idPH)",
                    "inner", idInner, "dt", dt, "stage", idStage, "mrid", uid, "comment", comment, "idPH", idPH);
            else
                SecExecute("update MODES_BPStates set stage = @stage, mrid = @mrid, comment = @comment, idPH = @idPH, stopped = 0 where id = @id",
                    "stage", idStage, "mrid", uid, "comment", comment, "idPH", idPH, "id", Int(row, "id"));
            return Done(true);
        }

        public ResultOperation DeleteBPByDay(int idInner, DateTime dt)
        {
            DataRow row = StateRow(idInner, dt);
            if (row != null)
                SecExecute("delete from MODES_BPStates where id = @id", "id", Int(row, "id"));
            return Done(true);
        }

        #endregion

        #region СДК

        private static SdcListItem ToSdcItem(DataRow r)
        {
            return new SdcListItem
            {
                Uid = Guid.Parse(Str(r, "uid")), PackUid = Guid.Parse(Str(r, "packMrid")), GouId = Str(r, "gouId"),
                Dt = Date(r, "dt").Value, Name = Str(r, "name"), ProceedState = (SdcProceedState)Int(r, "proceedState")
            };
        }

        private SdcPackAgrInfo ToSdcPack(DataRow r)
        {
            return new SdcPackAgrInfo
            {
                Mrid = Guid.Parse(Str(r, "mrid")), Day = Date(r, "day").Value, IdGate = Int(r, "idGate"), Name = Str(r, "name"),
                DeliveryState = (SdcPackDeliveredState)Int(r, "deliveryState"), DeliveryDt = Date(r, "deliveryDt"),
                DeliveryMessage = Str(r, "deliveryMessage"), ProceedState = (SdcProceedState)Int(r, "proceedState"),
                Items = SecRows("select * from SDC_Items where packMrid = @mrid order by dt, name", "mrid", Str(r, "mrid")).Select(ToSdcItem).ToArray()
            };
        }

        private static ResultOperation<T> SdcResult<T>(T result)
        {
            return new ResultOperation<T> { Completed = true, Result = result };
        }

        private void SdcHistory(Guid uid, string user, string description)
        {
            SecExecute("insert into SDC_History (uid, dt, user, description) values (@uid, @dt, @user, @description)",
                "uid", uid.ToString(), "dt", DateTime.UtcNow, "user", user, "description", description);
        }

        /// <summary>
        /// СДК с датами в периоде (включительно) по списку ГОУ (null или пустой - все).
        /// </summary>
        public ResultOperation<SdcListItem[]> GetSdcList(DateTime dt1, DateTime dt2, string[] gouIds)
        {
            return SdcResult(SecRows("select * from SDC_Items order by dt, name").Select(ToSdcItem)
                .Where(i => i.Dt >= dt1 && i.Dt <= dt2 && (gouIds == null || gouIds.Length == 0 || gouIds.Contains(i.GouId))).ToArray());
        }

        public ResultOperation<SdcPackAgrInfo[]> GetSdcPackAgrInfo(DateTime day, int idGate)
        {
            return SdcResult(SecRows("select * from SDC_Packs where idGate = @idGate order by name", "idGate", idGate)
                .Where(r => Date(r, "day") == day).Select(ToSdcPack).ToArray());
        }

        public ResultOperation<SdcListItem[]> GetSdcByUid(IList<Guid> uids)
        {
            return SdcResult(SecRows("select * from SDC_Items order by dt, name").Select(ToSdcItem).Where(i => uids.Contains(i.Uid)).ToArray());
        }

        public ResultOperation<SdcPackAgrInfo> GetSdcPackAgrInfoByUid(Guid uid)
        {
            SdcPackAgrInfo pack = SecRows("select * from SDC_Packs where mrid = @mrid", "mrid", uid.ToString()).Select(ToSdcPack).FirstOrDefault();
            return new ResultOperation<SdcPackAgrInfo> { Completed = pack != null, Result = pack, Message = pack == null ? "Пакет СДК не найден" : null };
        }

        public ResultOperation<SdcChangeInfo[]> GetSdcHistoryByUid(IList<Guid> uids)
        {
            return SdcResult(SecRows("select * from SDC_History order by dt, rowid").Select(r => new SdcChangeInfo
            {
                Uid = Guid.Parse(Str(r, "uid")), Dt = Date(r, "dt").Value, User = Str(r, "user"), Description = Str(r, "description")
            }).Where(c => uids.Contains(c.Uid)).ToArray());
        }

        /// <summary>
        /// Версии пакетов СДК дня с данным назначением для клиента шлюза.
        /// </summary>
        public GateTaskVersion[] GetSdcVersionByDay(DateTime dt, SdcPurpose purpose, string clientId)
        {
            return SecRows("select * from SDC_Packs where purpose = @purpose and clientId = @clientId order by version",
                    "purpose", (int)purpose, "clientId", clientId)
                .Where(r => Date(r, "day") == dt && !r.IsNull("version"))
                .Select(r => new GateTaskVersion { ClientId = clientId, Description = Str(r, "name"), Version = Date(r, "version").Value }).ToArray();
        }

        public Modes.Sdc.ResultOperation SetSdcPackDeliveryState(Guid packUid, SdcPackDeliveredState state, DateTime dt, string message, string user)
        {
            if (SecExecute("update SDC_Packs set deliveryState = @state, deliveryDt = @dt, deliveryMessage = @message where mrid = @mrid",
                    "state", (int)state, "dt", dt, "message", message, "mrid", packUid.ToString()) == 0)
                return new Modes.Sdc.ResultOperation { Completed = false, Message = "Пакет СДК не найден" };
            SdcHistory(packUid, user, "Статус доставки: " + state + (message == null ? "" : " (" + message + ")"));
            return new Modes.Sdc.ResultOperation { Completed = true };
        }

        public Modes.Sdc.ResultOperation SetSdcProceedState(SdcListItem[] items, string user)
        {
            foreach (SdcListItem item in items)
            {
                if (SecExecute("update SDC_Items set proceedState = @state where uid = @uid", "state", (int)item.ProceedState, "uid", item.Uid.ToString()) == 0)
                    return new Modes.Sdc.ResultOperation { Completed = false, Message = "СДК не найден: " + item.Uid };
                SdcHistory(item.Uid, user, "Статус согласования: " + item.ProceedState);
            }
            return new Modes.Sdc.ResultOperation { Completed = true };
        }

        public Modes.Sdc.ResultOperation SetSdcPackProceedState(SdcPackAgrInfo sdcPack, string user)
        {
            if (SecExecute("update SDC_Packs set proceedState = @state where mrid = @mrid", "state", (int)sdcPack.ProceedState, "mrid", sdcPack.Mrid.ToString()) == 0)
                return new Modes.Sdc.ResultOperation { Completed = false, Message = "Пакет СДК не найден" };
            SdcHistory(sdcPack.Mrid, user, "Статус согласования: " + sdcPack.ProceedState);
            return new Modes.Sdc.ResultOperation { Completed = true };
        }

        #endregion
    }
}
