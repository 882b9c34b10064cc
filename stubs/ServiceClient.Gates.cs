// Stand-in for the central Modes server (Modes.NetAccess.ServiceClient), part: Gates.
// See ServiceClient.cs: the stand-in answers in-process over the server database.
// Here: gateways and their versions, the event journal, export and inter-level settings, news,
// reports and the gate schedule.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System;
using System.Security.Cryptography.X509Certificates;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.CSV;
using Modes.DataAccess;
using Modes.DataAccess.News;
using Modes.InterLevel;
using Modes.MdModules;
using Renteza.Modes.Event.Filtration;

namespace Modes.NetAccess
{
    public partial class ServiceClient
    {
        /// <summary>
        /// Записывает событие в журнал сервера и рассылает его клиенту.
        /// Плановый график (MEventPG) журналится так, как его читает GetPlanSlice:
        /// message - clientId, host - текст, параметры 1 - тип, 2 - сутки, 3 - шлюз.
        /// </summary>
        public void GenerateEvent(MEvent newEvent)
        {
            MEventPG pg = newEvent as MEventPG;
            DbCommand cmd = Db.GetSqlStringCommand("insert into MODES_Event (evId, dt, message, host) values (@evId, @dt, @message, @host); select last_insert_rowid();");
            Db.AddInParameter(cmd, "evId", DbType.Int32, newEvent.Id);
            Db.AddInParameter(cmd, "dt", DbType.DateTime, DateTime.UtcNow);
            Db.AddInParameter(cmd, "message", DbType.String, pg != null ? pg.clientId : newEvent.Message);
            Db.AddInParameter(cmd, "host", DbType.String, pg != null ? pg.Message : newEvent.Host);
            long idEvent = Convert.ToInt64(Db.ExecuteScalar(cmd));
            if (pg != null)
            {
                var values = new[] { ((int)pg.Type).ToString(), pg.Day.ToString("s"), pg.idGate.ToString() };
                for (int i = 0; i < values.Length; i++)
                {
                    cmd = Db.GetSqlStringCommand("insert into MODES_EventParams (idEvent, idParam, value) values (@idEvent, @idParam, @value)");
                    Db.AddInParameter(cmd, "idEvent", DbType.Int64, idEvent);
                    Db.AddInParameter(cmd, "idParam", DbType.Int32, i + 1);
                    Db.AddInParameter(cmd, "value", DbType.String, values[i]);
                    Db.ExecuteNonQuery(cmd);
                }
            }
            RaiseServiceEvent(newEvent);
        }

        /// <summary>
        /// События журнала с dtFrom по dtTo (включительно) с кодами idsEvent (null - все коды).
        /// </summary>
        public EventsDataSet GetEventsByFilter(int[] idsEvent, EventRequestType requestType, DateTime dtFrom, DateTime dtTo)
        {
            // Окно FromTo сервер берет целыми сутками: от начала суток dtFrom до конца суток dtTo.
            string sql = "select id, evId, message, host from MODES_Event where julianday(dt) >= julianday(@dtFrom) and julianday(dt) < julianday(@dtTo)";
            if (idsEvent != null)
            {
                sql += " and evId in (" + string.Join(", ", idsEvent.Select((n, i) => "@ev" + i)) + ")";
            }
            DbCommand cmd = Db.GetSqlStringCommand(sql + " order by id");
            Db.AddInParameter(cmd, "dtFrom", DbType.DateTime, dtFrom.Date);
            Db.AddInParameter(cmd, "dtTo", DbType.DateTime, dtTo.Date.AddDays(1));
            for (int i = 0; idsEvent != null && i < idsEvent.Length; i++)
            {
                Db.AddInParameter(cmd, "ev" + i, DbType.Int32, idsEvent[i]);
            }
            var data = new EventsDataSet();
            foreach (DataRow row in Db.ExecuteDataSet(cmd).Tables[0].Rows)
            {
                data.MODES_Event.Rows.Add(Convert.ToInt32(row["id"]), Convert.ToInt32(row["evId"]), row["message"], row["host"]);
                cmd = Db.GetSqlStringCommand("select idParam, value from MODES_EventParams where idEvent = @idEvent order by idParam");
                Db.AddInParameter(cmd, "idEvent", DbType.Int32, Convert.ToInt32(row["id"]));
                foreach (DataRow par in Db.ExecuteDataSet(cmd).Tables[0].Rows)
                {
                    data.MODES_EventParams.Rows.Add(Convert.ToInt32(row["id"]), Convert.ToInt32(par["idParam"]), par["value"]);
                }
            }
            return data;
        }

        /// <summary>
        /// Запрос на экспорт в ОИК (СК): сервер записывает запрос и выполняет его сам.
        /// </summary>
        public ResultOperation ExportDataToCK(DateTime date, ExportToCKDataType exportType, string clientId, int[] types)
        {
            DbCommand cmd = Db.GetSqlStringCommand("insert into MODES_ExportRequests (dt, exportType, clientId, types, login, dtRequest) values (@dt, @exportType, @clientId, @types, @login, @dtRequest)");
            Db.AddInParameter(cmd, "dt", DbType.DateTime, date);
            Db.AddInParameter(cmd, "exportType", DbType.Int32, (int)exportType);
            Db.AddInParameter(cmd, "clientId", DbType.String, clientId);
            Db.AddInParameter(cmd, "types", DbType.String, types == null ? null : string.Join(",", types));
            Db.AddInParameter(cmd, "login", DbType.String, Login);
            Db.AddInParameter(cmd, "dtRequest", DbType.DateTime, DateTime.UtcNow);
            Db.ExecuteNonQuery(cmd);
            return new ResultOperation { Completed = true };
        }

        public GateConnectionParam[] GetConnectionParams()
        {
            return new GateWayManagerCe(Db).GetConnectionParams();
        }

        public ResultOperation SetConnectionParams(GateConnectionParam[] modifed, int[] removed)
        {
            var result = new GateWayManagerCe(Db).SetConnectionParams(modifed, removed);
            RaiseServiceEvent(new MEventNSIInfo(EventType.NSIAction) { Type = NSIType.GateConnectionParam, Date = DateTime.UtcNow, DTTarget = DateTime.UtcNow, User = Login });
            return result;
        }

        public GateWay[] GetGates()
        {
            return new GateWayManagerCe(Db).GetGates();
        }

        public ResultOperation SetGates(GateWay[] modifedGates, int[] removed)
        {
            var result = new GateWayManagerCe(Db).SetGates(modifedGates, removed);
            RaiseServiceEvent(new MEventNSIInfo(EventType.NSIAction) { Type = NSIType.GateWay, Date = DateTime.UtcNow, DTTarget = DateTime.UtcNow, User = Login });
            return result;
        }

        /// <summary>
        /// Актуальные версии данных задач шлюза по клиентам.
        /// </summary>
        public GateTaskVersion[] GetActualVersion()
        {
            return ManagerBack53500Ce.ReadVersions(Db, Db.GetSqlStringCommand("select gateTask, clientId, description, version from MODES_GateVersions order by clientId"));
        }

        public GateTaskVersion[] GetBackVersionByDay(DateTime dt, string clientId)
        {
            return new ManagerBack53500Ce(Db).GetCurrentBackVersionByDay(dt, clientId, Login);
        }

        /// <summary>
        /// Отмечает квитанции отправленными.
        /// </summary>
        public void SetAccComplete(GateTaskVersion[] task)
        {
            foreach (GateTaskVersion item in task)
            {
                DbCommand cmd = Db.GetSqlStringCommand("update MODES_GateAcc set complete = 1 where gateTask = @gateTask and clientId = @clientId and julianday(version) = julianday(@version)");
                Db.AddInParameter(cmd, "gateTask", DbType.Int32, (int)item.GateTask);
                Db.AddInParameter(cmd, "clientId", DbType.String, item.ClientId);
                Db.AddInParameter(cmd, "version", DbType.DateTime, item.Version);
                Db.ExecuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Квитанции к отправке для клиента (null - для всех).
        /// </summary>
        public GateTaskVersion[] GetAccToSend(string avalibleClientIdfiltre)
        {
            DbCommand cmd = Db.GetSqlStringCommand("select gateTask, clientId, description, version from MODES_GateAcc where complete = 0 and (@clientId is null or clientId = @clientId) order by clientId, version");
            Db.AddInParameter(cmd, "clientId", DbType.String, avalibleClientIdfiltre);
            return ManagerBack53500Ce.ReadVersions(Db, cmd);
        }

        /// <summary>
        /// Сертификаты, установленные на сервере (хранилище компьютера).
        /// </summary>
        public CertificateDescriptor[] GetServerSertificates()
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                return store.Certificates.Cast<X509Certificate2>().Select(n => new CertificateDescriptor(n)).ToArray();
            }
            finally
            {
                store.Close();
            }
        }

        public List<ReportDef> GetReportDefinitions()
        {
            return ReadReports(Db.GetSqlStringCommand("select id, name, description, macros from MODES_Reports order by id"));
        }

        /// <summary>
        /// Сохраняет имя, описание и макросы отчета и возвращает его сохраненное описание.
        /// </summary>
        public void ChangeReportDefinition(ref ReportDef reportDef)
        {
            DbCommand cmd = Db.GetSqlStringCommand("update MODES_Reports set name = @name, description = @description, macros = @macros where id = @id");
            Db.AddInParameter(cmd, "name", DbType.String, reportDef.Name);
            Db.AddInParameter(cmd, "description", DbType.String, reportDef.Description);
            Db.AddInParameter(cmd, "macros", DbType.String, reportDef.Macros);
            Db.AddInParameter(cmd, "id", DbType.Int32, reportDef.Id);
            Db.ExecuteNonQuery(cmd);
            reportDef = GetReport(reportDef.Id);
        }

        /// <summary>
        /// Отчет: построение - дело сервера, здесь возвращается сохраненное содержимое отчета.
        /// </summary>
        public Stream GenerateReport(string reportType, ReportDef reportDef)
        {
            DbCommand cmd = Db.GetSqlStringCommand("select content from MODES_Reports where id = @id");
            Db.AddInParameter(cmd, "id", DbType.Int32, reportDef.Id);
            return new MemoryStream((byte[])Db.ExecuteScalar(cmd));
        }

        public ReportDef AddReport(string name, byte[] report)
        {
            DbCommand cmd = Db.GetSqlStringCommand("insert into MODES_Reports (name, content) values (@name, @content); select last_insert_rowid();");
            Db.AddInParameter(cmd, "name", DbType.String, name);
            Db.AddInParameter(cmd, "content", DbType.Binary, report);
            return GetReport(Convert.ToInt32(Db.ExecuteScalar(cmd)));
        }

        public void RemoveReport(int reportId)
        {
            DbCommand cmd = Db.GetSqlStringCommand("delete from MODES_Reports where id = @id");
            Db.AddInParameter(cmd, "id", DbType.Int32, reportId);
            Db.ExecuteNonQuery(cmd);
        }

        public void ChangeReportDescription(int reportId, string description)
        {
            DbCommand cmd = Db.GetSqlStringCommand("update MODES_Reports set description = @description where id = @id");
            Db.AddInParameter(cmd, "description", DbType.String, description);
            Db.AddInParameter(cmd, "id", DbType.Int32, reportId);
            Db.ExecuteNonQuery(cmd);
        }

        public void ChangeReportMacros(int reportId, string macros)
        {
            DbCommand cmd = Db.GetSqlStringCommand("update MODES_Reports set macros = @macros where id = @id");
            Db.AddInParameter(cmd, "macros", DbType.String, macros);
            Db.AddInParameter(cmd, "id", DbType.Int32, reportId);
            Db.ExecuteNonQuery(cmd);
        }

        private ReportDef GetReport(int reportId)
        {
            DbCommand cmd = Db.GetSqlStringCommand("select id, name, description, macros from MODES_Reports where id = @id");
            Db.AddInParameter(cmd, "id", DbType.Int32, reportId);
            return ReadReports(cmd).FirstOrDefault();
        }

        private List<ReportDef> ReadReports(DbCommand cmd)
        {
            return Db.ExecuteDataSet(cmd).Tables[0].Rows.Cast<DataRow>().Select(row => new ReportDef
            {
                Id = Convert.ToInt32(row["id"]),
                Name = row["name"] as string,
                Description = row["description"] as string,
                Macros = row["macros"] as string
            }).ToList();
        }

        public List<ScheduleItem> GetSchedule()
        {
            return new ManagerOptions(Db).GetSchedule();
        }

        public DateTime GetScheduleVersion()
        {
            return new ManagerOptions(Db).GetScheduleVersion();
        }

        /// <summary>
        /// Категории событий журнала с кодами их событий.
        /// </summary>
        public IEventCategoryCollecton EventCategoryCollection
        {
            get
            {
                var result = new EventCategoryCollecton();
                foreach (DataRow row in Db.ExecuteDataSet(Db.GetSqlStringCommand("select id, name from MODES_EventCategories order by id")).Tables[0].Rows)
                {
                    DbCommand cmd = Db.GetSqlStringCommand("select evId from MODES_EventDefinitions where idCategory = @idCategory order by evId");
                    Db.AddInParameter(cmd, "idCategory", DbType.Int32, Convert.ToInt32(row["id"]));
                    result.Add(new CatDescription
                    {
                        Id = Convert.ToInt32(row["id"]),
                        Name = row["name"] as string,
                        EventIds = Db.ExecuteDataSet(cmd).Tables[0].Rows.Cast<DataRow>().Select(n => Convert.ToInt32(n["evId"])).ToArray()
                    });
                }
                return result;
            }
        }

        /// <summary>
        /// Модели данных этой части: фильтры событий, настройки экспорта и межуровневого обмена,
        /// новости, параметры взаимодействия со шлюзом.
        /// </summary>
        partial void GetModelDataGates(DataQuery query, ref DataModel[] result)
        {
            switch (query.ModelType)
            {
                case DataModelType.EventFilter:
                    result = LoadModels<EventFilter>(query.ModelType);
                    break;
                case DataModelType.ExportObjectMapping:
                    result = LoadModels<ExportObjectMapping>(query.ModelType);
                    break;
                case DataModelType.ExportParamMapping:
                    result = LoadModels<ExportParamMapping>(query.ModelType);
                    break;
                case DataModelType.Templates:
                    int[] ids = ((DataQueryIds)query).Ids;
                    result = LoadModels<CSVTemplate>(query.ModelType).Where(n => ids == null || ids.Contains(n.Id)).ToArray();
                    break;
                case DataModelType.InterlevelAbonent:
                    result = LoadModels<InterLevelAbonent>(query.ModelType);
                    break;
                case DataModelType.CKExportShedule:
                    result = LoadModels<CKExportShedule>(query.ModelType);
                    break;
                case DataModelType.News:
                    var dates = (DataQueryDate)query;
                    result = new ManagerNews(false, Db).GetNewsByUser(Login, dates.From.Value, dates.To);
                    break;
                case DataModelType.GetLastNewsVersion:
                    result = new ManagerNews(false, Db).GetNewsVersionsByLogin(Login, ((DataQueryString)query).Param);
                    break;
                case DataModelType.GateInteractionOptions:
                case DataModelType.GateOpts:
                    GateInteractionOptions options = new GateWayManagerCe(Db).GetGateOptions();
                    result = options == null ? new DataModel[0] : new DataModel[] { options };
                    break;
            }
        }

        partial void SetModelDataGates(DataModel[] models, ref ResultOperation result)
        {
            if (SaveModelsOf<EventFilter>(models, DataModelType.EventFilter)
                || SaveModelsOf<ExportObjectMapping>(models, DataModelType.ExportObjectMapping)
                || SaveModelsOf<ExportParamMapping>(models, DataModelType.ExportParamMapping)
                || SaveModelsOf<CSVTemplate>(models, DataModelType.Templates)
                || SaveModelsOf<InterLevelAbonent>(models, DataModelType.InterlevelAbonent)
                || SaveModelsOf<CKExportShedule>(models, DataModelType.CKExportShedule)
                || SaveModelsOf<GateInteractionOptions>(models, DataModelType.GateInteractionOptions))
            {
                result = new ResultOperation { Completed = true };
            }
        }

        /// <summary>
        /// Сохраняет модели, если массив - массив моделей T (по типу массива, так что и пустой).
        /// </summary>
        private bool SaveModelsOf<T>(DataModel[] models, DataModelType modelType) where T : DataModel
        {
            T[] typed = models as T[];
            if (typed == null)
            {
                return false;
            }
            SaveModels(modelType, typed);
            return true;
        }
    }
}
