/*
 * Builds descriptions of object types and their parameters from the metadata data set returned by
 * the metadata manager, and keeps built collections per day and area. GetObjectTypeCollection
 * checks a (date, area) key under a lock and, on a miss, calls BuildObjectTypes. BuildObjectTypes
 * walks every object type and keeps the non-constant parameter rows that ActualTypeParams finds
 * valid on that date. GetAllParams and GetAllVarReincarnations read metadata requested with
 * DateTime.MinValue and turn parameter and type-parameter rows into plain records.
 * ResetCollectionData empties the cache, so the next request rebuilds from fresh metadata.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Modes.BusinessLogic;

namespace Modes.DataAccess
{
    /// <summary>
    /// Описание типов объектов и параметров, построенное по метаданным.
    /// </summary>
    public class AdapterMetadata
    {
        private readonly IManagerMetadata _managerMetadata;
        /// <summary>
        /// The key holds the exact DateTime passed in, so two times on the same day get separate
        /// entries. All access goes through a lock on this dictionary itself.
        /// </summary>
        private readonly Dictionary<KeyValuePair<DateTime, int>, IGenObjectTypeCollection> _collections = new Dictionary<KeyValuePair<DateTime, int>, IGenObjectTypeCollection>();

        public AdapterMetadata(IManagerMetadata managerMetadata)
        {
            _managerMetadata = managerMetadata;
        }

        /// <summary>
        /// Типы объектов с переменными параметрами, действующими на dt в зоне idArea (построенные запоминаются до сброса).
        /// </summary>
        public IGenObjectTypeCollection GetObjectTypeCollection(DateTime dt, int idArea)
        {
            KeyValuePair<DateTime, int> key = new KeyValuePair<DateTime, int>(dt, idArea);
            IGenObjectTypeCollection result;
            lock (_collections)
            {
                // The build runs inside the lock, so callers for any key wait while one collection
                // is built; this keeps each key from being built twice.
                if (!_collections.TryGetValue(key, out result))
                {
                    // gridStep 0 leaves parameters that have no step of their own with step 0.
                    result = BuildObjectTypes(_managerMetadata.GetMetadataByDay(dt, idArea), dt, 0);
                    _collections[key] = result;
                }
            }
            // The same instance goes to every caller with this key until reset, so callers share
            // it and see each other's changes.
            return result;
        }

        public List<IParamDefinition> GetAllParams()
        {
            // The manager is asked for DateTime.MinValue and area 0. A null idValueType becomes 0
            // and a null xmlTag becomes null.
            return _managerMetadata.GetMetadataByDay(DateTime.MinValue, 0).MODES_Params
                .Select(n => (IParamDefinition)new ParamDefinition
                {
                    Id = n.id,
                    Name = n.name,
                    IdValueType = n.IsNull("idValueType") ? 0 : (int)n["idValueType"],
                    XmlTag = n.IsNull("xmlTag") ? null : (string)n["xmlTag"]
                })
                .ToList();
        }

        /// <summary>
        /// Все воплощения параметра paramName в типе объекта в зоне idArea, по началу действия.
        /// </summary>
        public List<VarParamPropertyes> GetAllVarReincarnations(int idObjectType, string paramName, int idArea)
        {
            MetadataDataSet md = _managerMetadata.GetMetadataByDay(DateTime.MinValue, idArea);
            // ToDictionary throws ArgumentException if two parameter rows share an id.
            Dictionary<int, string> names = md.MODES_Params.ToDictionary(n => n.id, n => n.name);
            // Rows whose idParam is not in MODES_Params are skipped. The area and task lists are
            // found by scanning those whole tables once per matching row. Results are sorted by
            // dt1, so the earliest reincarnation comes first.
            return md.MODES_ObjectTypeParams.Rows.Cast<DataRow>()
                .Where(n => n.Field<int>("idObjectType") == idObjectType && names.ContainsKey(n.Field<int>("idParam")) && names[n.Field<int>("idParam")] == paramName)
                .Select(n => new VarParamPropertyes
                {
                    Id = n.Field<int>("id"),
                    IdObjectType = idObjectType,
                    IdParam = n.Field<int>("idParam"),
                    ParamName = paramName,
                    Const = n.Field<bool>("isConst"),
                    Dt1 = n.Field<DateTime>("dt1"),
                    Dt2 = n.Field<DateTime?>("dt2"),
                    Input = n.Field<bool>("input"),
                    Required = n.Field<bool>("required"),
                    DefSource = n.Field<int?>("defSource"),
                    DefVal = n.Field<string>("defVal"),
                    IdSource = n.Field<int>("idSource"),
                    Order = n.Field<int>("ord"),
                    Description = n.Field<string>("description"),
                    Step = n.Field<int>("step"),
                    IdAreas = md.MODES_ObjectTypeParamAreas.Rows.Cast<DataRow>().Where(a => a.Field<int>("idObjectTypeParam") == n.Field<int>("id")).Select(a => a.Field<int>("idArea")).ToList(),
                    IdTasks = md.MODES_ObjectTypeParamTasks.Rows.Cast<DataRow>().Where(a => a.Field<int>("idObjectTypeParam") == n.Field<int>("id")).Select(a => a.Field<int>("idTask")).ToList()
                })
                .OrderBy(n => n.Dt1)
                .ToList();
        }

        /// <summary>
        /// Сброс построенных описаний (после изменения НСИ).
        /// </summary>
        public void ResetCollectionData()
        {
            lock (_collections)
            {
                _collections.Clear();
            }
        }

        /// <summary>
        /// Типы объектов по метаданным: переменные параметры, действующие на dt, по порядку.
        /// gridStep - шаг параметров без своего шага (0 - оставить 0).
        /// </summary>
        internal static GenObjTypeCollection BuildObjectTypes(MetadataDataSet md, DateTime dt, int gridStep)
        {
            // Throws ArgumentException on duplicate parameter ids, before any type is built.
            Dictionary<int, MetadataDataSet.MODES_ParamsRow> pars = md.MODES_Params.ToDictionary(n => n.id);
            GenObjTypeCollection result = new GenObjTypeCollection();
            // Every type row yields a type, even if no variable parameter is valid for it on dt.
            foreach (DataRow typeRow in md.MODES_ObjectTypes.Rows)
            {
                GenObjType type = new GenObjType
                {
                    Id = typeRow.Field<int>("id"),
                    Name = typeRow.Field<string>("name"),
                    Description = typeRow.Field<string>("description"),
                    IsInfrangible = typeRow.Field<bool>("infrangible")
                };
                // Constant parameters are left out. The ord order from ActualTypeParams is kept in
                // VarParams.
                foreach (DataRow row in ActualTypeParams(md, type.Id, dt).Where(n => !n.Field<bool>("isConst")))
                {
                    MetadataDataSet.MODES_ParamsRow par;
                    if (!pars.TryGetValue(row.Field<int>("idParam"), out par))
                    {
                        // A type-parameter row that points to an unknown parameter is dropped
                        // without an error.
                        continue;
                    }
                    int idValueType = par.IsNull("idValueType") ? 0 : (int)par["idValueType"];
                    // A step of 0 or less falls back to gridStep. For example, step 0 with
                    // gridStep 60 gives 60, and step 30 stays 30.
                    int step = row.Field<int>("step");
                    type.VarParams.Add(new GenObjTypeParam
                    {
                        Id = par.id,
                        Order = row.Field<int>("ord"),
                        Name = par.name,
                        IdValueType = idValueType,
                        ValueType = ToModesValueType(idValueType),
                        Step = step > 0 ? step : gridStep
                    });
                }
                result.Add(type);
            }
            return result;
        }

        /// <summary>
        /// Воплощения параметров типа, действующие на dt, по порядку.
        /// </summary>
        internal static IEnumerable<DataRow> ActualTypeParams(MetadataDataSet md, int idObjectType, DateTime dt)
        {
            // A row is valid on the half-open interval [dt1, dt2). It is not valid at dt2 itself,
            // and a null dt2 means no end.
            return md.MODES_ObjectTypeParams.Rows.Cast<DataRow>()
                .Where(n => n.Field<int>("idObjectType") == idObjectType && n.Field<DateTime>("dt1") <= dt && (n.IsNull("dt2") || n.Field<DateTime>("dt2") > dt))
                .OrderBy(n => n.Field<int>("ord"));
        }

        /// <summary>
        /// Типы значений выше String - перечисления.
        /// </summary>
        internal static ModesValueType ToModesValueType(int idValueType)
        {
            // Ids up to String's value are cast directly. Any larger id becomes Enum, so an id one
            // above String maps to Enum, not to its own member.
            return idValueType > (int)ModesValueType.String ? ModesValueType.Enum : (ModesValueType)idValueType;
        }
    }
}
