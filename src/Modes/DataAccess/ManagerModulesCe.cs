/*
 * Reads and writes module versions in the local MODES_Modules table. Every query is filtered by
 * isLocal, so the constructor flag picks one of two separate sets of rows in the same table.
 * GetVersions fetches the id and start date of each version of a module, and both the
 * latest-version and by-date lookups are derived from it. GetRawLocalModules loads full rows, and
 * UpdateRawLocalModules writes a dataset's pending changes back one row at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Modes.DataAccess
{
    /// <summary>
    /// Модули в локальной базе (модули станций или локальные модули).
    /// </summary>
    public class ManagerModulesCe : IManagerModules
    {
        private readonly Database _database;
        private readonly ModelType _modelType;
        /// <summary>
        /// Every select, insert, update and delete uses this flag, so one instance never touches
        /// the other set of rows.
        /// </summary>
        private readonly bool _isLocalModules;

        public ManagerModulesCe(Database database, ModelType modelType, bool isLocalModules)
        {
            _database = database;
            _modelType = modelType;
            _isLocalModules = isLocalModules;
        }

        /// <summary>
        /// Дата начала действия последней версии модуля; DateTime.MinValue - модуля нет.
        /// </summary>
        public DateTime GetVersionModule(ModesModule module)
        {
            List<ModuleDate> versions = GetVersions(module);
            // The latest start wins; a module with no rows gives DateTime.MinValue.
            return versions.Count == 0 ? DateTime.MinValue : versions.Max(v => v.DtBegin);
        }

        /// <summary>
        /// Версии модуля, начавшие действовать к дате, от новой к старой: первая действует на дату.
        /// </summary>
        public List<ModuleDate> GetModuleFromDate(ModesModule module, DateTime dt)
        {
            // For versions starting ten days before dt, three days before dt, and two days after
            // dt, the result is the three-days-before version followed by the ten-days-before one.
            return GetVersions(module).Where(v => v.DtBegin <= dt).OrderByDescending(v => v.DtBegin).ToList();
        }

        public ModulesDataSet GetRawLocalModules()
        {
            ModulesDataSet result = new ModulesDataSet();
            DbCommand cmd = _database.GetSqlStringCommand("select id, module, dtBegin, data from MODES_Modules where isLocal = @isLocal");
            _database.AddInParameter(cmd, "isLocal", DbType.Boolean, _isLocalModules);
            using (IDataReader reader = _database.ExecuteReader(cmd))
            {
                result.MODES_Modules.Load(reader);
            }
            return result;
        }

        /// <summary>
        /// Сохраняет изменения набора: новые, измененные и удаленные строки.
        /// </summary>
        /// <param name="isIdentity">true - новые строки сохраняются со своими id; false - id назначает база</param>
        public void UpdateRawLocalModules(ModulesDataSet modules, bool isIdentity)
        {
            // Deleted rows stay in Rows until changes are accepted, which is why they are seen
            // here; this method leaves row states as they are.
            foreach (ModulesDataSet.MODES_ModulesRow row in modules.MODES_Modules.Rows)
            {
                DbCommand cmd;
                switch (row.RowState)
                {
                    case DataRowState.Deleted:
                        cmd = _database.GetSqlStringCommand("delete from MODES_Modules where id = @id and isLocal = @isLocal");
                        // A deleted row's current values cannot be read, so the id comes from its
                        // Original version.
                        _database.AddInParameter(cmd, "id", DbType.Int32, row["id", DataRowVersion.Original]);
                        break;
                    case DataRowState.Added:
                        cmd = _database.GetSqlStringCommand(isIdentity
                            ? "insert into MODES_Modules (id, isLocal, module, dtBegin, data) values (@id, @isLocal, @module, @dtBegin, @data)"
                            : "insert into MODES_Modules (isLocal, module, dtBegin, data) values (@isLocal, @module, @dtBegin, @data)");
                        AddRowParameters(cmd, row);
                        break;
                    case DataRowState.Modified:
                        cmd = _database.GetSqlStringCommand("update MODES_Modules set module = @module, dtBegin = @dtBegin, data = @data where id = @id and isLocal = @isLocal");
                        AddRowParameters(cmd, row);
                        break;
                    default:
                        // Unchanged and detached rows produce no statement.
                        continue;
                }
                // isLocal is added after the switch so every statement, including insert and
                // delete, is bound to this instance's set.
                _database.AddInParameter(cmd, "isLocal", DbType.Boolean, _isLocalModules);
                _database.ExecuteNonQuery(cmd);
            }
        }

        private void AddRowParameters(DbCommand cmd, ModulesDataSet.MODES_ModulesRow row)
        {
            _database.AddInParameter(cmd, "id", DbType.Int32, row.id);
            _database.AddInParameter(cmd, "module", DbType.Int32, row.module);
            _database.AddInParameter(cmd, "dtBegin", DbType.DateTime, row.dtBegin);
            _database.AddInParameter(cmd, "data", DbType.Binary, row.data);
        }

        private List<ModuleDate> GetVersions(ModesModule module)
        {
            DbCommand cmd = _database.GetSqlStringCommand("select id, dtBegin from MODES_Modules where isLocal = @isLocal and module = @module");
            _database.AddInParameter(cmd, "isLocal", DbType.Boolean, _isLocalModules);
            _database.AddInParameter(cmd, "module", DbType.Int32, (int)module);
            // Each call runs a new query; nothing is cached between calls.
            return _database.ExecuteDataSet(cmd).Tables[0].Rows.Cast<DataRow>()
                .Select(r => new ModuleDate { Id = Convert.ToInt32(r["id"]), Module = module, DtBegin = (DateTime)r["dtBegin"] })
                .ToList();
        }
    }
}
