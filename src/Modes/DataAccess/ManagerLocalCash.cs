/*
 * Manages the offline cache, a SQLite file in the user's application-data folder. DatabaseStorage
 * opens the file lazily and builds it from the embedded schema script when the file is missing.
 * Small settings live as name/value rows in MODES_DbInfo, read and written through GetInfo and
 * SetInfo: the source server, the server database uid and the offline start time. The internal
 * static readers take a Database argument, so the same code reads any database that has these
 * tables. ReplaceTables refills cache tables from a DataSet, and ClearOfflineWork drops the
 * offline markers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.Common;

namespace Modes.DataAccess
{
    /// <summary>
    /// Локальный кэш (база данных автономной работы): файл ModesCache.db в папке Modes
    /// данных приложения пользователя.
    /// </summary>
    public class ManagerLocalCash : IDisposable
    {
        private const string CacheFileName = "ModesCache.db";

        private readonly string _path;
        /// <summary>
        /// This field is null until the first read of DatabaseStorage, and null again after
        /// Dispose; the next read then makes a new Database for the same path.
        /// </summary>
        private Database _database;

        public ManagerLocalCash()
        {
            // Only the folder is created here, and CreateDirectory does nothing when the folder
            // already exists. The file itself is made on first use of DatabaseStorage.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Modes");
            Directory.CreateDirectory(folder);
            _path = Path.Combine(folder, CacheFileName);
        }

        /// <summary>
        /// Открывает базу SQLite по пути; если файла нет, создает его по схеме (ModesSchema.sql).
        /// </summary>
        internal static Database CreateDatabase(string path)
        {
            // Existence is read before the Database object is made, so only a file that was
            // missing at entry gets the schema. An existing but empty file is left for
            // TryCheckWithRevers.
            bool exists = File.Exists(path);
            var db = new Database(path);
            if (!exists)
            {
                CreateSchema(db);
            }
            return db;
        }

        /// <summary>
        /// Выполняет текст SQL: одна команда на каждую ';' в конце строки.
        /// </summary>
        internal static void ExecuteScript(Database db, string script)
        {
            var statement = new System.Text.StringBuilder();
            // Carriage returns are dropped first, so scripts with CRLF or LF line ends split the
            // same way.
            foreach (string line in script.Replace("\r", "").Split('\n'))
            {
                // Blank lines and "--" lines are skipped only between statements. Inside a
                // statement they are kept and sent with it.
                if (statement.Length == 0 && (line.Trim().Length == 0 || line.TrimStart().StartsWith("--")))
                {
                    continue;
                }
                statement.AppendLine(line);
                // A statement ends only at a line whose last non-space character is ';'. So "a; b"
                // on one line stays joined with the following lines, and "create table T ("
                // followed by "x int);" runs once, at the second line.
                if (line.TrimEnd().EndsWith(";"))
                {
                    db.ExecuteNonQuery(db.GetSqlStringCommand(statement.ToString()));
                    statement.Clear();
                }
            }
            // Trailing text without a closing ';' is still run as a last statement.
            if (statement.ToString().Trim().Length > 0)
            {
                db.ExecuteNonQuery(db.GetSqlStringCommand(statement.ToString()));
            }
        }

        private static void CreateSchema(Database db)
        {
            // GetManifestResourceStream returns null when no resource has this exact name, and the
            // StreamReader constructor then throws ArgumentNullException.
            using (Stream stream = typeof(ManagerLocalCash).Assembly.GetManifestResourceStream("ModesSchema.sql"))
            using (var reader = new StreamReader(stream))
            {
                ExecuteScript(db, reader.ReadToEnd());
            }
        }

        /// <summary>
        /// База данных кэша.
        /// </summary>
        public Database DatabaseStorage
        {
            get
            {
                if (_database == null)
                {
                    _database = CreateDatabase(_path);
                }
                return _database;
            }
        }

        public void Dispose()
        {
            // подключения открываются на каждую команду: держать нечего
            _database = null;
        }

        /// <summary>
        /// Файл кэша без таблиц (создание было прервано) заполняется схемой заново.
        /// </summary>
        public void TryCheckWithRevers()
        {
            try
            {
                var db = DatabaseStorage;
                // A file with no tables at all is treated as an interrupted creation. A file with
                // some tables is left alone, even if only part of the schema is there.
                object count = db.ExecuteScalar(db.GetSqlStringCommand("select count(*) from sqlite_master where type = 'table'"));
                if (Convert.ToInt32(count) == 0)
                {
                    CreateSchema(db);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as a warning and not rethrown, so the caller carries on.
                // CheckDB reports whether the database is usable.
                Logger.LogWrite(ELevel.Warn, ETaskType.modes, "Локальная база данных не открывается: " + ex.Message);
            }
        }

        public bool CheckDB()
        {
            try
            {
                var db = DatabaseStorage;
                // ExecuteScalar takes the first row, which integrity_check sets to "ok" only when
                // it finds no problems.
                object res = db.ExecuteScalar(db.GetSqlStringCommand("PRAGMA integrity_check"));
                if (!string.Equals(Convert.ToString(res), "ok", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
                DbCommand cmd = db.GetSqlStringCommand("select count(*) from sqlite_master where type = 'table' and name = @name");
                db.AddInParameter(cmd, "name", DbType.String, "MODES_DbInfo");
                // Besides passing the check, the file must contain the MODES_DbInfo table, so a
                // fresh empty SQLite file fails here.
                return Convert.ToInt32(db.ExecuteScalar(cmd)) == 1;
            }
            catch (Exception ex)
            {
                // Any exception, including a file that cannot be opened, gives false instead of
                // propagating.
                Logger.LogWrite(ELevel.Error, ETaskType.modes, "Проверка локальной базы данных: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Пустая строка, если кэш заполнен с этого сервера, иначе текст ошибки.
        /// </summary>
        public string IsServerInDBCe(string server)
        {
            string cached = GetInfo(DatabaseStorage, "server");
            // A null or empty server entry means the cache was never filled.
            if (string.IsNullOrEmpty(cached))
            {
                return "Локальная база данных не заполнена.";
            }
            // The names are compared without case, so a cached "Srv" and a requested "SRV" match
            // and the result is the empty string.
            if (!string.Equals(cached, server, StringComparison.OrdinalIgnoreCase))
            {
                return string.Format("Локальная база данных заполнена с сервера '{0}', а не '{1}'.", cached, server);
            }
            return string.Empty;
        }

        /// <summary>
        /// Пользователи кэша: логин -> хэш пароля.
        /// </summary>
        public Dictionary<string, string> GetUsers()
        {
            return ReadUsers(DatabaseStorage);
        }

        internal static Dictionary<string, string> ReadUsers(Database db)
        {
            var users = new Dictionary<string, string>();
            foreach (DataRow row in db.ExecuteDataSet(db.GetSqlStringCommand("select login, passwordHash from MODES_Users")).Tables[0].Rows)
            {
                // Logins are lowercased, so two rows differing only in case collapse to one key,
                // with the later row winning. A non-string hash becomes null through 'as'.
                users[((string)row["login"]).ToLower()] = row["passwordHash"] as string;
            }
            return users;
        }

        public ModesUserInfo GetUserInfo(string login)
        {
            return ReadUserInfo(DatabaseStorage, login);
        }

        /// <summary>
        /// Пользователь с ролями и станциями из таблиц пользователей (кэша или сервера); null, если его нет.
        /// </summary>
        internal static ModesUserInfo ReadUserInfo(Database db, string login)
        {
            // A null login returns null before any query runs.
            if (login == null)
            {
                return null;
            }
            // Both sides are lowercased, so the lookup ignores case. If several rows match, only
            // the first one returned is used.
            DbCommand cmd = db.GetSqlStringCommand("select idUser, login, name, description, userUid from MODES_Users where lower(login) = @login");
            db.AddInParameter(cmd, "login", DbType.String, login.ToLower());
            DataTable users = db.ExecuteDataSet(cmd).Tables[0];
            if (users.Rows.Count == 0)
            {
                return null;
            }
            DataRow user = users.Rows[0];
            var info = new ModesUserInfo
            {
                UserId = Convert.ToInt32(user["idUser"]),
                Login = ((string)user["login"]).ToLower(),
                Name = user["name"] as string,
                Description = user["description"] as string,
                SqlDataBaseUID = ParseGuid(GetInfo(db, "sqlUid"))
            };
            info.UserUid = ParseGuid(user["userUid"] as string);

            cmd = db.GetSqlStringCommand("select role from MODES_UserRoles where idUser = @id");
            db.AddInParameter(cmd, "id", DbType.Int32, info.UserId);
            foreach (DataRow row in db.ExecuteDataSet(cmd).Tables[0].Rows)
            {
                AuthRoles role;
                // Role names that are not AuthRoles members are skipped, and a role listed twice
                // is added once.
                if (Enum.TryParse((string)row["role"], out role) && !info.Roles.Contains(role))
                {
                    info.Roles.Add(role);
                }
            }

            cmd = db.GetSqlStringCommand("select [inner] from MODES_UserStations where idUser = @id");
            db.AddInParameter(cmd, "id", DbType.Int32, info.UserId);
            foreach (DataRow row in db.ExecuteDataSet(cmd).Tables[0].Rows)
            {
                // Stations are added as read, and duplicates are not removed.
                info.ControlledStations.Add(Convert.ToInt32(row["inner"]));
            }

            cmd = db.GetSqlStringCommand("select [inner], role from MODES_UserExcludeRoles where idUser = @id");
            db.AddInParameter(cmd, "id", DbType.Int32, info.UserId);
            foreach (DataRow row in db.ExecuteDataSet(cmd).Tables[0].Rows)
            {
                // Exclusions are grouped by station: rows (5, "A") and (5, "B") give
                // ExcludeRoles[5] = ["A", "B"]. Role names stay strings and are not checked
                // against AuthRoles.
                int inner = Convert.ToInt32(row["inner"]);
                List<string> roles;
                if (!info.ExcludeRoles.TryGetValue(inner, out roles))
                {
                    info.ExcludeRoles.Add(inner, roles = new List<string>());
                }
                roles.Add((string)row["role"]);
            }
            return info;
        }

        private static Guid ParseGuid(string text)
        {
            Guid uid;
            // Null, empty or malformed text gives Guid.Empty instead of an exception.
            return Guid.TryParse(text, out uid) ? uid : Guid.Empty;
        }

        /// <summary>
        /// Запоминает начало автономной работы; уже записанное начало не меняется до синхронизации.
        /// </summary>
        public void SetStartOfflineTime(DateTime dt)
        {
            // Only the first call after ClearOfflineWork stores a value, so later calls keep the
            // earliest start.
            if (GetStartOffline() == null)
            {
                // The time is stored as UTC in round-trip "o" format, so the text ends in 'Z' and
                // does not depend on culture.
                SetInfo(DatabaseStorage, "startOffline", dt.ToUniversalTime().ToString("o"));
            }
        }

        public DateTime? GetStartOffline()
        {
            string value = GetInfo(DatabaseStorage, "startOffline");
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            // RoundtripKind honours the 'Z', so the result has Kind Utc, and a caller that wants
            // local time must convert it.
            return DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
        }

        /// <summary>
        /// Счетчики идентификаторов (sqlite_sequence) не должны отставать от уже записанных строк
        /// (строки, пришедшие с сервера, пишутся со своими идентификаторами).
        /// </summary>
        public void FixIdentityBug()
        {
            var db = DatabaseStorage;
            // sqlite_sequence exists only once some table uses AUTOINCREMENT; without it there is
            // nothing to adjust.
            if (Convert.ToInt32(db.ExecuteScalar(db.GetSqlStringCommand("select count(*) from sqlite_master where name = 'sqlite_sequence'"))) == 0)
            {
                return;
            }
            foreach (DataRow row in db.ExecuteDataSet(db.GetSqlStringCommand("select name from sqlite_sequence")).Tables[0].Rows)
            {
                // Closing brackets are doubled so the name can sit inside [ ] in the SQL text. The
                // @name parameter keeps the raw name.
                string table = ((string)row["name"]).Replace("]", "]]");
                DbCommand cmd = db.GetSqlStringCommand(string.Format(
                    "update sqlite_sequence set seq = (select max(rowid) from [{0}]) where name = @name and seq < (select max(rowid) from [{0}])", table));
                db.AddInParameter(cmd, "name", DbType.String, (string)row["name"]);
                db.ExecuteNonQuery(cmd);
            }
        }

        public IDictionary<SyncZone, string> GetSyncZoneConfig()
        {
            return ReadSyncZoneConfig(DatabaseStorage);
        }

        /// <summary>
        /// Настройки перевода поясного времени по синхронным зонам (кэша или сервера).
        /// </summary>
        internal static IDictionary<SyncZone, string> ReadSyncZoneConfig(Database db)
        {
            var config = new Dictionary<SyncZone, string>();
            foreach (DataRow row in db.ExecuteDataSet(db.GetSqlStringCommand("select zone, config from MODES_SyncZoneConfig")).Tables[0].Rows)
            {
                // The stored integer is cast to SyncZone without a check, and a repeated zone
                // keeps the last row read.
                config[(SyncZone)Convert.ToInt32(row["zone"])] = row["config"] as string;
            }
            return config;
        }

        public ICollection<string> GetConnectionEndPoins()
        {
            var db = DatabaseStorage;
            // Endpoints come back in whatever order the query returns them.
            return db.ExecuteDataSet(db.GetSqlStringCommand("select endPoint from MODES_EndPoints")).Tables[0].Rows
                .Cast<DataRow>().Select(n => (string)n["endPoint"]).ToList();
        }

        public void SetConnectionEndPoin(string server)
        {
            var db = DatabaseStorage;
            // "insert or ignore" skips, without an error, a row that the table's constraints
            // reject.
            DbCommand cmd = db.GetSqlStringCommand("insert or ignore into MODES_EndPoints (endPoint) values (@endPoint)");
            db.AddInParameter(cmd, "endPoint", DbType.String, server);
            db.ExecuteNonQuery(cmd);
        }

        public string GetSqlUid()
        {
            string uid = GetInfo(DatabaseStorage, "sqlUid");
            // The uid is lowercased so comparisons ignore case, and the result is null when there
            // is no "sqlUid" entry.
            return uid == null ? null : uid.ToLower();
        }

        /// <summary>
        /// Версии НСИ в кэше по ключам вида "db.model_sz0".
        /// </summary>
        public Dictionary<string, DateTime> GetVersionNSI(string login)
        {
            var db = DatabaseStorage;
            var versions = new Dictionary<string, DateTime>();
            foreach (DataRow row in db.ExecuteDataSet(db.GetSqlStringCommand("select name, version from MODES_VersionNSI")).Tables[0].Rows)
            {
                // A repeated name keeps the last row read.
                versions[(string)row["name"]] = (DateTime)row["version"];
            }
            return versions;
        }

        /// <summary>
        /// Записывает версию НСИ кэша (ключи вида "db.model_sz0").
        /// </summary>
        public void SetVersionNSI(string name, DateTime version)
        {
            var db = DatabaseStorage;
            // "insert or replace" removes a row that conflicts on a unique key before inserting,
            // so a name that is already present gets the new version.
            DbCommand cmd = db.GetSqlStringCommand("insert or replace into MODES_VersionNSI (name, version) values (@name, @version)");
            db.AddInParameter(cmd, "name", DbType.String, name);
            db.AddInParameter(cmd, "version", DbType.DateTime, version);
            db.ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Адреса сервера для возврата в работу с сервером: заменяют записанные.
        /// </summary>
        public void SetConnectionEndPoins(IEnumerable<string> servers)
        {
            var db = DatabaseStorage;
            // The old list is removed first, so an empty servers list leaves no endpoints. Each
            // server then goes through SetConnectionEndPoin and its "insert or ignore".
            db.ExecuteNonQuery(db.GetSqlStringCommand("delete from MODES_EndPoints"));
            foreach (string server in servers)
            {
                SetConnectionEndPoin(server);
            }
        }

        /// <summary>
        /// Кэш заполнен с сервера server, база данных сервера sqlUid.
        /// </summary>
        public void SetServer(string server, string sqlUid)
        {
            // These are two separate writes, and each one overwrites only its own entry.
            SetInfo(DatabaseStorage, "server", server);
            SetInfo(DatabaseStorage, "sqlUid", sqlUid);
        }

        /// <summary>
        /// Забывает автономную работу (она выгружена на сервер или потеряна): начало автономной
        /// работы и архив оригиналов.
        /// </summary>
        public void ClearOfflineWork()
        {
            var db = DatabaseStorage;
            DbCommand cmd = db.GetSqlStringCommand("delete from MODES_DbInfo where name = @name");
            // Removing this entry lets the next SetStartOfflineTime store a new start.
            db.AddInParameter(cmd, "name", DbType.String, "startOffline");
            db.ExecuteNonQuery(cmd);
            db.ExecuteNonQuery(db.GetSqlStringCommand("delete from MODES_Originals"));
        }

        /// <summary>
        /// Заменяет строки таблиц tables кэша строками одноименных таблиц data (таблицы, которых в
        /// data нет, остаются пустыми).
        /// </summary>
        public void ReplaceTables(string[] tables, DataSet data)
        {
            var db = DatabaseStorage;
            foreach (string table in tables)
            {
                string name = "[" + table.Replace("]", "]]") + "]";
                // Rows are deleted before data is checked, so a table that is missing from data,
                // or empty there, ends up empty in the cache.
                db.ExecuteNonQuery(db.GetSqlStringCommand("delete from " + name));
                if (!data.Tables.Contains(table) || data.Tables[table].Rows.Count == 0)
                {
                    continue;
                }
                DataTable rows = data.Tables[table];
                // Column names come from the DataTable, so every column in data must exist in the
                // cache table under the same name.
                string columns = string.Join(", ", rows.Columns.Cast<DataColumn>().Select(n => "[" + n.ColumnName.Replace("]", "]]") + "]"));
                // строки пишутся пачками: одна команда на несколько строк (не более ~900 параметров)
                int perCommand = Math.Max(1, 900 / rows.Columns.Count);
                for (int first = 0; first < rows.Rows.Count; first += perCommand)
                {
                    var values = new List<string>();
                    // The text is a placeholder. The command must exist first so parameters can be
                    // attached, and the real insert text is set once they are all added.
                    DbCommand cmd = db.GetSqlStringCommand("select 1");
                    for (int r = first; r < Math.Min(first + perCommand, rows.Rows.Count); r++)
                    {
                        var names = new List<string>();
                        for (int c = 0; c < rows.Columns.Count; c++)
                        {
                            object value = rows.Rows[r][c];
                            // Names use the absolute row index, so row 75, column 0 is @p75_0,
                            // which stays unique within its command.
                            names.Add("@p" + r + "_" + c);
                            // A Guid is passed as its string form, matching the String type that
                            // TypeOf gives it.
                            db.AddInParameter(cmd, "p" + r + "_" + c, TypeOf(value), value is Guid ? value.ToString() : value);
                        }
                        values.Add("(" + string.Join(", ", names) + ")");
                    }
                    cmd.CommandText = "insert into " + name + " (" + columns + ") values " + string.Join(", ", values);
                    db.ExecuteNonQuery(cmd);
                }
            }
        }

        private static DbType TypeOf(object value)
        {
            if (value is int) return DbType.Int32;
            if (value is long) return DbType.Int64;
            if (value is bool) return DbType.Boolean;
            if (value is double) return DbType.Double;
            if (value is DateTime) return DbType.DateTime;
            if (value is byte[]) return DbType.Binary;
            // Guid, decimal, float, short, DBNull and every other type not listed above map to
            // String.
            return DbType.String;
        }

        /// <summary>
        /// Значение из сведений о базе (MODES_DbInfo).
        /// </summary>
        internal static string GetInfo(Database db, string name)
        {
            DbCommand cmd = db.GetSqlStringCommand("select value from MODES_DbInfo where name = @name");
            db.AddInParameter(cmd, "name", DbType.String, name);
            // When there is no row, ExecuteScalar gives null, and 'as' also turns any non-string
            // value into null.
            return db.ExecuteScalar(cmd) as string;
        }

        internal static void SetInfo(Database db, string name, string value)
        {
            // "insert or replace" overwrites an existing entry when name is a unique key of
            // MODES_DbInfo.
            DbCommand cmd = db.GetSqlStringCommand("insert or replace into MODES_DbInfo (name, value) values (@name, @value)");
            db.AddInParameter(cmd, "name", DbType.String, name);
            db.AddInParameter(cmd, "value", DbType.String, value);
            db.ExecuteNonQuery(cmd);
        }
    }
}
