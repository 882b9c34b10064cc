/*
 * Reads equipment objects and their constant parameter values from a database into an
 * EquipmentsDataSet, with one SQL query for each table filled. GetEquipments returns every object
 * with its validity interval dt1..dt2, plus all constant values. GetEquipmentsByDay returns only
 * the objects valid at one moment. GetEquipmentsVersion returns the validity starts for each
 * object name. ManagerEquipmentsCe adds no behaviour: it runs the same queries against whatever
 * database it is given.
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
    /// Оборудование в базе данных.
    /// </summary>
    public class ManagerEquipments : IManagerEquipment
    {
        protected readonly Database _database;
        protected readonly ModelType _modelType;
        protected readonly string _login;

        public ManagerEquipments(Database database, ModelType modelType, string login)
        {
            _database = database;
            _modelType = modelType;
            _login = login;
        }

        /// <summary>
        /// Все объекты (со сроками действия dt1..dt2) и значения их постоянных параметров.
        /// </summary>
        public EquipmentsDataSet GetEquipments()
        {
            EquipmentsDataSet ds = new EquipmentsDataSet();
            DataUtil.Fill(_database, _database.GetSqlStringCommand("select [inner], name, description, idObjectType, idArea, idOwner, ord, dt1, dt2 from MODES_Objects"), ds.MODES_Objects);
            // Constant values are read for all objects, with no filter, and link to objects only
            // through idObject.
            DataUtil.Fill(_database, _database.GetSqlStringCommand("select idObject, idParam, value from MODES_ConstValues"), ds.MODES_ConstValues);
            return ds;
        }

        /// <summary>
        /// Объекты, действующие на дату dt.
        /// </summary>
        public EquipmentsDataSet GetEquipmentsByDay(DateTime dt)
        {
            EquipmentsDataSet ds = new EquipmentsDataSet();
            // The interval is half-open: an object counts when dt1 <= dt < dt2, and a null dt2
            // means no end. So an object whose dt2 equals dt is already excluded.
            DbCommand cmd = _database.GetSqlStringCommand("select [inner], name, description, idObjectType, idArea, idOwner, ord, dt1, dt2 from MODES_Objects where dt1 <= @dt and (dt2 is null or dt2 > @dt)");
            _database.AddInParameter(cmd, "dt", DbType.DateTime, DataUtil.Plain(dt));
            DataUtil.Fill(_database, cmd, ds.MODES_Objects);
            return ds;
        }

        /// <summary>
        /// Версии описаний станций по их идентификаторам (clientId - имя объекта): начала действия, от последнего.
        /// </summary>
        public IDictionary<string, DateTime[]> GetEquipmentsVersion(string[] clientIds)
        {
            Dictionary<string, DateTime[]> result = new Dictionary<string, DateTime[]>();
            foreach (string clientId in clientIds)
            {
                DbCommand cmd = _database.GetSqlStringCommand("select dt1 from MODES_Objects where name = @name order by dt1 desc");
                _database.AddInParameter(cmd, "name", DbType.String, clientId);
                // One query runs per name, with rows newest first, so versions[0] is the latest
                // start.
                DateTime[] versions = _database.ExecuteDataSet(cmd).Tables[0].Rows.Cast<DataRow>().Select(n => Convert.ToDateTime(n[0])).ToArray();
                // Names with no rows are left out, so a caller must check for the key instead of
                // expecting an empty array.
                if (versions.Length > 0)
                {
                    // Dictionary.Add throws ArgumentException if clientIds holds the same name
                    // twice.
                    result.Add(clientId, versions);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Оборудование в локальной базе (автономная работа).
    /// </summary>
    public class ManagerEquipmentsCe : ManagerEquipments
    {
        public ManagerEquipmentsCe(Database database, ModelType modelType, string login)
            : base(database, modelType, login)
        {
        }
    }
}
