/*
 * Reads metadata through the Enterprise Library Database: a version stamp per area, and the set of
 * definitions valid on a given day. The day read loads the reference tables whole. It restricts
 * type parameters, their areas and their tasks by one shared condition, so the three sets describe
 * the same parameters.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Modes.DataAccess
{
    /// <summary>
    /// Метаданные в локальной базе (и в базе сервера).
    /// </summary>
    public class ManagerMetadataCe : IManagerMetadata
    {
        private readonly Database _database;
        private readonly ModelType _modelType;

        public ManagerMetadataCe(Database database, ModelType modelType)
        {
            _database = database;
            _modelType = modelType;
        }

        /// <summary>
        /// Версия метаданных зоны: начало действия последнего воплощения параметра.
        /// </summary>
        public DateTime GetMetaDataVersion(int syncZone)
        {
            // The version is the latest dt1 of any type parameter linked to the area. With no such
            // parameter, max returns NULL and DateTime.MinValue is returned.
            DbCommand cmd = _database.GetSqlStringCommand("select max(tp.dt1) from MODES_ObjectTypeParams tp join MODES_ObjectTypeParamAreas a on a.idObjectTypeParam = tp.id where a.idArea = @idArea");
            _database.AddInParameter(cmd, "idArea", DbType.Int32, syncZone);
            object res = _database.ExecuteScalar(cmd);
            return res == null || res is DBNull ? DateTime.MinValue : Convert.ToDateTime(res);
        }

        /// <summary>
        /// Метаданные зоны, действующие с dt: параметры, типы значений, перечисления, типы объектов
        /// и воплощения параметров, не закончившиеся к dt.
        /// </summary>
        public MetadataDataSet GetMetadataByDay(DateTime dt, int idArea)
        {
            MetadataDataSet ds = new MetadataDataSet();
            // Parameters, value types, enum values and object types are read without any day or
            // area filter.
            DataUtil.Fill(_database, _database.GetSqlStringCommand("select id, name, idValueType, xmlTag from MODES_Params"), ds.MODES_Params);
            DataUtil.Fill(_database, _database.GetSqlStringCommand("select id, name from MODES_ValueTypes"), ds.MODES_ValueTypes);
            DataUtil.Fill(_database, _database.GetSqlStringCommand("select id, idValueType, name, description from MODES_EnumValues"), ds.MODES_EnumValues);
            DataUtil.Fill(_database, _database.GetSqlStringCommand("select id, name, description, infrangible from MODES_ObjectTypes"), ds.MODES_ObjectTypes);

            // A parameter counts when it has not ended by dt (dt2 is null or later than dt) and is
            // linked to idArea. Its start dt1 is not checked, so parameters that begin after dt
            // are included as well.
            const string actual = "from MODES_ObjectTypeParams tp where (tp.dt2 is null or tp.dt2 > @dt) and exists (select 1 from MODES_ObjectTypeParamAreas a where a.idObjectTypeParam = tp.id and a.idArea = @idArea)";
            DbCommand cmd = _database.GetSqlStringCommand("select tp.* " + actual);
            // Each command needs its own @dt and @idArea values, hence a separate AddDayArea call
            // per command.
            AddDayArea(cmd, dt, idArea);
            DataUtil.Fill(_database, cmd, ds.MODES_ObjectTypeParams);

            // Reusing the same condition as a subquery keeps the area and task rows matched to the
            // parameters read above.
            cmd = _database.GetSqlStringCommand("select * from MODES_ObjectTypeParamAreas where idObjectTypeParam in (select tp.id " + actual + ")");
            AddDayArea(cmd, dt, idArea);
            DataUtil.Fill(_database, cmd, ds.MODES_ObjectTypeParamAreas);

            cmd = _database.GetSqlStringCommand("select * from MODES_ObjectTypeParamTasks where idObjectTypeParam in (select tp.id " + actual + ")");
            AddDayArea(cmd, dt, idArea);
            DataUtil.Fill(_database, cmd, ds.MODES_ObjectTypeParamTasks);
            return ds;
        }

        private void AddDayArea(DbCommand cmd, DateTime dt, int idArea)
        {
            _database.AddInParameter(cmd, "dt", DbType.DateTime, DataUtil.Plain(dt));
            _database.AddInParameter(cmd, "idArea", DbType.Int32, idArea);
        }
    }
}
