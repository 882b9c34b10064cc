/*
 * Builds an in-memory model of equipment objects for one day and zone from the metadata and
 * equipment datasets, and turns edited point values back into value rows. BuildTree filters
 * MODES_Objects rows with a validity predicate and a zone, then links them by owner.
 * GetModesTimeSlice and the header queries all start from that tree. GetBounds finds the interval
 * around the day in which neither objects nor type parameters change. CreateGenObject recursively
 * turns tree nodes into typed objects with variable and constant parameters. LoadValues fills
 * variable parameters from MODES_VarVal rows. SaveV2 later emits rows only for points whose
 * IsChanged reports true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.MdModules;
using Modes.NetAccess;

namespace Modes.DataAccess
{
    /// <summary>
    /// Модель, собранная из менеджеров метаданных, оборудования, данных, макетов и настроек
    /// (через сервер или над локальной базой).
    /// </summary>
    public partial class ManagerModel : IManagerModel
    {
        /// <summary>
        /// Metadata supplies object types and parameters per day, equipment supplies objects and
        /// constant values, data supplies stored point values, and options supplies layers with
        /// their system offsets.
        /// </summary>
        private readonly IManagerMetadata _managerMetadata;
        private readonly IManagerEquipment _managerEquipment;
        private readonly IManagerData _managerData;
        private readonly IManagerMaketList _managerMaketList;
        private readonly IManagerOptions _managerOptions;
        private readonly IServiceClient _serviceClient;
        private readonly Database _database;
        private readonly ModelType _modelType;

        public ManagerModel(IManagerMetadata managerMetadata, IManagerEquipment managerEquipment, IManagerData managerData,
            IManagerMaketList managerMaketList, IManagerOptions managerOptions, IServiceClient serviceClient, Database database, ModelType modelType)
        {
            _managerMetadata = managerMetadata;
            _managerEquipment = managerEquipment;
            _managerData = managerData;
            _managerMaketList = managerMaketList;
            _managerOptions = managerOptions;
            _serviceClient = serviceClient;
            _database = database;
            _modelType = modelType;
        }

        public IServiceClient ServiceClient
        {
            get { return _serviceClient; }
        }

        /// <summary>
        /// Секунд в сутках: число точек параметра - сутки, деленные на его шаг.
        /// </summary>
        private const int DaySeconds = 86400;

        /// <summary>
        /// Шаг сетки зоны, секунды: центральная зона - час, остальные - полчаса (как в NsiStorage).
        /// </summary>
        private static int GetGridStep(int idArea)
        {
            // Zone 0 gives 3600, so a parameter without its own step gets 86400 / 3600 = 24
            // points; any other zone gives 1800, or 48 points.
            return idArea == 0 ? 3600 : 1800;
        }

        /// <summary>
        /// Срез модели на сутки dt (системное время начала суток): дерево объектов зоны, действующих
        /// на dt, с типами и параметрами по метаданным; fillData - со значениями суток (по точке -
        /// значение слоя с наибольшим смещением).
        /// </summary>
        public IModesTimeSlice GetModesTimeSlice(DateTime dt, int idArea, bool fillData, int treeKind, int? idGate)
        {
            // The same grid step goes to both the type builder and CreateGenObject, so every
            // parameter without its own step uses the zone grid.
            int gridStep = GetGridStep(idArea);
            MetadataDataSet md = _managerMetadata.GetMetadataByDay(dt, idArea);
            EquipmentsDataSet eq = _managerEquipment.GetEquipments();
            // Objects whose type id is not in this dictionary still get created, with a bare type
            // that has no parameters.
            Dictionary<int, GenObjType> types = AdapterMetadata.BuildObjectTypes(md, dt, gridStep).ToDictionary(n => n.Id);

            DateTime dtFrom;
            DateTime? dtTo;
            // Only objects with dt1 <= dt < dt2 are kept; a null dt2 means the object has no end.
            List<Node> roots = BuildTree(eq, n => IsValidAt(n, dt), idArea);
            // The bounds are computed over all objects and type parameters, not only those of this
            // zone.
            GetBounds(eq, md, dt, out dtFrom, out dtTo);

            // dtFrom stays DateTime.MinValue when no row valid at dt has started, and that is
            // turned into null, meaning an unbounded start.
            ModesTimeSlice slice = new ModesTimeSlice(dt, idArea, dtFrom == DateTime.MinValue ? (DateTime?)null : dtFrom, dtTo, gridStep);
            // The lookup is built once, so the recursive object creation does not rescan the
            // table; a missing object id yields an empty sequence.
            ILookup<int, DataRow> constValues = eq.MODES_ConstValues.Rows.Cast<DataRow>().ToLookup(n => n.Field<int>("idObject"));
            foreach (Node root in roots)
            {
                slice.GenTree.Add(CreateGenObject(root, null, slice, types, md, constValues, dt, gridStep));
            }

            if (fillData)
            {
                // The flat list covers every object in every tree, so all values come from a
                // single data request.
                IList<IGenObject> objs = slice.GetGenObjectFlatList();
                DataDataSet data = _managerData.GetActualDataForObjects(objs.Select(n => n.IdInner).ToList(), dt);
                LoadValues(objs, data.MODES_VarVal.Rows.Cast<DataRow>());
            }
            return slice;
        }

        /// <summary>
        /// Дерево объектов зоны (null - всех зон), действующих на dtStart, и срок, в котором оно не меняется.
        /// </summary>
        public IList<HeaderEquipments> GetObjectsTreeForDay(DateTime dtStart, int? idArea, out DateTime dtFrom, out DateTime? dtTo, int treeKind)
        {
            // A null zone reads metadata for zone 0 but does not filter the tree by zone; the
            // metadata is only used for the infrangible flags.
            MetadataDataSet md = _managerMetadata.GetMetadataByDay(dtStart, idArea ?? 0);
            EquipmentsDataSet eq = _managerEquipment.GetEquipments();
            GetBounds(eq, md, dtStart, out dtFrom, out dtTo);
            return ToHeaders(BuildTree(eq, n => IsValidAt(n, dtTarget: dtStart), idArea), md);
        }

        /// <summary>
        /// Корневое оборудование зоны с потомками: действующее на dtTarget или (без dtTarget) в периоде dtStart..dtEnd.
        /// </summary>
        public IList<HeaderEquipments> GetHeaderEquipments(int? idArea, DateTime? dtTarget, DateTime? dtStart, DateTime? dtEnd)
        {
            // Metadata is read with DateTime.MinValue because here it only feeds the infrangible
            // flags in ToHeaders.
            MetadataDataSet md = _managerMetadata.GetMetadataByDay(DateTime.MinValue, idArea ?? 0);
            EquipmentsDataSet eq = _managerEquipment.GetEquipments();
            // With dtTarget, the check is a point-in-time test; otherwise it is an overlap with
            // the period, where a missing bound is open.
            Func<DataRow, bool> valid = dtTarget.HasValue ? (Func<DataRow, bool>)(n => IsValidAt(n, dtTarget.Value)) : (n => IsValidIn(n, dtStart, dtEnd));
            return ToHeaders(BuildTree(eq, valid, idArea), md);
        }

        /// <summary>
        /// Оборудование зоны типа idType (null - корневое) с потомками, действующее в периоде dtStart..dtEnd.
        /// </summary>
        public IList<HeaderEquipments> GetHeaderEquipments(int? idArea, int? idType, DateTime? dtStart, DateTime? dtEnd)
        {
            MetadataDataSet md = _managerMetadata.GetMetadataByDay(DateTime.MinValue, idArea ?? 0);
            EquipmentsDataSet eq = _managerEquipment.GetEquipments();
            List<Node> roots = BuildTree(eq, n => IsValidIn(n, dtStart, dtEnd), idArea);
            if (idType.HasValue)
            {
                // The whole forest is flattened, so a matching node and a matching descendant both
                // become roots, and the descendant also stays inside its ancestor's Children.
                roots = roots.SelectMany(n => n.GetFlatList()).Where(n => n.Row.Field<int>("idObjectType") == idType.Value).ToList();
            }
            return ToHeaders(roots, md);
        }

        public DateTime GetActualVersionMetadata(int idArea)
        {
            return _managerMetadata.GetMetaDataVersion(idArea);
        }

        /// <summary>
        /// Строки значений для сохранения: измененные точки объектов в слое со смещением layerOffset
        /// (системное) зоны объектов; очищенная точка - строка удаления.
        /// </summary>
        public DataDataSet SaveV2(IList<IGenObject> objs, int layerOffset, DateTime date, ValueSource source, int userId)
        {
            DataDataSet ds = new DataDataSet();
            if (objs.Count == 0)
            {
                // An empty input returns an empty dataset without looking up layers.
                return ds;
            }
            // The zone comes from the first object's slice only, and the layer found for it is
            // used for every object.
            int idArea = objs[0].TimeSlice.IdArea;
            // The layer is matched by its system offset within that zone; if none matches, an
            // exception is thrown before any row is built.
            ModesLayer layer = _managerOptions.GetLayersByArea(idArea).FirstOrDefault(n => n.OffsetSystem == layerOffset);
            if (layer == null)
            {
                throw new ModesCommonExeption(string.Format("Не найден слой со смещением {0} в синхронной зоне {1}", layerOffset, idArea));
            }

            // All rows of one call share the same write time.
            DateTime now = DateTime.UtcNow;
            // Distinct drops repeated entries of the same object so its points are not written
            // twice.
            foreach (IGenObject obj in objs.Distinct())
            {
                foreach (VarParam varParam in obj.VarParams.OfType<VarParam>())
                {
                    for (int i = 0; i < varParam.PointCount; i++)
                    {
                        if (!varParam.IsChanged(i))
                        {
                            continue;
                        }
                        object value = varParam.GetValue(i);
                        DataDataSet.MODES_VarValRow row = ds.MODES_VarVal.NewRow() as DataDataSet.MODES_VarValRow;
                        row.idObject = obj.IdInner;
                        row.idParam = varParam.Id;
                        row.dt = date;
                        row.point = i;
                        row.idLayer = layer.Id;
                        row.idSource = (int)source;
                        row.user = userId;
                        row.dtWrite = now;
                        // A cleared point (null value) becomes a delete row, and its value column
                        // is left unset.
                        row.action = value == null ? ManagerData.ActionDelete : ManagerData.ActionSet;
                        if (value != null)
                        {
                            // строковый параметр хранит текст, остальные - число
                            row["value"] = varParam.ValueType == ModesValueType.String ? Convert.ToString(value, CultureInfo.InvariantCulture) : (object)Convert.ToDouble(value, CultureInfo.InvariantCulture);
                        }
                        ds.MODES_VarVal.Rows.Add(row);
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Загрузка значений в объекты; текущие значения - по точке из слоя с наибольшим смещением.
        /// </summary>
        public IList<IGenObject> RefreshObjects(IList<IGenObject> genObjs, ModesStorageDataSet.MODES_VarValDataTable data, int? idArea)
        {
            // This uses the same loading as the slice fill, so the rows need idObject, idParam,
            // idLayer, point, idSource and value columns.
            LoadValues(genObjs, data.Rows.Cast<DataRow>());
            return genObjs;
        }

        /// <summary>
        /// Перечитать значения станции объекта (неделимого объекта с потомками; нет станции - объекта с потомками).
        /// </summary>
        public IGenObject[] RefreshObject(IGenObject genObj, int dataWnd, int sourceType, int idTask, DateTime? date)
        {
            // When GetInfrForObj returns null, the object itself is the root, and values are
            // re-read for it and all its descendants.
            IGenObject root = genObj.GetInfrForObj() ?? genObj;
            IGenObject[] objs = root.GetFlatList().ToArray();
            // Without an explicit date, values are read for the day of the object's time slice.
            DataDataSet data = _managerData.GetActualDataForObjects(objs.Select(n => n.IdInner).ToList(), date ?? genObj.TimeSlice.Date, sourceType, idTask);
            LoadValues(objs, data.MODES_VarVal.Rows.Cast<DataRow>());
            return objs;
        }

        /// <summary>
        /// Текущие значения объектов становятся исходными: сохраняется то, что изменено после этого.
        /// </summary>
        public void PrepareForEdit(IList<IGenObject> genObjs)
        {
            foreach (IGenObject obj in genObjs)
            {
                foreach (VarParam varParam in obj.VarParams.OfType<VarParam>())
                {
                    varParam.AcceptValues();
                }
            }
        }

        #region Построение модели

        /// <summary>
        /// Узел дерева объектов (строка MODES_Objects).
        /// </summary>
        private class Node
        {
            /// <summary>
            /// Children start empty and are filled by BuildTree, in ord then inner order.
            /// </summary>
            public Node(DataRow row)
            {
                Row = row;
                Children = new List<Node>();
            }

            public DataRow Row { get; private set; }

            public List<Node> Children { get; private set; }

            public IEnumerable<Node> GetFlatList()
            {
                // Pre-order: the node comes first, then each child's subtree in Children order.
                return new[] { this }.Concat(Children.SelectMany(n => n.GetFlatList()));
            }
        }

        private static bool IsValidAt(DataRow row, DateTime dtTarget)
        {
            // The interval is half-open: a row whose dt2 equals dtTarget is no longer valid at
            // that moment.
            return row.Field<DateTime>("dt1") <= dtTarget && (row.IsNull("dt2") || row.Field<DateTime>("dt2") > dtTarget);
        }

        private static bool IsValidIn(DataRow row, DateTime? dtStart, DateTime? dtEnd)
        {
            // Overlap test: a row ending exactly at dtStart is excluded, while a row starting
            // exactly at dtEnd is included.
            return (!dtEnd.HasValue || row.Field<DateTime>("dt1") <= dtEnd.Value) && (!dtStart.HasValue || row.IsNull("dt2") || row.Field<DateTime>("dt2") > dtStart.Value);
        }

        /// <summary>
        /// Дерево отобранных объектов зоны (null - всех зон); объект без владельца среди отобранных - корневой.
        /// Потомки - по порядку (ord).
        /// </summary>
        private static List<Node> BuildTree(EquipmentsDataSet eq, Func<DataRow, bool> valid, int? idArea)
        {
            // ToDictionary throws if two kept rows share an inner value; rows with a null idArea
            // are dropped whenever a zone is given.
            Dictionary<int, Node> nodes = eq.MODES_Objects.Rows.Cast<DataRow>()
                .Where(n => valid(n) && (!idArea.HasValue || (!n.IsNull("idArea") && n.Field<int>("idArea") == idArea.Value)))
                .ToDictionary(n => n.Field<int>("inner"), n => new Node(n));
            List<Node> roots = new List<Node>();
            // Sorting before linking fixes the order of both the roots and each Children list: ord
            // first, then inner on ties.
            foreach (Node node in nodes.Values.OrderBy(n => n.Row.Field<int>("ord")).ThenBy(n => n.Row.Field<int>("inner")))
            {
                Node owner;
                // An owner that was filtered out (invalid, or in another zone) is not in the
                // dictionary, so the node becomes a root.
                if (!node.Row.IsNull("idOwner") && nodes.TryGetValue(node.Row.Field<int>("idOwner"), out owner))
                {
                    owner.Children.Add(node);
                }
                else
                {
                    roots.Add(node);
                }
            }
            return roots;
        }

        /// <summary>
        /// Срок вокруг dt, в котором не меняются ни объекты, ни воплощения параметров:
        /// от последнего начала до ближайшего конца или начала после dt (null - не ограничен).
        /// </summary>
        private static void GetBounds(EquipmentsDataSet eq, MetadataDataSet md, DateTime dt, out DateTime dtFrom, out DateTime? dtTo)
        {
            // MinValue and null mean that no row bounds the interval on that side.
            dtFrom = DateTime.MinValue;
            dtTo = null;
            foreach (DataRow row in eq.MODES_Objects.Rows.Cast<DataRow>().Concat(md.MODES_ObjectTypeParams.Rows.Cast<DataRow>()))
            {
                DateTime dt1 = row.Field<DateTime>("dt1");
                DateTime? dt2 = row.Field<DateTime?>("dt2");
                // end is the next change after dt. For example, a row starting two days after dt
                // gives that start; a row that started earlier and ends one day after dt gives
                // that end; a row that ended before dt gives none.
                DateTime? end = dt1 > dt ? dt1 : (dt2.HasValue && dt2.Value > dt ? dt2 : null);
                // dtFrom becomes the latest start among rows valid at dt; rows that ended before
                // dt do not move it.
                if (dt1 <= dt && dt1 > dtFrom && (!dt2.HasValue || dt2.Value > dt))
                {
                    dtFrom = dt1;
                }
                if (end.HasValue && (!dtTo.HasValue || end.Value < dtTo.Value))
                {
                    dtTo = end;
                }
            }
        }

        private static IList<HeaderEquipments> ToHeaders(IEnumerable<Node> nodes, MetadataDataSet md)
        {
            // These are the ids of types flagged infrangible; nodes of those types get Infrangible
            // = true.
            HashSet<int> infrangible = new HashSet<int>(md.MODES_ObjectTypes.Rows.Cast<DataRow>().Where(n => n.Field<bool>("infrangible")).Select(n => n.Field<int>("id")));
            // The delegate is declared as null first so the lambda can call itself for the
            // children.
            Func<Node, HeaderEquipments> convert = null;
            convert = node => new HeaderEquipments
            {
                IdInner = node.Row.Field<int>("inner"),
                Infrangible = infrangible.Contains(node.Row.Field<int>("idObjectType")),
                Children = node.Children.Select(convert).ToList()
            };
            return nodes.Select(convert).ToList();
        }

        private static GenObject CreateGenObject(Node node, GenObject owner, ModesTimeSlice slice, Dictionary<int, GenObjType> types, MetadataDataSet md,
            ILookup<int, DataRow> constValues, DateTime dt, int gridStep)
        {
            DataRow row = node.Row;
            GenObjType type;
            if (!types.TryGetValue(row.Field<int>("idObjectType"), out type))
            {
                type = new GenObjType { Id = row.Field<int>("idObjectType") };
            }
            GenObject obj = new GenObject(row.Field<int>("inner"), row.Field<string>("name"), row.Field<string>("description"), row.Field<int>("ord"), type, slice, owner);

            foreach (GenObjTypeParam par in type.VarParams)
            {
                // A parameter step of 900 gives 86400 / 900 = 96 points; a step of 0 or less falls
                // back to the zone grid.
                int pointCount = DaySeconds / (par.Step > 0 ? par.Step : gridStep);
                if (par.ValueType == ModesValueType.Enum)
                {
                    VarParamEnum varParam = new VarParamEnum(par.Id, par.Name, false, pointCount);
                    // Enum items are taken from metadata rows with the parameter's value type.
                    foreach (var enumValue in md.MODES_EnumValues.Where(n => n.idValueType == par.IdValueType))
                    {
                        varParam.EnumValues.Add(new EnumTypeItem { Id = enumValue.id, Name = enumValue.name, Description = enumValue.description });
                    }
                    obj.VarParams.Add(varParam);
                }
                else
                {
                    obj.VarParams.Add(new VarParam(par.Id, par.Name, par.ValueType, false, pointCount));
                }
            }

            // постоянные параметры: значение объекта, нет его - значение по умолчанию
            Dictionary<int, MetadataDataSet.MODES_ParamsRow> pars = md.MODES_Params.ToDictionary(n => n.id);
            // Constant parameters are those of the type's parameters valid at dt that are flagged
            // isConst; an idParam missing from MODES_Params is skipped.
            foreach (DataRow typeParam in AdapterMetadata.ActualTypeParams(md, type.Id, dt).Where(n => n.Field<bool>("isConst")))
            {
                MetadataDataSet.MODES_ParamsRow par;
                if (!pars.TryGetValue(typeParam.Field<int>("idParam"), out par))
                {
                    continue;
                }
                // The object's own value comes first, then the type default; if both are null, the
                // parameter is not added.
                DataRow valueRow = constValues[obj.IdInner].FirstOrDefault(n => n.Field<int>("idParam") == par.id);
                string value = valueRow != null ? valueRow.Field<string>("value") : typeParam.Field<string>("defVal");
                if (value != null)
                {
                    // Constants are keyed by parameter name; a null idValueType passes 0 to the
                    // type mapping.
                    obj.ConstParams[par.name] = new ConstParam(ToConstValue(value, AdapterMetadata.ToModesValueType(par.IsNull("idValueType") ? 0 : (int)par["idValueType"])));
                }
            }

            foreach (Node child in node.Children)
            {
                obj.Children.Add(CreateGenObject(child, obj, slice, types, md, constValues, dt, gridStep));
            }
            return obj;
        }

        private static object ToConstValue(string value, ModesValueType valueType)
        {
            switch (valueType)
            {
                case ModesValueType.Analog:
                    // The invariant culture makes "1.5" parse the same everywhere; text that is
                    // not a number throws a FormatException.
                    return double.Parse(value, CultureInfo.InvariantCulture);
                case ModesValueType.Boolean:
                    // Only "1" or "true" (in any case) give true; any other text gives false.
                    return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
                case ModesValueType.Enum:
                case ModesValueType.RelatedTable:
                    return int.Parse(value, CultureInfo.InvariantCulture);
                default:
                    return value;
            }
        }

        /// <summary>
        /// Значение точки в модели по хранимому значению (число; у строкового параметра - текст).
        /// </summary>
        private static object ToModelValue(object value, ModesValueType valueType)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            if (valueType == ModesValueType.String)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            // A stored 1.0 for a Boolean gives true, 3.0 for an Enum gives 3, and an Analog value
            // stays a double.
            double number = Convert.ToDouble(value);
            switch (valueType)
            {
                case ModesValueType.Boolean:
                    return number != 0;
                case ModesValueType.Enum:
                case ModesValueType.RelatedTable:
                    return (int)number;
                default:
                    return number;
            }
        }

        /// <summary>
        /// Раскладывает строки значений (MODES_VarVal) по параметрам объектов и выставляет значения
        /// последнего слоя.
        /// </summary>
        private void LoadValues(IEnumerable<IGenObject> objs, IEnumerable<DataRow> rows)
        {
            // Offsets cover the layers of all zones; a row whose layer id is unknown gets offset 0
            // from TryGetValue.
            Dictionary<int, int> offsets = new Dictionary<int, int>();
            foreach (ModesLayer layer in _managerOptions.GetLayers())
            {
                offsets[layer.Id] = layer.OffsetSystem;
            }
            // The key packs the object id into the high 32 bits and the parameter id into the low
            // ones. The uint cast keeps a negative parameter id from filling the high bits. For
            // example, object 5 and parameter 7 give 21474836487.
            ILookup<long, DataRow> byParam = rows.ToLookup(n => ((long)n.Field<int>("idObject") << 32) | (uint)n.Field<int>("idParam"));
            foreach (IGenObject obj in objs)
            {
                foreach (VarParam varParam in obj.VarParams.OfType<VarParam>())
                {
                    varParam.LoadLayerValues(byParam[((long)obj.IdInner << 32) | (uint)varParam.Id].Select(n =>
                    {
                        int offset;
                        offsets.TryGetValue(n.Field<int>("idLayer"), out offset);
                        return new LayerValue
                        {
                            Point = n.Field<int>("point"),
                            Offset = offset,
                            Source = (ValueSource)n.Field<int>("idSource"),
                            Value = ToModelValue(n["value"], varParam.ValueType)
                        };
                    }));
                    // This runs for every parameter, including those with no matching rows.
                    varParam.ResetToLayer(null, null);
                }
            }
        }

        #endregion
    }
}
