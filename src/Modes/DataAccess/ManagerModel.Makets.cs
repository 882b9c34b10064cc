/*
 * Turns maket datasets from the maket list manager into header, equipment and value objects,
 * creates new makets in memory as Added rows for the caller to save, and writes a maket's values
 * as XML. Acceptance and its reversal each load one maket with values and mark or clear
 * idLayerAccept on its composition objects. They then push values into data layers through the
 * data manager and save the same dataset back, so the previous layer values kept in oldValue and
 * oldSource are there for a later reject. MemberOf links each value row to the composition object
 * it belongs to by walking object owners.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.MdModules;

namespace Modes.DataAccess
{
    /// <summary>
    /// Модель: макеты (создание, чтение, акцепт и отмена акцепта, XML макета).
    /// </summary>
    public partial class ManagerModel
    {
        public IList<IMaketHeader> GetMaketHeaders(params Guid[] maketsUid)
        {
            // Each header row becomes a MaketHeader in dataset order, and ids that are not found
            // produce no entry.
            return _managerMaketList.GetMaketHeaders(maketsUid).MODES_Makets.Select(n => (IMaketHeader)new MaketHeader(n)).ToList();
        }

        public IList<IMaketHeader> GetMaketHeaders(DateTime dt1, DateTime dt2)
        {
            return _managerMaketList.GetMaketHeaders(dt1, dt2).MODES_Makets.Select(n => (IMaketHeader)new MaketHeader(n)).ToList();
        }

        /// <summary>
        /// Состав макетов с признаками акцепта, в порядке mrid (ненайденные макеты пропускаются).
        /// </summary>
        public IList<IMaketEquipmentInfo> GetMaketEquipmentInfo(IList<Guid> mrid)
        {
            // Makets are loaded without values, and each maket's objects are picked out by
            // filtering on maketMrid.
            MaketListDataSet ds = _managerMaketList.GetMakets(mrid.ToArray(), false);
            return ds.MODES_Makets.Select(m => (IMaketEquipmentInfo)new MaketEquipmentInfo(m.mrid,
                ds.MODES_MaketObjects.Where(n => n.maketMrid == m.mrid).Select(n => (IEquipmentInfo)new EquipmentInfo(n)).ToList())).ToList();
        }

        public IList<IMaketEquipment> GetMaketEquipment(IList<Guid> mrid)
        {
            // Values are needed here, so makets are read with data.
            MaketListDataSet ds = _managerMaketList.GetMakets(mrid.ToArray(), true);
            List<IMaketEquipment> result = new List<IMaketEquipment>();
            // объекты состава и объекты со значениями (потомки неделимых объектов)
            foreach (var obj in ds.MODES_MaketObjects.Select(n => new { n.maketMrid, n.idObject })
                .Union(ds.MODES_MaketValues.Select(n => new { n.maketMrid, n.idObject })))
            {
                // The union of (maketMrid, idObject) pairs from composition and value rows
                // compares anonymous objects by value, so each object appears once per maket. For
                // example, station 5 in the composition with values on 5 and on its child 7 gives
                // two entries, 5 and 7. A composition object without values gets an empty list.
                result.Add(new MaketEquipment(obj.maketMrid, obj.idObject, ds.MODES_MaketValues
                    .Where(n => n.maketMrid == obj.maketMrid && n.idObject == obj.idObject)
                    .Select(n => new MaketValue { IdParam = n.idParam, Point = n.point, Value = n.value }).ToList()));
            }
            return result;
        }

        /// <summary>
        /// Макеты, на все станции которых у пользователя есть (whichHas) или нет права акцепта.
        /// </summary>
        public HashSet<Guid> GetGuidRgt(Guid[] mridMakets, bool whichHas)
        {
            // Roles of the current user come from the aggregate API.
            ModesUserInfo user = ModesAggregateApiFactory.GetAggregateApi().UserInfoRoles;
            MaketListDataSet ds = _managerMaketList.GetMakets(mridMakets, false);
            HashSet<Guid> result = new HashSet<Guid>();
            foreach (MaketListDataSet.MODES_MaketsRow maket in ds.MODES_Makets)
            {
                // Only infrangible composition objects are checked, and All is true on an empty
                // set. A maket without stations therefore counts as one where the user has the
                // right.
                bool has = ds.MODES_MaketObjects.Where(n => n.maketMrid == maket.mrid && n.infrangible).All(n => user.IsRoles(n.idObject, AuthRoles.Acceptor));
                if (has == whichHas)
                {
                    result.Add(maket.mrid);
                }
            }
            return result;
        }

        /// <summary>
        /// Станции (неделимые объекты) макетов.
        /// </summary>
        public Dictionary<Guid, IMaketEquipmentInfo> GetMaketsInfragibleObjects(Guid[] mridMakets)
        {
            MaketListDataSet ds = _managerMaketList.GetMakets(mridMakets, false);
            // The dictionary is keyed by maket id, and makets that are not found are absent.
            // Composition objects without the infrangible flag are left out of each list.
            return ds.MODES_Makets.ToDictionary(m => m.mrid, m => (IMaketEquipmentInfo)new MaketEquipmentInfo(m.mrid,
                ds.MODES_MaketObjects.Where(n => n.maketMrid == m.mrid && n.infrangible).Select(n => (IEquipmentInfo)new EquipmentInfo(n)).ToList()));
        }

        /// <summary>
        /// XML макета объекта (с потомками) на сутки dtTarget после дорасчета модулем calc:
        /// &lt;Maket dtTarget task syncZone&gt;&lt;Object inner name infrangible&gt;&lt;Param id name&gt;&lt;Point n v/&gt;.
        /// Этот же формат читает прием макета (AdapterImportSO.importMaket).
        /// </summary>
        public XmlDocument GenerateMaket(ICalc calc, IGenObject genObject, DateTime dtTarget, ModesTaskType idTask, ParamSource[] paramSources, SyncZone syncZone)
        {
            if (calc != null)
            {
                // Recalculation runs first so the XML carries calculated values. With a null calc,
                // the current values are written as they are.
                calc.Calculate(genObject);
            }
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Maket");
            // The sortable date format and the invariant culture keep these attributes independent
            // of the machine's regional settings.
            root.SetAttribute("dtTarget", dtTarget.ToString("s", CultureInfo.InvariantCulture));
            root.SetAttribute("task", ((int)idTask).ToString(CultureInfo.InvariantCulture));
            root.SetAttribute("syncZone", ((int)syncZone).ToString(CultureInfo.InvariantCulture));
            doc.AppendChild(root);
            // Every object of the flat list becomes a direct child of Maket, so ownership is not
            // nested in the XML; each object keeps only its infrangible flag.
            foreach (IGenObject obj in genObject.GetFlatList())
            {
                XmlElement xObj = doc.CreateElement("Object");
                xObj.SetAttribute("inner", obj.IdInner.ToString(CultureInfo.InvariantCulture));
                xObj.SetAttribute("name", obj.Name);
                xObj.SetAttribute("infrangible", obj.GenObjType.IsInfrangible ? "1" : "0");
                root.AppendChild(xObj);
                foreach (IVarParam varParam in obj.VarParams)
                {
                    XmlElement xParam = doc.CreateElement("Param");
                    xParam.SetAttribute("id", varParam.Id.ToString(CultureInfo.InvariantCulture));
                    xParam.SetAttribute("name", varParam.Name);
                    xObj.AppendChild(xParam);
                    for (int i = 0; i < varParam.PointCount; i++)
                    {
                        object value = varParam.GetValue(i);
                        // Null points are skipped, but n keeps the point index. Values at points 0
                        // and 2, with point 1 empty, give Point n=0 and n=2, so the gap survives.
                        if (value != null)
                        {
                            XmlElement xPoint = doc.CreateElement("Point");
                            xPoint.SetAttribute("n", i.ToString(CultureInfo.InvariantCulture));
                            // The round-trip format keeps the double exact when it is parsed back.
                            xPoint.SetAttribute("v", Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture));
                            xParam.AppendChild(xPoint);
                        }
                    }
                }
            }
            return doc;
        }

        /// <summary>
        /// Новые макеты 53500 (по макету на запрос): объекты запроса с потомками и их значения.
        /// Макеты не записываются: их сохраняет вызывающий.
        /// </summary>
        public MaketListDataSet CreateMaket53500(IEnumerable<QuerySaveMaket> queries, out List<Guid> maketUids, ValueSource valueSource, string author)
        {
            MaketListDataSet ds = new MaketListDataSet();
            maketUids = new List<Guid>();
            foreach (QuerySaveMaket query in queries)
            {
                // Distinct drops objects reached through more than one query entry. The same list
                // serves as both the composition and the source of values.
                List<IGenObject> objs = query.objList.SelectMany(n => n.GetFlatList()).Distinct().ToList();
                // The area is taken from the first object's time slice. A query with no objects
                // gives area 0 and a maket with no objects.
                int idArea = objs.Count > 0 ? objs[0].TimeSlice.IdArea : 0;
                maketUids.Add(AddMaket(ds, query.idLayer, idArea, query.date, author, query.comment, objs, objs, valueSource));
            }
            return ds;
        }

        /// <summary>
        /// Макет слоя idLayer на сутки dt по объектам objects (infrangibleOnly - в составе только
        /// неделимые из них); withData - со значениями объектов и их потомков.
        /// </summary>
        public MaketListDataSet CreateMaket(int idLayer, int idArea, DateTime dt, string name, string sender, string description, IList<IGenObject> objects,
            bool withData, bool infrangibleOnly, int idUser, ValueSource valueSource, bool backMaket)
        {
            MaketListDataSet ds = new MaketListDataSet();
            // With infrangibleOnly, the composition holds only the given objects that are
            // infrangible, not their descendants, while withValues still covers all descendants.
            // MemberOf later ties those descendants' values back to their station.
            List<IGenObject> members = infrangibleOnly ? objects.Where(n => n.GenObjType.IsInfrangible).ToList() : objects.SelectMany(n => n.GetFlatList()).Distinct().ToList();
            List<IGenObject> withValues = withData ? objects.SelectMany(n => n.GetFlatList()).Distinct().ToList() : new List<IGenObject>();
            // sender falls back to name when it is null.
            AddMaket(ds, idLayer, idArea, dt, sender ?? name, description, members, withValues, valueSource);
            return ds;
        }

        private Guid AddMaket(MaketListDataSet ds, int idLayer, int idArea, DateTime dt, string sender, string comment, IEnumerable<IGenObject> members,
            IEnumerable<IGenObject> withValues, ValueSource valueSource)
        {
            // An unknown layer leaves idTask at 0.
            ModesLayer layer = _managerOptions.GetModesLayerById(idLayer);
            DateTime now = DateTime.UtcNow;
            MaketListDataSet.MODES_MaketsRow maket = (MaketListDataSet.MODES_MaketsRow)ds.MODES_Makets.NewRow();
            maket.mrid = Guid.NewGuid();
            maket.dtTarget = dt;
            maket.idArea = idArea;
            maket.idTask = layer != null ? layer.IdTask : 0;
            maket.idLayer = idLayer;
            // New makets start in the Draft folder with the spNone processing category.
            maket.state = ManagerMaketList.ConvertMaketStateToInt(StatePosted.Draft, StateProceed.spNone);
            maket.sender = sender;
            maket.comment = comment;
            // Creation and receipt share one UTC moment.
            maket.dtCreated = now;
            maket.dtReceived = now;
            // Rows are only added to the dataset, not saved; their Added state makes a later
            // UpdateMakets insert them.
            ds.MODES_Makets.Rows.Add(maket);

            foreach (IGenObject obj in members)
            {
                MaketListDataSet.MODES_MaketObjectsRow row = (MaketListDataSet.MODES_MaketObjectsRow)ds.MODES_MaketObjects.NewRow();
                row.maketMrid = maket.mrid;
                row.idObject = obj.IdInner;
                row.infrangible = obj.GenObjType.IsInfrangible;
                ds.MODES_MaketObjects.Rows.Add(row);
            }
            foreach (IGenObject obj in withValues)
            {
                foreach (IVarParam varParam in obj.VarParams)
                {
                    for (int i = 0; i < varParam.PointCount; i++)
                    {
                        object value = varParam.GetValue(i);
                        if (value != null)
                        {
                            // Each non-null point becomes one value row tagged with valueSource,
                            // and null points produce nothing.
                            AddValue(ds, maket.mrid, obj.IdInner, varParam.Id, i, valueSource, Convert.ToDouble(value, CultureInfo.InvariantCulture));
                        }
                    }
                }
            }
            return maket.mrid;
        }

        /// <summary>
        /// oldValue and oldSource are not set here; acceptance fills them in.
        /// </summary>
        internal static void AddValue(MaketListDataSet ds, Guid mrid, int idObject, int idParam, int point, ValueSource source, double value)
        {
            MaketListDataSet.MODES_MaketValuesRow row = (MaketListDataSet.MODES_MaketValuesRow)ds.MODES_MaketValues.NewRow();
            row.maketMrid = mrid;
            row.idObject = idObject;
            row.idParam = idParam;
            row.point = point;
            row.idSource = (int)source;
            row.value = value;
            ds.MODES_MaketValues.Rows.Add(row);
        }

        private MaketListDataSet GetMaket(Guid maketUid)
        {
            MaketListDataSet ds = _managerMaketList.GetMakets(new[] { maketUid }, true);
            // Accept and reject need exactly one existing maket, so an unknown id throws instead
            // of returning an empty dataset.
            if (ds.MODES_Makets.Rows.Count == 0)
            {
                throw new ModesCommonExeption("Макет " + maketUid + " не найден");
            }
            return ds;
        }

        /// <summary>
        /// Акцепт макета 53500: значения неакцептованных объектов objInners записываются в слой idLayer
        /// на сутки dt, как при сохранении данных; прежние значения слоя запоминаются в макете для отмены.
        /// </summary>
        public void AcceptMaket53500(Guid maketUid, int[] objInners, DateTime dt, int idLayer, out Guid[] updatedMaketsUids, int author, bool autoAccept)
        {
            MaketListDataSet ds = GetMaket(maketUid);
            HashSet<int> accepted = new HashSet<int>();
            foreach (MaketListDataSet.MODES_MaketObjectsRow obj in ds.MODES_MaketObjects)
            {
                // Objects that are already accepted keep their layer and are skipped, so a second
                // acceptance does not overwrite the old values remembered from the first.
                // objInners entries that are not in the composition are ignored.
                if (objInners.Contains(obj.idObject) && obj.idLayerAccept == null)
                {
                    obj.idLayerAccept = idLayer;
                    accepted.Add(obj.idObject);
                }
            }

            Func<int, int?> memberOf = MemberOf(ds);
            // A value is taken when its object, or its nearest ancestor in the composition, was
            // accepted in this call, so values of descendants follow their station.
            List<MaketListDataSet.MODES_MaketValuesRow> values = ds.MODES_MaketValues.Where(n => memberOf(n.idObject) is int m && accepted.Contains(m)).ToList();
            // Current values of those objects on dt, narrowed to the target layer and keyed by
            // object/param/point.
            Dictionary<string, DataDataSet.MODES_VarValRow> current = _managerData.GetActualDataForObjects(values.Select(n => n.idObject).Distinct().ToList(), dt).MODES_VarVal
                .Where(n => n.idLayer == idLayer).ToDictionary(n => ValueKey(n.idObject, n.idParam, n.point));
            DataDataSet data = new DataDataSet();
            foreach (MaketListDataSet.MODES_MaketValuesRow value in values)
            {
                DataDataSet.MODES_VarValRow old;
                // The previous layer value is stored in the maket, and a missing point is recorded
                // as a null oldSource, which tells reject to delete the point. For example, a
                // layer value of 40 from source 2 gives oldValue 40 and oldSource 2.
                if (current.TryGetValue(ValueKey(value.idObject, value.idParam, value.point), out old))
                {
                    value.oldValue = old.IsNull("value") ? (double?)null : old.value;
                    value.oldSource = old.idSource;
                }
                else
                {
                    value.oldValue = null;
                    value.oldSource = null;
                }
                // The maket's own value and source go into the layer.
                AddVarVal(data, value, dt, idLayer, value.idSource, value.value, author);
            }
            // Layer data is written before the maket is saved. If this write throws, the
            // acceptance marks and old values are not stored either.
            _managerData.Update(data, author, true, true);
            // Saving the same dataset writes the modified object rows (new idLayerAccept) and
            // value rows (old values) through UpdateMakets.
            _managerMaketList.UpdateMakets(ds, null, null);
            // Always reports just this maket.
            updatedMaketsUids = new[] { maketUid };
        }

        /// <summary>
        /// Отмена акцепта макета 53500: в слоях акцепта восстанавливаются прежние значения
        /// (не было значения - точка удаляется).
        /// </summary>
        public void RejectMaket53500(Guid maketUid, int author)
        {
            MaketListDataSet ds = GetMaket(maketUid);
            // The day comes from the maket header, whereas acceptance takes it from the caller.
            DateTime dt = ds.MODES_Makets[0].dtTarget;
            Dictionary<int, int> layers = new Dictionary<int, int>();
            foreach (MaketListDataSet.MODES_MaketObjectsRow obj in ds.MODES_MaketObjects)
            {
                // Remembers each accepted object's layer and clears the mark, so the object can be
                // accepted again.
                if (obj.idLayerAccept != null)
                {
                    layers.Add(obj.idObject, obj.idLayerAccept.Value);
                    obj.idLayerAccept = null;
                }
            }

            Func<int, int?> memberOf = MemberOf(ds);
            DataDataSet data = new DataDataSet();
            // Only values that belong to accepted objects are restored.
            foreach (MaketListDataSet.MODES_MaketValuesRow value in ds.MODES_MaketValues.Where(n => memberOf(n.idObject) is int m && layers.ContainsKey(m)))
            {
                // With no previous value (oldSource null), null is written, which AddVarVal turns
                // into a delete under the maket's own source; otherwise the old value and source
                // are put back. For example, oldValue 40 with oldSource 2 restores 40 from source
                // 2.
                AddVarVal(data, value, dt, layers[memberOf(value.idObject).Value], value.oldSource ?? value.idSource, value.oldSource == null ? null : value.oldValue, author);
                // Old values are cleared so that a later acceptance records fresh ones.
                value.oldValue = null;
                value.oldSource = null;
            }
            // Layers are restored before the maket is saved.
            _managerData.Update(data, author, true, true);
            _managerMaketList.UpdateMakets(ds, null, null);
        }

        /// <summary>
        /// Объект состава макета (одного, ds - макет), к которому относится значение объекта: сам
        /// объект или ближайший его предок из состава (значения неделимого объекта идут вместе со
        /// значениями его потомков); null - ни того, ни другого.
        /// </summary>
        private Func<int, int?> MemberOf(MaketListDataSet ds)
        {
            // The maket's composition and an owner map built from all equipment are created once,
            // and the returned function reuses both for each value.
            HashSet<int> members = new HashSet<int>(ds.MODES_MaketObjects.Select(n => n.idObject));
            Dictionary<int, int?> owners = _managerEquipment.GetEquipments().MODES_Objects
                .ToDictionary(n => n.inner, n => n.IsNull("idOwner") ? (int?)null : Convert.ToInt32(n["idOwner"]));
            return idObject =>
            {
                int? id = idObject;
                // Climbs owners until it reaches a composition object or the chain ends. For
                // example, object 7 owned by 5, with 5 in the composition, maps to 5; an object
                // with no ancestor in the composition maps to null.
                while (id != null && !members.Contains(id.Value))
                {
                    int? owner;
                    id = owners.TryGetValue(id.Value, out owner) ? owner : null;
                }
                return id;
            };
        }

        private static string ValueKey(int idObject, int idParam, int point)
        {
            // Object 5, parameter 12, point 3 give the key 5/12/3; the separator keeps keys such
            // as 1/23/4 and 12/3/4 apart.
            return idObject + "/" + idParam + "/" + point;
        }

        /// <summary>
        /// Строка записи значения точки; value null - удаление точки.
        /// </summary>
        private static void AddVarVal(DataDataSet data, MaketListDataSet.MODES_MaketValuesRow value, DateTime dt, int idLayer, int idSource, double? newValue, int author)
        {
            DataDataSet.MODES_VarValRow row = (DataDataSet.MODES_VarValRow)data.MODES_VarVal.NewRow();
            row.idObject = value.idObject;
            row.idParam = value.idParam;
            row.dt = dt;
            row.point = value.point;
            row.idLayer = idLayer;
            row.idSource = idSource;
            row.user = author;
            // The write time is the current UTC moment, taken separately for each row.
            row.dtWrite = DateTime.UtcNow;
            // A null newValue marks the row as a delete and stores DBNull as its value.
            row.action = newValue == null ? ManagerData.ActionDelete : ManagerData.ActionSet;
            row["value"] = (object)newValue ?? DBNull.Value;
            data.MODES_VarVal.Rows.Add(row);
        }
    }
}
