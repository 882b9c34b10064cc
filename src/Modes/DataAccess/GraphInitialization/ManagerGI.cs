/*
 * Reads power plans from a Database into PowerPlan objects. Both public methods build a command
 * from the shared PlansSql select and pass it to ReadPlans. ReadPlans maps each plan row, then
 * runs two more queries for it: one for its analyze values in rowid order, and one for its object
 * values, grouped into objects, then parameters, then time points. A query that returns n plans
 * therefore runs 1 + 2n commands.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.Common;

namespace Modes.DataAccess.GraphInitialization
{
    /// <summary>
    /// Планы настройки мощности в локальной базе.
    /// </summary>
    public class ManagerGI
    {
        private readonly Database _database;

        private const string PlansSql = "select id, mainObj, comment, ord, stateControlFrom, stateControlTo, stateDescription, valueParamsStep, type, analyzeParam from MODES_PowerPlans";

        public ManagerGI(Database database)
        {
            _database = database;
        }

        /// <summary>
        /// Планы с главными объектами idInners, со значениями.
        /// </summary>
        public IEnumerable<PowerPlan> GetPowerPlansByMainObject(int[] idInners)
        {
            // Each id gets its own parameter named @id0, @id1 and so on. For idInners {5, 9} the
            // clause reads "mainObj in (@id0, @id1)", and the loop below binds 5 and 9 in that
            // order.
            DbCommand cmd = _database.GetSqlStringCommand(PlansSql + " where mainObj in (" + string.Join(", ", idInners.Select((n, i) => "@id" + i)) + ") order by mainObj, ord, id");
            for (int i = 0; i < idInners.Length; i++)
            {
                _database.AddInParameter(cmd, "id" + i, DbType.Int32, idInners[i]);
            }
            // ReadPlans returns a complete List, so all plans and their values are loaded before
            // this method returns, even though the declared type is IEnumerable.
            return ReadPlans(cmd);
        }

        /// <summary>
        /// План со значениями; null - плана нет.
        /// </summary>
        public PowerPlan GetPowerPlan(int id)
        {
            DbCommand cmd = _database.GetSqlStringCommand(PlansSql + " where id = @id");
            _database.AddInParameter(cmd, "id", DbType.Int32, id);
            // If several rows shared the id, all of them would be read with their values, but only
            // the first would be returned.
            return ReadPlans(cmd).FirstOrDefault();
        }

        private List<PowerPlan> ReadPlans(DbCommand cmd)
        {
            var result = new List<PowerPlan>();
            foreach (DataRow row in _database.ExecuteDataSet(cmd).Tables[0].Rows)
            {
                // Every integer column except stateControlTo goes through Convert.ToInt32, which
                // throws on DBNull, so those columns must not be null. stateControlTo maps DBNull
                // to a null int?, and comment and stateDescription become null through "as
                // string".
                var plan = new PowerPlan
                {
                    Id = Convert.ToInt32(row["id"]),
                    MainObj = Convert.ToInt32(row["mainObj"]),
                    Comment = row["comment"] as string,
                    Order = Convert.ToInt32(row["ord"]),
                    StateControlFrom = Convert.ToInt32(row["stateControlFrom"]),
                    StateControlTo = row.IsNull("stateControlTo") ? (int?)null : Convert.ToInt32(row["stateControlTo"]),
                    StateDescription = row["stateDescription"] as string,
                    ValueParamsStep = Convert.ToInt32(row["valueParamsStep"]),
                    Type = Convert.ToInt32(row["type"]),
                    AnalyzeParam = Convert.ToInt32(row["analyzeParam"])
                };

                DbCommand valuesCmd = _database.GetSqlStringCommand("select value from MODES_PowerPlanAnalyzeValues where idPlan = @idPlan order by rowid");
                _database.AddInParameter(valuesCmd, "idPlan", DbType.Int32, plan.Id);
                // Analyze values keep their rowid order. A plan with no such rows gets an empty
                // list, not null.
                plan.AnalyzeParamValues = Rows(valuesCmd).Select(n => Convert.ToDouble(n["value"])).ToList();

                // значения: объект -> параметр -> точки по времени
                valuesCmd = _database.GetSqlStringCommand("select [inner], idParam, time, value from MODES_PowerPlanValues where idPlan = @idPlan order by [inner], idParam, time");
                _database.AddInParameter(valuesCmd, "idPlan", DbType.Int32, plan.Id);
                // GroupBy keeps keys in first-seen order and elements in source order, so the SQL
                // ordering carries through. Rows (inner 7, param 1, time 0), (7, 1, 1) and (7, 2,
                // 0) give one object 7, whose param 1 has times 0 and 1 and whose param 2 has time
                // 0. A plan with no values gets an empty Objects list.
                plan.Objects = Rows(valuesCmd).GroupBy(n => Convert.ToInt32(n["inner"])).Select(obj => new PowerPlanObj
                {
                    IdInner = obj.Key,
                    Params = obj.GroupBy(n => Convert.ToInt32(n["idParam"])).Select(par => new PowerPlanObjParam
                    {
                        Id = par.Key,
                        Values = par.Select(n => new PowerPlanObjParamValue { Time = Convert.ToInt32(n["time"]), Value = Convert.ToDouble(n["value"]) }).ToList()
                    }).ToList()
                }).ToList<PowerPlanObj>();
                result.Add(plan);
            }
            return result;
        }

        private IEnumerable<DataRow> Rows(DbCommand cmd)
        {
            // The whole result is loaded into a DataSet when this is called; only the cast over
            // its rows is deferred.
            return _database.ExecuteDataSet(cmd).Tables[0].Rows.Cast<DataRow>();
        }
    }
}
