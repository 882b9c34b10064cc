/*
 * Reads and writes gate records and gate connection parameters, each an (id, name) pair, and reads
 * stored gate interaction options, all through the Database given to the constructor. The two Set
 * methods share Save, which first upserts every modified pair and then deletes every removed id,
 * one command per row. Both Set methods return Completed = true once Save returns; exceptions from
 * the database propagate to the caller. GetGateOptions deserializes XML rows from MODES_ModelData
 * for the GateInteractionOptions model type.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.Common;

namespace Modes.DataAccess
{
    /// <summary>
    /// Шлюзы и параметры подключения к ним в локальной базе.
    /// </summary>
    public class GateWayManagerCe : IManagerGate
    {
        private readonly Database _database;

        public GateWayManagerCe(Database database)
        {
            _database = database;
        }

        public GateConnectionParam[] GetConnectionParams()
        {
            DbCommand cmd = _database.GetSqlStringCommand("select id, name from MODES_GateConnectionParams order by id");
            // Convert.ToInt32 accepts whatever numeric type the provider returns for id. The name
            // is read with "as string", so a DBNull name becomes null instead of throwing.
            return _database.ExecuteDataSet(cmd).Tables[0].Rows.Cast<DataRow>()
                .Select(row => new GateConnectionParam { Id = Convert.ToInt32(row["id"]), Name = row["name"] as string }).ToArray();
        }

        public ResultOperation SetConnectionParams(GateConnectionParam[] modifed, int[] removed)
        {
            Save("MODES_GateConnectionParams", modifed.Select(n => Tuple.Create(n.Id, n.Name)), removed);
            return new ResultOperation { Completed = true };
        }

        public GateWay[] GetGates()
        {
            DbCommand cmd = _database.GetSqlStringCommand("select id, name from MODES_GateWays order by id");
            return _database.ExecuteDataSet(cmd).Tables[0].Rows.Cast<DataRow>()
                .Select(row => new GateWay { Id = Convert.ToInt32(row["id"]), Name = row["name"] as string }).ToArray();
        }

        public ResultOperation SetGates(GateWay[] modifedGates, int[] removed)
        {
            Save("MODES_GateWays", modifedGates.Select(n => Tuple.Create(n.Id, n.Name)), removed);
            return new ResultOperation { Completed = true };
        }

        /// <summary>
        /// Параметры взаимодействия со шлюзом (модель данных GateInteractionOptions); null, если их нет.
        /// </summary>
        public GateInteractionOptions GetGateOptions()
        {
            // Rows are ordered by rowid and only the first is used, so with several stored rows
            // the one with the lowest rowid wins; with none the method returns null.
            DbCommand cmd = _database.GetSqlStringCommand("select data from MODES_ModelData where modelType = @modelType order by rowid");
            _database.AddInParameter(cmd, "modelType", DbType.Int32, (int)DataModelType.GateInteractionOptions);
            // One serializer serves the whole query. Because Select is lazy and FirstOrDefault
            // stops after one element, only the first row is deserialized.
            var serializer = new XmlSerializer(typeof(GateInteractionOptions));
            return _database.ExecuteDataSet(cmd).Tables[0].Rows.Cast<DataRow>()
                .Select(row => (GateInteractionOptions)serializer.Deserialize(new StringReader((string)row["data"]))).FirstOrDefault();
        }

        /// <summary>
        /// Записывает измененные строки (id, name) и удаляет строки с идентификаторами removed.
        /// </summary>
        private void Save(string table, System.Collections.Generic.IEnumerable<Tuple<int, string>> modifed, int[] removed)
        {
            foreach (var item in modifed)
            {
                // The table name is joined into the SQL text, while id and name are bound as
                // parameters. "insert or replace" replaces any existing row that the new row
                // conflicts with on a unique or primary key.
                DbCommand cmd = _database.GetSqlStringCommand("insert or replace into " + table + " (id, name) values (@id, @name)");
                _database.AddInParameter(cmd, "id", DbType.Int32, item.Item1);
                _database.AddInParameter(cmd, "name", DbType.String, item.Item2);
                _database.ExecuteNonQuery(cmd);
            }
            // Deletes run after all upserts, so an id listed in both modifed and removed ends up
            // deleted.
            foreach (int id in removed)
            {
                DbCommand cmd = _database.GetSqlStringCommand("delete from " + table + " where id = @id");
                _database.AddInParameter(cmd, "id", DbType.Int32, id);
                _database.ExecuteNonQuery(cmd);
            }
        }
    }
}
