// Stand-in for the central Modes server (Modes.NetAccess.ServiceClient), part: Core.
// The server is not available here. This plain stand-in answers in-process over the server's database:
// the folder named by the environment variable MODES_SERVER_DATA holds <serverName>.db; when it is missing
// but <serverName>.sql is there, the database is created from the project's schema (ModesSchema.sql) and
// that SQL (the server's data) is run once. With neither file the server is unreachable.
// The stand-in answers through the project's database managers over Db; after the writes the server
// announces to its clients it raises OnServiceEvent (RaiseServiceEvent).
// GetModelData/SetModelData: each area answers its own model types in a partial method
// (GetModelData<Area>/SetModelData<Area>, setting result when the type is its own); the rest are kept
// here as XML by DataModelType (LoadModels/SaveModels).
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using Modes.MdModules;
using Renteza.Modes.Event.Filtration;

namespace Modes.NetAccess
{
    public partial class ServiceClient : IServiceClient
    {
        private bool _active;
        private string _serverName;
        private ModesUserInfo _userInfoRoles;

        public ServiceClient()
        {
        }

        private Database _db;

        /// <summary>
        /// База данных сервера (задается при подключении); закрытый канал к ней не пускает, как закрытый канал WCF.
        /// </summary>
        internal Database Db
        {
            get
            {
                if (_db != null && !_active)
                {
                    throw new System.ServiceModel.CommunicationObjectFaultedException(string.Format("Канал связи с сервером '{0}' закрыт", _serverName));
                }
                return _db;
            }
            private set { _db = value; }
        }

        /// <summary>
        /// Логин подключенного пользователя (в нижнем регистре).
        /// </summary>
        internal string Login { get; private set; }

        /// <summary>
        /// Рассылает клиенту событие сервера.
        /// </summary>
        internal void RaiseServiceEvent(MEvent e)
        {
            var handler = OnServiceEvent;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Сервер закрыл канал (обрыв связи): клиент получает OnClose.
        /// </summary>
        internal void Abort()
        {
            _active = false;
            var handler = OnClose;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private static string ServerFile(string serverName, string extension)
        {
            string folder = Environment.GetEnvironmentVariable("MODES_SERVER_DATA");
            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(serverName))
            {
                return null;
            }
            return Path.Combine(folder, serverName + extension);
        }

        /// <summary>
        /// Открывает базу сервера, создавая ее по схеме и данным сервера при первом обращении.
        /// </summary>
        private static Database OpenServer(string serverName)
        {
            string db = ServerFile(serverName, ".db");
            string sql = ServerFile(serverName, ".sql");
            if (db == null || (!File.Exists(db) && !File.Exists(sql)))
            {
                throw new System.ServiceModel.EndpointNotFoundException(string.Format("Сервер '{0}' недоступен", serverName));
            }
            if (File.Exists(db))
            {
                return ManagerLocalCash.CreateDatabase(db);
            }
            Database database = ManagerLocalCash.CreateDatabase(db);
            ManagerLocalCash.ExecuteScript(database, File.ReadAllText(sql));
            return database;
        }

        private void Connect(string serverName, string login)
        {
            Db = OpenServer(serverName);
            _serverName = serverName;
            _active = true;
            Login = login == null ? null : login.ToLower();
            _userInfoRoles = ManagerLocalCash.ReadUserInfo(Db, Login);
        }

        /// <summary>
        /// Подключение с учетной записью операционной системы.
        /// </summary>
        public void LocalADConnect(string serverName, ClientType client, bool useCompress)
        {
            Connect(serverName, (Environment.UserDomainName + "\\" + Environment.UserName).ToLower());
        }

        /// <summary>
        /// Подключение по логину и паролю Modes: неверный пароль не дает прав (UserInfoRoles = null).
        /// </summary>
        public void LocalMODESConnect(string serverName, ClientType client, string login, string password, bool useCompress)
        {
            Connect(serverName, login);
            if (_userInfoRoles != null)
            {
                string hash;
                if (!ManagerLocalCash.ReadUsers(Db).TryGetValue(Login, out hash) || !string.Equals(hash, GetHashS(password ?? string.Empty)))
                {
                    _userInfoRoles = null;
                }
            }
        }

        /// <summary>
        /// Хэш пароля, как его строит фабрика: MD5 от UTF-16, шестнадцатеричной строкой.
        /// </summary>
        private static string GetHashS(string s)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.Unicode.GetBytes(s)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Проверка доступности сервера по адресу (адрес - имя сервера).
        /// </summary>
        public bool IsServerAlive(string endPoint, bool useCompress)
        {
            string db = ServerFile(endPoint, ".db");
            return db != null && (File.Exists(db) || File.Exists(ServerFile(endPoint, ".sql")));
        }

        public bool ChannelActive
        {
            get { return _active; }
        }

        public string ServerName
        {
            get { return _serverName; }
        }

        public ModesUserInfo UserInfoRoles
        {
            get { return _userInfoRoles; }
        }

        public IApiSynchronize IApiSynchronize
        {
            get { return this as IApiSynchronize; }
        }

        public event EventHandler<MEvent> OnServiceEvent;

        public event EventHandler OnClose;

        public void DisСonnect()
        {
            _active = false;
            var handler = OnClose;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public IDictionary<SyncZone, string> GetSyncZoneConfig()
        {
            return ManagerLocalCash.ReadSyncZoneConfig(Db);
        }

        public LocalCCInfo GetLocalCCInfo()
        {
            return new ManagerOptions(Db).GetLocalCCInfo(Login);
        }

        public IDictionary<string, string> GetSystemOptions(string[] options)
        {
            return new ManagerOptions(Db).GetSystemOptions(options);
        }

        public ResultOperation SetSystemOptions(IDictionary<string, string> options)
        {
            return new ResultOperation { Completed = new ManagerOptions(Db).SetSystemOptions(options) };
        }

        public ResultOperation SetLayersChange(ModesLayerChange[] change)
        {
            bool completed = new ManagerOptions(Db).SetLayersChange(change);
            RaiseServiceEvent(new MEventNSIInfo(EventType.NSIAction) { Type = NSIType.modesLayer, Date = DateTime.UtcNow, DTTarget = DateTime.UtcNow.Date, User = Login });
            return new ResultOperation { Completed = completed, CompletedMessage = completed ? null : "Слой не найден" };
        }

        /// <summary>
        /// Обслуживание базы сервера (VACUUM); время выполнения записывается в состояние обслуживания.
        /// </summary>
        public ResultOperation ExecuteMaintainDB()
        {
            Db.ExecuteNonQuery(Db.GetSqlStringCommand("VACUUM"));
            var state = LoadModels<MaintainDB.MaintainDB>(DataModelType.Maintain).FirstOrDefault() ?? new MaintainDB.MaintainDB();
            state.LastExecuted = DateTime.UtcNow;
            SaveModels(DataModelType.Maintain, new[] { state });
            return new ResultOperation { Completed = true };
        }

        partial void GetModelDataGates(DataQuery query, ref DataModel[] result);
        partial void GetModelDataMakets(DataQuery query, ref DataModel[] result);
        partial void GetModelDataPlans(DataQuery query, ref DataModel[] result);
        partial void GetModelDataSecurity(DataQuery query, ref DataModel[] result);
        partial void SetModelDataGates(DataModel[] models, ref ResultOperation result);
        partial void SetModelDataMakets(DataModel[] models, ref ResultOperation result);
        partial void SetModelDataPlans(DataModel[] models, ref ResultOperation result);
        partial void SetModelDataSecurity(DataModel[] models, ref ResultOperation result);

        public DataModel[] GetModelData(DataQuery query)
        {
            DataModel[] result = null;
            GetModelDataGates(query, ref result);
            GetModelDataMakets(query, ref result);
            GetModelDataPlans(query, ref result);
            GetModelDataSecurity(query, ref result);
            if (result != null)
            {
                return result;
            }
            if (query.ModelType == DataModelType.Maintain)
            {
                return LoadModels<MaintainDB.MaintainDB>(DataModelType.Maintain).ToArray<DataModel>();
            }
            return new DataModel[0];
        }

        public ResultOperation SetModelData(DataModel[] models)
        {
            ResultOperation result = null;
            SetModelDataGates(models, ref result);
            SetModelDataMakets(models, ref result);
            SetModelDataPlans(models, ref result);
            SetModelDataSecurity(models, ref result);
            if (result != null)
            {
                return result;
            }
            if (models != null && models.Length > 0 && models.All(n => n is MaintainDB.MaintainDB))
            {
                SaveModels(DataModelType.Maintain, models.Cast<MaintainDB.MaintainDB>().ToArray());
                return new ResultOperation { Completed = true };
            }
            return new ResultOperation { Completed = false, CompletedMessage = "Модель данных не поддерживается" };
        }

        /// <summary>
        /// Модели вида modelType, сохраненные SaveModels.
        /// </summary>
        internal T[] LoadModels<T>(DataModelType modelType) where T : DataModel
        {
            DbCommand cmd = Db.GetSqlStringCommand("select data from MODES_ModelData where modelType = @modelType order by rowid");
            Db.AddInParameter(cmd, "modelType", DbType.Int32, (int)modelType);
            var serializer = new XmlSerializer(typeof(T));
            return Db.ExecuteDataSet(cmd).Tables[0].Rows.Cast<DataRow>()
                .Select(row => (T)serializer.Deserialize(new StringReader((string)row["data"]))).ToArray();
        }

        /// <summary>
        /// Заменяет все модели вида modelType переданными.
        /// </summary>
        internal void SaveModels<T>(DataModelType modelType, T[] models) where T : DataModel
        {
            DbCommand cmd = Db.GetSqlStringCommand("delete from MODES_ModelData where modelType = @modelType");
            Db.AddInParameter(cmd, "modelType", DbType.Int32, (int)modelType);
            Db.ExecuteNonQuery(cmd);
            var serializer = new XmlSerializer(typeof(T));
            foreach (T model in models)
            {
                var text = new StringWriter();
                serializer.Serialize(text, model);
                cmd = Db.GetSqlStringCommand("insert into MODES_ModelData (modelType, data) values (@modelType, @data)");
                Db.AddInParameter(cmd, "modelType", DbType.Int32, (int)modelType);
                Db.AddInParameter(cmd, "data", DbType.String, text.ToString());
                Db.ExecuteNonQuery(cmd);
            }
        }

        public IList<ModesLayer> GetLayers()
        {
            return new ManagerOptions(Db).GetLayers();
        }

        public List<ModesLayer> GetLayersByArea(int idArea)
        {
            return new ManagerOptions(Db).GetLayersByArea(idArea);
        }

        public ModesLayer GetModesLayerById(int idLayer)
        {
            return new ManagerOptions(Db).GetModesLayerById(idLayer);
        }

        public ModesTask GetModesTaskById(int idTask)
        {
            return new ManagerOptions(Db).GetModesTaskById(idTask);
        }

        public LocalCCInfo GetLocalCCInfo(string login)
        {
            return new ManagerOptions(Db).GetLocalCCInfo(login);
        }
    }
}
