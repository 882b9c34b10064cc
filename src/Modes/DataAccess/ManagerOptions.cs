/*
 * Reads and writes system options, layers, tasks, the control-centre area list and the gate
 * polling schedule directly in a database through the Enterprise Library Database object. Each
 * method builds its own parameterized command, runs it and reads the first table of the result, so
 * the injected database is the only shared state and no call order is required. The layer queries
 * share one select text and one row mapper and differ only in the clause appended to it. The
 * local-database subclass reuses all of this unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.Common;

namespace Modes.DataAccess
{
    /// <summary>
    /// Настройки системы в базе данных.
    /// </summary>
    public class ManagerOptions : IManagerOptions
    {
        protected readonly Database _database;

        public ManagerOptions(Database database)
        {
            _database = database;
        }

        /// <summary>
        /// Значения настроек по именам; настройки, которых нет, в ответ не попадают.
        /// </summary>
        public IDictionary<string, string> GetSystemOptions(string[] options)
        {
            var result = new Dictionary<string, string>();
            // A null array is treated as empty and yields an empty dictionary; a duplicate name
            // just overwrites its own key. Names not found in the table are left out rather than
            // mapped to null, so callers must test for the key.
            foreach (string name in options ?? new string[0])
            {
                DbCommand cmd = _database.GetSqlStringCommand("select value from MODES_Options where name = @name");
                _database.AddInParameter(cmd, "name", DbType.String, name);
                DataTable table = _database.ExecuteDataSet(cmd).Tables[0];
                if (table.Rows.Count > 0)
                {
                    // A NULL stored value comes back as null, so a key that is present may still
                    // hold null.
                    result[name] = table.Rows[0]["value"] as string;
                }
            }
            return result;
        }

        public bool SetSystemOptions(IDictionary<string, string> options)
        {
            foreach (var option in options)
            {
                // "insert or replace" overwrites an existing row only when a uniqueness constraint
                // on the table is hit. Each option is written by its own statement, in the
                // dictionary's enumeration order.
                DbCommand cmd = _database.GetSqlStringCommand("insert or replace into MODES_Options (name, value) values (@name, @value)");
                _database.AddInParameter(cmd, "name", DbType.String, option.Key);
                _database.AddInParameter(cmd, "value", DbType.String, option.Value);
                _database.ExecuteNonQuery(cmd);
            }
            // Always true; a failing statement surfaces as an exception rather than as false.
            return true;
        }

        public IList<ModesLayer> GetLayers()
        {
            return ReadLayers(_database.GetSqlStringCommand(LayersSql + " order by id"));
        }

        public List<ModesLayer> GetLayersByArea(int idArea)
        {
            DbCommand cmd = _database.GetSqlStringCommand(LayersSql + " where idArea = @idArea order by id");
            _database.AddInParameter(cmd, "idArea", DbType.Int32, idArea);
            return ReadLayers(cmd);
        }

        public ModesLayer GetModesLayerById(int idLayer)
        {
            DbCommand cmd = _database.GetSqlStringCommand(LayersSql + " where id = @id");
            _database.AddInParameter(cmd, "id", DbType.Int32, idLayer);
            // ReadLayers returns a list, so an unknown id gives null rather than an exception.
            return ReadLayers(cmd).FirstOrDefault();
        }

        public ModesTask GetModesTaskById(int idTask)
        {
            DbCommand cmd = _database.GetSqlStringCommand("select id, name from MODES_Tasks where id = @id");
            _database.AddInParameter(cmd, "id", DbType.Int32, idTask);
            DataTable table = _database.ExecuteDataSet(cmd).Tables[0];
            if (table.Rows.Count == 0)
            {
                return null;
            }
            return new ModesTask { Id = Convert.ToInt32(table.Rows[0]["id"]), Name = table.Rows[0]["name"] as string };
        }

        /// <summary>
        /// Диспетчерский центр пользователя: его синхронные зоны.
        /// </summary>
        public LocalCCInfo GetLocalCCInfo(string login)
        {
            var info = new LocalCCInfo();
            // The login is not used in this query: every row of MODES_CCAreas is returned in
            // ascending idArea order, each converted to the SyncZone enum.
            foreach (DataRow row in _database.ExecuteDataSet(_database.GetSqlStringCommand("select idArea from MODES_CCAreas order by idArea")).Tables[0].Rows)
            {
                info.Areas.Add(new ModesCCArea { Id = (SyncZone)Convert.ToInt32(row["idArea"]) });
            }
            return info;
        }

        /// <summary>
        /// Новые смещения закрытия слоев; false, если какого-то слоя нет.
        /// </summary>
        internal bool SetLayersChange(ModesLayerChange[] change)
        {
            // Starts true and is ANDed with each update's "exactly one row" check, so one id that
            // matches no layer makes the result false while the remaining updates still run.
            // Example: ids 1 and 99 with only layer 1 present gives true, then false. An empty
            // array returns true.
            bool all = true;
            foreach (ModesLayerChange item in change)
            {
                DbCommand cmd = _database.GetSqlStringCommand("update [dbo.MODES_Layers] set [offset] = @offset, offsetLocal = @offsetLocal where id = @id");
                _database.AddInParameter(cmd, "offset", DbType.Int32, item.OffsetSystem);
                _database.AddInParameter(cmd, "offsetLocal", DbType.Int32, item.OffsetLocal);
                _database.AddInParameter(cmd, "id", DbType.Int32, item.IdLayer);
                all &= _database.ExecuteNonQuery(cmd) == 1;
            }
            return all;
        }

        /// <summary>
        /// Shared select for all layer queries; callers append their own where and order by
        /// clauses, so this text must not contain them.
        /// </summary>
        private const string LayersSql = "select id, idArea, idTask, name, [offset], offsetLocal from [dbo.MODES_Layers]";

        private List<ModesLayer> ReadLayers(DbCommand cmd)
        {
            // Convert.ToInt32 throws on DBNull, so id, idTask, offset and offsetLocal must be set
            // in every layer row that is read.
            return _database.ExecuteDataSet(cmd).Tables[0].Rows.Cast<DataRow>().Select(row => new ModesLayer
            {
                Id = Convert.ToInt32(row["id"]),
                Name = row["name"] as string,
                IdTask = Convert.ToInt32(row["idTask"]),
                OffsetSystem = Convert.ToInt32(row["offset"]),
                OffsetLocal = Convert.ToInt32(row["offsetLocal"])
            }).ToList();
        }

        /// <summary>
        /// Расписание опроса шлюза (время - "чч:мм:сс").
        /// </summary>
        public List<ScheduleItem> GetSchedule()
        {
            DbCommand cmd = _database.GetSqlStringCommand("select idGate, time from MODES_Schedule order by idGate, time");
            // Times are text in "hh:mm:ss" form parsed with the invariant culture, e.g. "07:30:00"
            // becomes 7 h 30 min; zero-padded text makes the SQL sort chronological, and a NULL or
            // unparsable value throws.
            return _database.ExecuteDataSet(cmd).Tables[0].Rows.Cast<DataRow>().Select(row => new ScheduleItem
            {
                IdGate = Convert.ToInt32(row["idGate"]),
                Time = TimeSpan.Parse((string)row["time"], System.Globalization.CultureInfo.InvariantCulture)
            }).ToList();
        }

        /// <summary>
        /// Версия расписания опроса шлюза (MODES_VersionNSI, 'db.schedule'); нет версии - DateTime.MinValue.
        /// </summary>
        public DateTime GetScheduleVersion()
        {
            object version = _database.ExecuteScalar(_database.GetSqlStringCommand("select version from MODES_VersionNSI where name = 'db.schedule'"));
            // ExecuteScalar gives null when no row matches, which maps to DateTime.MinValue;
            // otherwise the stored value is converted to DateTime.
            return version == null ? DateTime.MinValue : Convert.ToDateTime(version);
        }
    }

    /// <summary>
    /// Настройки системы в локальной базе (автономная работа).
    /// </summary>
    public class ManagerOptionsCe : ManagerOptions
    {
        /// <summary>
        /// Adds no behaviour; every query comes from ManagerOptions and runs against the database
        /// passed in.
        /// </summary>
        public ManagerOptionsCe(Database database)
            : base(database)
        {
        }
    }
}
