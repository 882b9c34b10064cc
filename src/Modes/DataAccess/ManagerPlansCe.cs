/*
 * Stores and queries plan schedules in a local database. MODES_Plans holds one header row per
 * received plan version (day, type, station inner id, client, version time), and MODES_PlanValues
 * holds that plan's points keyed by plan id. SavePlan writes a header and then its values. The
 * read methods select headers by day, station and type and pick the newest version; GetValues then
 * loads that plan's points and keeps only the requested object and the descendants produced by
 * Flat. Days are compared through julianday so they match as dates, and every query goes through
 * Rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.BusinessLogic;
using Modes.Common;

namespace Modes.DataAccess
{
    /// <summary>
    /// Плановые графики в локальной базе.
    /// </summary>
    public class ManagerPlansCe : IManagerPlans
    {
        private readonly Database _database;

        /// <summary>
        /// Header columns that ToInfo and GetValues read by name, so every one must stay in this
        /// select.
        /// </summary>
        private const string PlansSql = "select id, day, type, [inner], clientId, version from MODES_Plans";

        public ManagerPlansCe(Database database)
        {
            _database = database;
        }

        /// <summary>
        /// Планы без значений: по каждым запрошенным суткам - клиенты, от которых есть план запрошенного типа.
        /// </summary>
        public KeyValuePair<DateTime, KeyValuePair<string, PlanType>[]>[] GetPlanNoData(KeyValuePair<DateTime, PlanType>[][] query)
        {
            var result = new List<KeyValuePair<DateTime, KeyValuePair<string, PlanType>[]>>();
            // All inner arrays are flattened and grouped by date, so a day that appears in several
            // arrays becomes one entry, and groups keep first-seen order. Example:
            // [[(d1,A)],[(d1,B),(d2,A)]] gives d1 with types A and B, then d2 with A.
            foreach (var day in query.SelectMany(n => n).GroupBy(n => n.Key))
            {
                var plans = new List<KeyValuePair<string, PlanType>>();
                // A type repeated for the same day is queried once; a client with plans of two
                // types appears once per type.
                foreach (PlanType type in day.Select(n => n.Value).Distinct())
                {
                    DbCommand cmd = _database.GetSqlStringCommand("select distinct clientId from MODES_Plans where julianday(day) = julianday(@day) and type = @type order by clientId");
                    _database.AddInParameter(cmd, "day", DbType.DateTime, DataUtil.Plain(day.Key));
                    _database.AddInParameter(cmd, "type", DbType.Int32, (int)type);
                    plans.AddRange(Rows(cmd).Select(row => new KeyValuePair<string, PlanType>(row["clientId"] as string, type)));
                }
                // A day with no stored plans still appears, with an empty array.
                result.Add(new KeyValuePair<DateTime, KeyValuePair<string, PlanType>[]>(day.Key, plans.ToArray()));
            }
            return result.ToArray();
        }

        public IList<PlanFactorItem> GetPlanFactors()
        {
            return Rows(_database.GetSqlStringCommand("select id, name from MODES_PlanFactors order by id"))
                .Select(row => new PlanFactorItem { Id = Convert.ToInt32(row["id"]), Name = row["name"] as string }).ToList();
        }

        /// <summary>
        /// Версии планов станции за сутки dt.
        /// </summary>
        public IList<PlanInfoItem> GetPlanVersionsByStation(DateTime dt, int stationInner)
        {
            // Sorted by type, then version, so all versions of one type come together, oldest
            // first.
            DbCommand cmd = _database.GetSqlStringCommand(PlansSql + " where julianday(day) = julianday(@day) and [inner] = @inner order by type, version");
            _database.AddInParameter(cmd, "day", DbType.DateTime, DataUtil.Plain(dt));
            _database.AddInParameter(cmd, "inner", DbType.Int32, stationInner);
            return Rows(cmd).Select(ToInfo).ToList();
        }

        /// <summary>
        /// Значения действующего плана станции: последней полученной версии за сутки с dtFrom до dtTo (не включая).
        /// </summary>
        public IEnumerable<PlanValueItem> GetPlanValuesActual(DateTime dtFrom, DateTime dtTo, HeaderEquipments genObject, out PlanType actualPlan, out DateTime actualVersion)
        {
            // The newest version wins across all plan types and all days in [dtFrom, dtTo); on
            // equal version times the higher type value is taken, and only that one header is
            // read.
            DbCommand cmd = _database.GetSqlStringCommand(PlansSql + " where [inner] = @inner and julianday(day) >= julianday(@dtFrom) and julianday(day) < julianday(@dtTo) order by version desc, type desc limit 1");
            _database.AddInParameter(cmd, "inner", DbType.Int32, genObject.IdInner);
            _database.AddInParameter(cmd, "dtFrom", DbType.DateTime, DataUtil.Plain(dtFrom));
            _database.AddInParameter(cmd, "dtTo", DbType.DateTime, DataUtil.Plain(dtTo));
            DataRow row = Rows(cmd).FirstOrDefault();
            // With no matching plan the out values are the default PlanType and DateTime.MinValue
            // and an empty list is returned, so a MinValue version marks "no plan".
            actualPlan = row == null ? default(PlanType) : ToInfo(row).Type;
            actualVersion = row == null ? DateTime.MinValue : ToInfo(row).Version;
            return row == null ? new List<PlanValueItem>() : GetValues(row, Flat(genObject));
        }

        /// <summary>
        /// Значения последних версий планов запрошенных типов за сутки по станциям genObjects (и их оборудованию).
        /// </summary>
        public IList<PlanValueItem> GetPlanByDay(DateTime day, PlanType[] types, HeaderEquipments[] genObjects)
        {
            var result = new List<PlanValueItem>();
            foreach (HeaderEquipments station in genObjects)
            {
                foreach (PlanType type in types)
                {
                    // limit 1 keeps only the newest version for each station and type, so the loop
                    // below runs at most once; a missing plan adds nothing rather than failing.
                    DbCommand cmd = _database.GetSqlStringCommand(PlansSql + " where [inner] = @inner and julianday(day) = julianday(@day) and type = @type order by version desc limit 1");
                    _database.AddInParameter(cmd, "inner", DbType.Int32, station.IdInner);
                    _database.AddInParameter(cmd, "day", DbType.DateTime, DataUtil.Plain(day));
                    _database.AddInParameter(cmd, "type", DbType.Int32, (int)type);
                    foreach (DataRow row in Rows(cmd))
                    {
                        // Results are appended station by station, and within a station in the
                        // order of the types array; each station's own subtree filters its values.
                        result.AddRange(GetValues(row, Flat(station)));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Последние версии планов за сутки по клиентам шлюза (clientId null - по всем); база одного пользователя, login не отбирает.
        /// </summary>
        public GateTaskVersion[] GetCurrentGatePlanVersionByDay(DateTime dt, string clientId, string login)
        {
            // Groups all plans of the day by client. max(version) is the client's latest version
            // over every type and station, and min(description) picks one description among the
            // joined objects, or null when none matches.
            DbCommand cmd = _database.GetSqlStringCommand("select p.clientId, max(p.version) as version, min(o.description) as description from MODES_Plans p left join MODES_Objects o on o.[inner] = p.[inner] " +
                "where julianday(p.day) = julianday(@day) and (@clientId is null or p.clientId = @clientId) group by p.clientId order by p.clientId");
            _database.AddInParameter(cmd, "day", DbType.DateTime, DataUtil.Plain(dt));
            // Because of "@clientId is null", a null clientId selects every client and a non-null
            // one keeps only that client's group.
            _database.AddInParameter(cmd, "clientId", DbType.String, clientId);
            return Rows(cmd).Select(row => new GateTaskVersion
            {
                GateTask = GateTasks.Em,
                ClientId = row["clientId"] as string,
                Description = row["description"] as string,
                Version = Convert.ToDateTime(row["version"])
            }).ToArray();
        }

        /// <summary>
        /// Записывает новую версию version плана типа type станции stationInner за сутки day со значениями values;
        /// возвращает номер версии (число планов этого типа станции за эти сутки).
        /// </summary>
        public int SavePlan(DateTime day, PlanType type, int stationInner, string clientId, DateTime version, IEnumerable<PlanValueItem> values)
        {
            // The new id is one above the current maximum, or 1 for an empty table; it is read
            // before the insert and reused for every value row.
            int idPlan = Convert.ToInt32(_database.ExecuteScalar(_database.GetSqlStringCommand("select coalesce(max(id), 0) + 1 from MODES_Plans")));
            DbCommand cmd = _database.GetSqlStringCommand("insert into MODES_Plans (id, day, type, [inner], clientId, version) values (@id, @day, @type, @inner, @clientId, @version)");
            _database.AddInParameter(cmd, "id", DbType.Int32, idPlan);
            _database.AddInParameter(cmd, "day", DbType.DateTime, DataUtil.Plain(day));
            _database.AddInParameter(cmd, "type", DbType.Int32, (int)type);
            _database.AddInParameter(cmd, "inner", DbType.Int32, stationInner);
            _database.AddInParameter(cmd, "clientId", DbType.String, clientId);
            _database.AddInParameter(cmd, "version", DbType.DateTime, DataUtil.Plain(version));
            _database.ExecuteNonQuery(cmd);
            // Values are inserted one by one after the header and linked to it by idPlan; an empty
            // sequence leaves a header with no points.
            foreach (PlanValueItem value in values)
            {
                cmd = _database.GetSqlStringCommand("insert into MODES_PlanValues (idPlan, [inner], idFactor, point, value) values (@idPlan, @inner, @idFactor, @point, @value)");
                _database.AddInParameter(cmd, "idPlan", DbType.Int32, idPlan);
                _database.AddInParameter(cmd, "inner", DbType.Int32, value.IdInner);
                _database.AddInParameter(cmd, "idFactor", DbType.Int32, value.IdFactor);
                _database.AddInParameter(cmd, "point", DbType.Int32, value.Point);
                _database.AddInParameter(cmd, "value", DbType.Double, value.Value);
                _database.ExecuteNonQuery(cmd);
            }
            // Counts every header for this day, type and station, including the one just inserted,
            // so the first save returns 1 and a third returns 3, whatever version time was passed.
            cmd = _database.GetSqlStringCommand("select count(*) from MODES_Plans where julianday(day) = julianday(@day) and type = @type and [inner] = @inner");
            _database.AddInParameter(cmd, "day", DbType.DateTime, DataUtil.Plain(day));
            _database.AddInParameter(cmd, "type", DbType.Int32, (int)type);
            _database.AddInParameter(cmd, "inner", DbType.Int32, stationInner);
            return Convert.ToInt32(_database.ExecuteScalar(cmd));
        }

        private IEnumerable<DataRow> Rows(DbCommand cmd)
        {
            // Only the first result table is used; every query in this class is a single select.
            return _database.ExecuteDataSet(cmd).Tables[0].Rows.Cast<DataRow>();
        }

        private static PlanInfoItem ToInfo(DataRow row)
        {
            return new PlanInfoItem
            {
                IdInner = Convert.ToInt32(row["inner"]),
                Type = (PlanType)Convert.ToInt32(row["type"]),
                Day = Convert.ToDateTime(row["day"]),
                Version = Convert.ToDateTime(row["version"]),
                ClientId = row["clientId"] as string
            };
        }

        /// <summary>
        /// Объект и все его потомки.
        /// </summary>
        private static IEnumerable<int> Flat(HeaderEquipments header)
        {
            // Pre-order walk: the object first, then each child subtree in turn. Example: 10 with
            // children 11 (which has child 12) and 13 gives 10, 11, 12, 13. It is lazy, so
            // Children is read only during enumeration.
            return new[] { header.IdInner }.Concat(header.Children.SelectMany(Flat));
        }

        /// <summary>
        /// Значения плана (строки MODES_Plans) по объектам inners.
        /// </summary>
        private IEnumerable<PlanValueItem> GetValues(DataRow planRow, IEnumerable<int> inners)
        {
            PlanInfoItem plan = ToInfo(planRow);
            // The set gives constant-time membership tests per row and ignores repeated ids.
            var wanted = new HashSet<int>(inners);
            DbCommand cmd = _database.GetSqlStringCommand("select [inner], idFactor, point, value from MODES_PlanValues where idPlan = @idPlan order by [inner], idFactor, point");
            _database.AddInParameter(cmd, "idPlan", DbType.Int32, Convert.ToInt32(planRow["id"]));
            // All points of the plan are loaded, ordered by object, factor and point, then
            // filtered in memory. Each item copies type, day and version from the header.
            return Rows(cmd).Where(row => wanted.Contains(Convert.ToInt32(row["inner"]))).Select(row => new PlanValueItem
            {
                IdInner = Convert.ToInt32(row["inner"]),
                IdFactor = Convert.ToInt32(row["idFactor"]),
                Point = Convert.ToInt32(row["point"]),
                Value = row.IsNull("value") ? (double?)null : Convert.ToDouble(row["value"]),
                Type = plan.Type,
                Day = plan.Day,
                Version = plan.Version
            }).ToList();
        }
    }
}
