/*
 * Provides the nested helper types the aggregate API uses to build and cache equipment models,
 * read and bulk-edit parameter values, look up layers and read the local control center header.
 * Models and NSI equipment trees are cached in static two-slot arrays that every instance shares:
 * a zone below 1 uses slot 0 and any other zone uses slot 1. A slot is rebuilt when it is empty,
 * older than five minutes, or no longer covers the requested date. BulkLoad finds the cached
 * model, locks the affected stations, writes the requested points, runs the calculation modules,
 * saves, and always unlocks at the end. Most members reach their data through the factory's
 * aggregate API instead of holding it themselves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Remoting;
using System.Security.Principal;
using System.ServiceModel;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using Modes.MdModules;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Агрегатный интерфейс
    /// </summary>
    public partial class ModesAggregateApi : uInterface, IAggregateApi, Modes.DataAccess.IApiGateConnect, Modes.Api.IApiMaket53500, Modes.Api.IApiMaketOffLine, Modes.DataAccess.IApiPlan, Modes.Api.IApiSchedule, Modes.Api.IApiSecurity, Modes.Api.IApiZVK, Modes.DataAccess.IApiBusinessProcesses
    {
        #region Внутренние типы
        /// <summary>
        /// Хранилище метаданных оборудования
        /// </summary>
        internal sealed class ModesMetadataRepository
        {
            /// <summary>
            /// Получить метаданные оборудования
            /// </summary>
            /// <param name="dt">Дата актуальности метаданных</param>
            /// <param name="modelType">Тип модели по умолчанию</param>
            /// <param name="area">Область диспетчерского управления</param>
            /// <returns>Метаданные оборудования</returns>
            public EquipmentMetadataNsi GetEquipmentMetaData(DateTime dt, int modelType, int area)
            {
                // A new NsiStorage is created on each call, and the area argument goes into its
                // syncZone parameter; the metadata itself is not cached at this level.
                return new NsiStorage().GetEquipmentMetaData(dt, modelType, area);
            }
        }

        /// <summary>
        /// Локальное хранилище модели
        /// </summary>
        internal sealed class ModelRepository
        {
            /// <summary>
            /// Получить модель
            /// </summary>
            /// <param name="dt">Дата актуальности модели</param>
            /// <returns>Временной срез модели</returns>
            public IModesTimeSlice GetModel(DateTime dt, int idModel, int syncZone, ValueSource valSource, int idLayer, IList<int> idInners, int treeKind = 1)
            {                
                ModesTimeSliceCover timeSlCover = null;
                
                // Maps the zone to a cache slot: syncZone 2 gives slot 1, while syncZone 0 or any
                // negative value gives slot 0, so every zone from 1 upward shares slot 1.
                int area = syncZone >= 1 ? 1 : 0;
                
                // The assignment inside the condition loads the slot. Short-circuiting means
                // IsActualTimeSlice runs only when the slot is filled and younger than five
                // minutes. For example, a slice built at 10:00 UTC and requested at 10:06 UTC is 6
                // minutes old, so it is rebuilt.
                if ((timeSlCover = _timeSlice[area]) == null || ((DateTime.UtcNow - timeSlCover.Start).TotalMinutes > 5 || !IsActualTimeSlice(dt, area)))
                {
                    // The original syncZone, not the slot index, is passed to GetGenObjectsForDay.
                    // The new cover stamps its Start with the current UTC time.
                    _timeSlice[area] = timeSlCover = new ModesTimeSliceCover(ModesAggregateApiFactory.GetAggregateApi().GetGenObjectsForDay(dt, syncZone, false, 0));
                }

                // Returns the cached slice object itself, so values that callers such as BulkLoad
                // set on its objects stay visible through this slot until it is replaced or reset.
                return timeSlCover.Data;
            }

            /// <summary>
            /// Сбросить кэш
            /// </summary>
            public void ResetCache()
            {
                // Clears both slots of this repository only, which forces the next GetModel to
                // rebuild. NsiStorage keeps its own separate static slots.
                _timeSlice[0] = _timeSlice[1] = null;
            }

            /// <summary>
            /// Static, so every ModelRepository shares these two slots, including the fresh
            /// instance that BulkLoad creates on each call.
            /// </summary>
            private static ModesTimeSliceCover[] _timeSlice = new ModesTimeSliceCover[2];

            #region Внутренние классы

            /// <summary>
            /// Pairs a slice with the UTC time it was built, which the five-minute age check reads.
            /// </summary>
            private class ModesTimeSliceCover
            {
                public DateTime Start { get; private set; }

                public IModesTimeSlice Data { get; private set; }

                public ModesTimeSliceCover(IModesTimeSlice data)
                {
                    Start = DateTime.UtcNow;
                    Data = data;
                }
            }


            /// <summary>
            /// Проверяет актуальность временного среза
            /// </summary>
            /// <param name="dt"></param>
            /// <returns></returns>
            private bool IsActualTimeSlice(DateTime dt, int area)
            {                
                // A slice is valid when its IdArea equals the slot index and dt lies in the
                // half-open range from DtFrom to DtTo; a missing bound leaves that side open. For
                // example, with DtFrom at day 1 00:00 and DtTo at day 2 00:00, dt at day 2 00:00
                // fails because DtTo <= dt.
                ModesTimeSliceCover timeSlCover = _timeSlice[area];

                if (timeSlCover != null)
                {
                    // The slice's own area is compared with the slot index, which is 0 or 1, not
                    // with the zone that was requested.
                    if (timeSlCover.Data.IdArea != area)
                    {
                        return false;
                    }
                    if (timeSlCover.Data.DtFrom.HasValue && timeSlCover.Data.DtFrom.Value > dt)
                    {
                        return false;
                    }

                    if (timeSlCover.Data.DtTo.HasValue && timeSlCover.Data.DtTo.Value <= dt)
                    {
                        return false;
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            #endregion Внутренние классы
        }       
      
        /// <summary>
        /// Хранилище данных оборудования совместимое со стандартом OPC (NSI)
        /// </summary>
        internal sealed class NsiStorage : INsiStorage
        {
            /// <summary>
            /// Slot i of these arrays is written together with _timeSlice[i] in SetTimeSlice and
            /// read only by IsActualTimeSlice. A null entry leaves that side of the validity range
            /// open.
            /// </summary>
            private static DateTime?[] _dtFrom = new DateTime?[2];
            private static DateTime?[] _dtTo = new DateTime?[2];

            /// <summary>
            /// Получить метаданные оборудования
            /// </summary>
            /// <param name="dt">Дата актуальности дерева оборудования</param>
            /// <param name="modelType">Тип модели по умолчанию</param>
            /// <returns>Дерево оборудования оборудования</returns>
            public EquipmentMetadataNsi GetEquipmentMetaData(DateTime dt, int modelType, int syncZone)
            {                               
                // Получение метаданных должно осуществляться из доверенных источников 
                MetadataDataSet metadata = ModesAggregateApiFactory.GetAggregateApi().GetMetadataByDay(dt, syncZone);                

                // The metadata above supplies only the enum types, while the object types with
                // their variable parameters come from this call for the same date and zone.
                IGenObjectTypeCollection objTypeColl = ModesAggregateApiFactory.GetAggregateApi().GetObjectTypeParams(dt, syncZone);


                // получение типов перечислений для передачи на клиент
                Dictionary<int, EnumType> enumTypes = metadata.MODES_ValueTypes.Where(valueType => valueType.id > (int)ModesValueType.String)
                    .Select(valueType => new EnumType
                                       {
                                           Id = valueType.id,
                                           Name = valueType.name,
                                           EnumValues = metadata.MODES_EnumValues.Where(enumValue => enumValue.idValueType == valueType.id)
                                               .Select(enumValue => new EnumTypeItem { Id = enumValue.id, Name = enumValue.name, Description = enumValue.description })
                                               .ToDictionary(item => item.Id, item => item)
                                       }).ToDictionary(enumType => enumType.Id, enumType => enumType);


                // The enum dictionary above keeps the value types whose id is greater than
                // String's, each with its enum values keyed by id; ToDictionary throws on a
                // duplicate id. Here each object type becomes an EquipmentTypeNsi, with its
                // variable parameters copied field by field into new VarParamNsi objects.
                List<EquipmentTypeNsi> equipmentTypes = objTypeColl.Select(n => new EquipmentTypeNsi(
                        n.Id,
                        n.IsInfrangible,
                        n.VarParams.Select(vp => new VarParamNsi(vp.Id, vp.Order, vp.ValueType, vp.Name, vp.IdValueType, vp.Step)).ToList()))
                    .ToList();

                // The enum types are attached after construction through the object initializer.
                return new EquipmentMetadataNsi(equipmentTypes) { EnumTypes = enumTypes }; 
            }

            /// <summary>
            /// Получить дерево оборудования
            /// </summary>
            /// <param name="dt">Дата актуальности дерева оборудования</param>
            /// <returns>Дерево оборудования</returns>
            public TimeSliceNsi GetEquipmentTree(DateTime dt, int modelType, int area, int treeKind)
            {               
                TimeSliceNsiCover timeSlCover = null;
                
                // Uses the same slot mapping as ModelRepository, so area 1 and above share slot 1.
                int areaIndex = area >= 1 ? 1 : 0;

                // SetTimeSlice both stores the new cover in the slot and returns it, so the
                // returned data always matches what is now cached.
                if ((timeSlCover = _timeSlice[areaIndex]) == null || ((DateTime.UtcNow - timeSlCover.Start).TotalMinutes > 5 || !IsActualTimeSlice(dt, areaIndex)))
                {
                    timeSlCover = SetTimeSlice(dt, areaIndex, treeKind);
                }

                return timeSlCover.Data;
            }

            /// <summary>
            /// Сбросить кэш
            /// </summary>
             public void ResetCache()
            {
                // Only the slices are cleared. The bounds in _dtFrom and _dtTo remain, but
                // IsActualTimeSlice returns false for an empty slot before it reads them, and
                // SetTimeSlice overwrites them on the next build.
                _timeSlice[0] = _timeSlice[1] = null;
            }

             /// <summary>
             /// Построить и закэшировать временной срез дерева оборудования
             /// </summary>
             /// <param name="dt">Дата актуальности</param>
             /// <param name="area">Индекс области</param>
             /// <param name="treeKind">Вид дерева</param>
             /// <returns>Обертка временного среза</returns>
             private TimeSliceNsiCover SetTimeSlice(DateTime dt, int area, int treeKind)
             {
                 // Here the slot index (0 or 1) is what gets passed to GetGenObjectsForDay as the
                 // zone.
                 IModesTimeSlice timeSlice = ModesAggregateApiFactory.GetAggregateApi().GetGenObjectsForDay(dt, area, false, 0);

                 // преобразование данных в структуру диспетчерских наименований, совместимую со стандартом OPC (NSI)
                 TimeSliceNsi result = new TimeSliceNsi((SyncZone)area, area == 0 ? 3600 : 1800);

                 // Declared as null first, so that the lambda assigned below can call itself
                 // recursively through this variable.
                 Func<IGenObject, GenObjectNsi, GenObjectNsi> convertGenObjFunc = null;

                 // Builds a fresh VarParamNsi list for every object, so objects of the same type
                 // get separate lists and separate EquipmentTypeNsi instances.
                 Func<IGenObject, IList<VarParamNsi>> convertVarParams = (genObj) => genObj.GenObjType.VarParams.Select(vp => new VarParamNsi(
                        vp.Id,
                        vp.Order,
                        vp.ValueType,
                        vp.Name,
                        vp.IdValueType,
                        vp.Step)).ToList();

                 // Converts one object depth-first: it builds the node, converts each child with
                 // this node as its parent, then attaches the children. The recursion depth equals
                 // the depth of the equipment tree.
                 convertGenObjFunc = (genObj, genObjParent) =>
                     {
                         IList<VarParamNsi> varParams = convertVarParams(genObj);

                         EquipmentTypeNsi genObjType = new EquipmentTypeNsi(genObj.GenObjType.Id, genObj.GenObjType.IsInfrangible, varParams);
                         List<GenObjectNsi> children = new List<GenObjectNsi>();

                         // The node is created before its children, because each child needs a
                         // reference to it as its parent; every node also gets a reference to the
                         // result slice.
                         GenObjectNsi genNSI = new GenObjectNsi(
                             genObj.IdInner,
                             genObj.Description,
                             genObj.Order,
                             genObjParent,
                             genObjType,
                             result,
                             varParams);

                         foreach (IGenObject chGenObj in genObj.Children)
                         {
                             children.Add(convertGenObjFunc(chGenObj, genNSI));
                         }

                         // Children are attached only after all of them have been converted, in
                         // the order of genObj.Children.
                         genNSI.SetChildren(children);


                         return genNSI;
                     };

                 // Tree roots are converted with a null parent.
                 List<GenObjectNsi> genObjs = timeSlice.GenTree.Select(n => convertGenObjFunc(n, null)).ToList();

                 result.SetObjs(genObjs);

                 // The cover stamps its build time now, so the five-minute age limit counts from
                 // the end of the conversion.
                 TimeSliceNsiCover timeSlCover = new TimeSliceNsiCover(result);

                 _timeSlice[area] = timeSlCover;

                 // The validity bounds are kept per slot beside the static slices, so a fresh
                 // NsiStorage checks the cached slice against its own dates.
                 _dtFrom[area] = timeSlice.DtFrom;
                 _dtTo[area] = timeSlice.DtTo;

                 return timeSlCover;
             }

             /// <summary>
             /// Проверяет актуальность временного среза
             /// </summary>
             /// <param name="dt"></param>
             /// <returns></returns>
             private bool IsActualTimeSlice(DateTime dt, int area)
             {                
                 // Same half-open range check as in ModelRepository, but the bounds come from the
                 // per-slot arrays, and the slice's SyncZone must equal the slot index cast to
                 // SyncZone.
                 TimeSliceNsiCover timeSlCover = _timeSlice[area];

                 if (timeSlCover != null)
                 {
                     if (timeSlCover.Data.SyncZone != (SyncZone)area)
                     {
                         return false;
                     }
                     if (_dtFrom[area].HasValue && _dtFrom[area].Value > dt)
                     {
                         return false;
                     }
                     if (_dtTo[area].HasValue && _dtTo[area].Value <= dt)
                     {
                         return false;
                     }
                     return true;
                 }
                 else
                 {
                     return false;
                 }
             }

            /// <summary>
            /// Static, so the cache survives across instances; ModesEquipmentTreeRepository creates
            /// a new NsiStorage on every call.
            /// </summary>
            private static TimeSliceNsiCover[] _timeSlice = new TimeSliceNsiCover[2];
            #region Внутренние типы

            private class TimeSliceNsiCover
            {
                public DateTime Start { get; private set; }

                public TimeSliceNsi Data { get; private set; }

                public TimeSliceNsiCover(TimeSliceNsi data)
                {
                    Start = DateTime.UtcNow;
                    Data = data;
                }
            }


            #endregion Внутренние типы

        }


        /// <summary>
        /// Хранилище данных оборудования
        /// </summary>
        internal sealed class ModesEquipmentTreeRepository
        {            
            public TimeSliceNsi GetEquipmentTree(DateTime dt, int modelType, int area, int treeKind = 1)
            {
                // A fresh NsiStorage is used on each call, and reuse of the tree comes entirely
                // from its static slots; treeKind defaults to 1.
                return new NsiStorage().GetEquipmentTree(dt, modelType, area, treeKind);
            }

        }

        /// <summary>
        /// Reads the local control center once, in the constructor, and keeps only the zone ids in
        /// the header.
        /// </summary>
        internal sealed class ControlCenterRepository
        {
            /// <summary>
            /// Заголовок, получаемый из локального КЦ
            /// </summary>
            private ControlCenterHeader m_header = null;

            public ControlCenterRepository()
            {
                // Each area of the local control center becomes a SyncZoneInfo carrying only its
                // Id cast to int.
                LocalCCInfo ccInfoLocal = ModesAggregateApiFactory.GetAggregateApi().GetLocalCCInfo();
                m_header = new ControlCenterHeader()
                {
                    SyncZone = ccInfoLocal.Areas.Select(n => new SyncZoneInfo() { Id = (int)n.Id }).ToList()
                };
                
            }

            /// <summary>
            /// Returns the same header instance on every call; it is never refreshed after
            /// construction.
            /// </summary>
            public ControlCenterHeader GetControlCenterLocal()
            {
                return m_header;
            }
        }

        /// <summary>
        /// Создание расчётных объектов
        /// </summary> 
        internal sealed partial class CommonModelEditor : ICommonModelEditor
        {
            /// <summary>
            /// Returns an EditResult: a failure in the calculation gives Completed false with the
            /// error, and otherwise the save result is returned. Exceptions thrown before the try
            /// block, such as in the layer lookup, GetModel or BlockStations, propagate without
            /// unlocking. Any exception inside the try block still unlocks the stations through the
            /// finally block.
            /// </summary>
            public EditResult BulkLoad(BulkEditRequest query, CardUser user)
            {
                // The layer supplies its Id for the model, its IdTask for the refresh, OffsetLocal
                // for the reset and OffsetSystem for the save.
                ModesLayer layer = ModesAggregateApiFactory.GetAggregateApi().GetAdapterOptions.GetModesLayerById(query.IdLayer);

                // Uses the cached model, so the values written below land on objects that the
                // cache slot shares with other callers.
                IModesTimeSlice model = new ModelRepository().GetModel(query.DT, 0, query.SyncZone,
                    ValueSource.AllWithoutAdditional,
                    layer.Id, null);

                // Duplicate ids are removed before the join, so an object with several request
                // items is matched once.
                IEnumerable<int> innerIds = query.BulkLoadRequestItems.Select(n=> n.IdInner).Distinct();

                // Keyed by IdInner, so each root is collected and locked only once.
                Dictionary<int, IGenObject> rootObjs = new Dictionary<int, IGenObject>();

                // Walks the Owner chain up to the first object whose type is infrangible; an
                // infrangible object is its own root. Two children under the same infrangible
                // parent give one root. An object with no infrangible ancestor adds no root.
                Action<IGenObject> findRoot = (genObj) =>
                {
                    IGenObject objWalker = genObj;

                    while (objWalker != null && objWalker.GenObjType.IsInfrangible == false)
                    {
                        objWalker = objWalker.Owner;
                    }

                    if (objWalker == null)
                    {
                        return;
                    }

                    if (rootObjs.ContainsKey(objWalker.IdInner))
                    {
                        return;
                    }

                    rootObjs.Add(objWalker.IdInner, objWalker);
                };

                // The inner join keeps only model objects whose IdInner was requested; ids that
                // are not in the model drop out.
                List<IGenObject> genObjs = model.GetGenObjectFlatList().Join(innerIds, genObj => genObj.IdInner, idInner => idInner, (genObj, idInner) => genObj).ToList();

                foreach (IGenObject genObj in genObjs)
                {
                    findRoot(genObj);
                }

                IGenObject genObjRow;

                IVarParam varParam;

                int startInt;
                int endInt;
                object valToLoad;
                bool isLoadVal;
                
                ICalc calc;

                // Builds one lock task per root, all for the request date.
                List<TaskToLock> tasks = rootObjs.Select(n => new TaskToLock()
                {
                    DT = query.DT,
                    IdInnerObject = n.Key
                }).ToList();

                // Locks before entering the try block, so the finally block releases exactly these
                // tasks.
                ModesAggregateApiFactory.GetAggregateApi().BlockStations(tasks);

                try
                {

                    // Replaces the matched objects with the flat lists of all roots; this list is
                    // what gets refreshed, reset, used in error messages and saved.
                    genObjs = rootObjs.SelectMany(n => n.Value.GetFlatList()).ToList();

                    GetDataSource(layer);

                    // Reloads the values of these objects for the layer's task and the request
                    // date before any edits are applied.
                    ModesAggregateApiFactory.GetAggregateApi().RefreshGenObjects(genObjs, 0, layer.IdTask, query.DT);

                    // Maps parameter id to name, because GetVarParam looks parameters up by name.
                    // An IdParam missing from this table makes the indexer below throw, which
                    // leaves the method after the stations are unlocked.
                    Dictionary<int, string> paramTable = ModesAggregateApiFactory.GetAggregateApi()
                                        .GetMetadataByDay(query.DT, query.SyncZone)
                                        .MODES_Params.ToDictionary(param => param.id, param => param.name);

                    foreach (IGenObject genObj in genObjs)
                    {
                        // Resets values to the layer at its local offset from the original source,
                        // so the edits are applied on top of stored data.
                        genObj.ResetValuesToLayer(layer.OffsetLocal, ValueSource.Original);
                    }
                    
                    #region Загрузка даннных
                    // группируем вход по объекту
                    var bulkLoadGroupByRow = query.BulkLoadRequestItems.GroupBy(n => n.IdInner);

                    // Groups the items per object; an id that the model does not contain is
                    // skipped.
                    foreach (var rowRequest in bulkLoadGroupByRow)
                    {
                        // получаем объект для инициализации
                        genObjRow = model.FindGenObjectByIdInner(rowRequest.Key);
                        if (genObjRow == null)
                            continue;

                        // далее группируем запрос по параметрам, а точнее сразу целиком грузим параметр
                        var bulkLoadGroupByCol = rowRequest.GroupBy(n => n.IdParam);
                        // Each parameter of the object is handled as one group, in which all of
                        // its intervals are written.
                        foreach (var bulkColumn in bulkLoadGroupByCol)
                        {
                            // получаем объект параметр для инициализации
                            varParam = genObjRow.GetVarParam(paramTable[bulkColumn.Key]);

                            // внутренний цикл по интервалам
                            foreach (BulkLoadRequestItem request in bulkColumn.OrderBy(n=> n.TimeInterval))
                            {
                                startInt = request.TimeInterval;
                                // The range is inclusive, and a missing end runs to the last
                                // point. With PointCount 24, start 5 and no end, points 5 through
                                // 23 are written, which is 19 points; a start after the end writes
                                // nothing.
                                endInt = request.TimeIntervalEnd ?? varParam.PointCount - 1;
                                valToLoad = null;
                                // These defaults stay as they are for a delete: a null value with
                                // isLoadVal false.
                                isLoadVal = false;

                                // если нужно лишь удалить точку, то отрабатываем раньше
                                if (request.DeletePoint == false)
                                {
                                    // если не указано val (val == null), то надо только удалить точку
                                    if (request.Value != null)
                                    {
                                        // здесь преобразование для Enum, bool и т.д.

                                        if (varParam.ValueType == ModesValueType.Enum || varParam.ValueType == ModesValueType.RelatedTable)
                                        {
                                            // Enum and related-table values are stored as int,
                                            // taken from the nullable's underlying value.
                                            valToLoad = Convert.ToInt32(request.Value.Value);
                                        }
                                        else if (varParam.ValueType == ModesValueType.Boolean)
                                        {
                                            valToLoad = Convert.ToBoolean(request.Value.Value);
                                        }
                                        else
                                        {
                                            // Other types receive the nullable itself as an
                                            // object, which boxes to its underlying value.
                                            valToLoad = request.Value;
                                        }
                                    }

                                    // Set for every item that is not a delete, even when Value is
                                    // null.
                                    isLoadVal = true;
                                }

                                while (startInt <= endInt)
                                {
                                    // Writes the point at index startInt with the prepared value
                                    // and load flag, then moves on to the next index.
                                    varParam.SetValue(startInt, valToLoad, isLoadVal);
                                    startInt++;
                                }
                            }
                        }
                    }
            
                    #endregion

                    #region Пересчет

                    //получить необходимые модули     
                    calc = ModesAggregateApiFactory.GetAggregateApi().GetModulesAdapter.GetModuleICalcByDay(query.DT);

                    //получить необходимые модули для локального КЦ
                    ICalc localCalc = ModesAggregateApiFactory.GetAggregateApi().GetModulesAdapterLocal.GetModuleICalcByDay(query.DT);

                    try
                    {
                        // The main module recalculates the roots first; the local control center
                        // module runs afterward only if one exists for the date.
                        calc.Calculate(rootObjs.Select(n => n.Value), true);

                        if (localCalc != null)
                        {
                            localCalc.Calculate(rootObjs.Select(n => n.Value), true);
                        }
                    }
                    catch (AggregateException ex)
                    {                        
                        // Uses the inner exception's message when there is one, and adds the type
                        // and name of the failing object when its Data carries a GenObjIdInner of
                        // type int that matches an object in genObjs.
                        string message = ex.Message;
                        if (ex.InnerException != null)
                        {
                            message = ex.InnerException.Message;

                            if (ex.InnerException.Data.Contains("GenObjIdInner"))
                            {
                                var value = ex.InnerException.Data["GenObjIdInner"];
                                if (value != null && value is int)
                                {
                                    int idInner = Convert.ToInt32(value);
                                    IGenObject genObj = genObjs.Where(n => n.IdInner == idInner).FirstOrDefault();
                                    if (genObj != null)
                                    {
                                        message = String.Format("{0}. Объект: тип - {1}; наименование - {2};", message, genObj.GenObjType.Description, genObj.Description);
                                    }
                                }
                            }


                        }
                        string error = String.Format("Ошибка при выполнении дорасчета. {0}", message);
                        // Returns the inner exception, not the AggregateException; the finally
                        // block still unlocks the stations.
                        return new EditResult() { Completed = false, OperationException = ex.InnerException, ErrorMessage = error };
                        
                    }
                    catch (Exception ex)
                    {
                        // Any other calculation failure is reported with its own message.
                        string error = String.Format("Ошибка при выполнении дорасчета. {0}", ex.Message);
                        return new EditResult() { Completed = false, OperationException = ex, ErrorMessage = error };
                    }
                    #endregion

                    // Saves all objects of the roots' flat lists as the additional source at the
                    // layer's system offset.
                    var result = ModesAggregateApiFactory.GetAggregateApi().SaveData53500(new List<QuerySaveData>(new QuerySaveData[] { new QuerySaveData()
                        {
                            date = query.DT,
                            objList = genObjs,
                            modesSource = ValueSource.Additional,
                            LayerOffset = layer.OffsetSystem
                        } }));

                    // The save's completion flag and message are passed on unchanged.
                    return new EditResult() { Completed = result.Completed, OperationException = null, ErrorMessage = result.CompletedMessage };
                    
                }
                finally
                {
                    // Runs on every exit from the try block, including the early error returns.
                    ModesAggregateApiFactory.GetAggregateApi().ResetBlockStations(tasks);
                }
            }

            /// <summary>
            /// Получить источник слоя
            /// </summary>
            /// <param name="layer"></param>
            /// <returns></returns>
            private ModesDataSource GetDataSource(ModesLayer layer)
            {
                // При обращении в регулярном случае указываем источник, соответствующий типу задачи
                return (ModesDataSource)layer.IdTask;
            }

        }
        
        /// <summary>
        /// Используется для получения данный по слоям
        /// </summary>
        internal sealed class LayerService
        {
            /// <summary>
            /// Получить слой по его id
            /// </summary>
            /// <param name="idLayer"></param>
            /// <returns></returns>
            public ModesLayer GetLayer(int idLayer)
            {
                // Looks the layer up by id through the adapter options.
                return ModesAggregateApiFactory.GetAggregateApi().GetAdapterOptions.GetModesLayerById(idLayer);
            }

            /// <summary>
            /// Получить текущий слой
            /// </summary>
            /// <param name="dt">Время</param>
            /// <param name="syncZone">Код расчетной зоны</param>
            /// <returns></returns>
            internal ModesLayer GetCurrentLayer(DateTime dt, int syncZone)
            {
                // Always asks for the current layer at the local offset.
                return ModesAggregateApiFactory.GetAggregateApi().GetCurrentLayer(dt, syncZone, LayerOffset.Local);
            }

            /// <summary>
            /// Список слоев
            /// </summary>
            /// <returns></returns>
            internal IList<ModesLayer> GetLayers(int syncZone)
            {
                // The zone is passed straight through as the area for the layer list.
                return ModesAggregateApiFactory.GetAggregateApi().GetAdapterOptions.GetLayersByArea(syncZone);
            }
        }

        /// <summary>
        /// Loads values into a given slice, optionally limited to a set of object ids.
        /// </summary>
        internal sealed class ModelDataReader : IModelDataReader
        {
            #region IModelDataReader Members

            public void Read(IModesTimeSlice ts, DateTime dt, int idLayer,
                int modelType, int valueSource, CardUser user, int[] idInnerFilter = null, int[] idParamFilter = null,
                bool keepOtherLayerComment = false)
            {
                IList<IGenObject> genObjs = ts.GetGenObjectFlatList();

                if (idInnerFilter != null)
                {
                    // The inner join keeps only objects whose ids are in the filter; duplicate ids
                    // in the filter would repeat an object.
                    genObjs = genObjs.Join(idInnerFilter, genObj => genObj.IdInner, idInner => idInner, (genObj, idInner) => genObj).ToList();
                }

                Modes.ModesLayer layer = ModesAggregateApiFactory.GetAggregateApi().GetAdapterOptions.GetModesLayerById(idLayer);


                // Reloads the selected objects for the layer's task and date; a filter that
                // matches nothing passes an empty list.
                ModesAggregateApiFactory.GetAggregateApi().RefreshGenObjects(genObjs, 0, layer.IdTask, dt);

                foreach (IGenObject genObj in genObjs)
                {
                    // Unlike BulkLoad, the reset here uses the layer's system offset.
                    genObj.ResetValuesToLayer(layer.OffsetSystem, ValueSource.Original);
                }

            }

            #endregion
        }

        private class SyncObjKey
        {
            public int idLayer;
            public DateTime dt;
            public int offset;
            public ModesTaskType Task;
            public int idArea;
            public string Name;

            /// <summary>
            /// Builds the key "idLayer_day.month.two-digit-year_offset", where the row's dt is read
            /// as UTC system time and converted to the local HQ date, so all rows of one local day,
            /// layer and offset share a key.
            /// </summary>
            public static string GetKey(DataRow dr)
            {
                return String.Format("{0}_{1:dd.MM.yy}_{2}",
                                (int)dr["idLayer"],
                                 TimeConverter.SystemToLocalHqEx(DateTime.SpecifyKind((DateTime)dr["dt"], DateTimeKind.Utc)).Date,
                                 (int)dr["offset"]
                                );
            }

            /// <summary>
            /// Starts with capacity 100; nothing in this class fills it.
            /// </summary>
            public Dictionary<int, int> Objects = new Dictionary<int, int>(100);

            public SyncObjKey(DataRow dr)
            {
                idLayer = (int)dr["idLayer"];
                idArea = (int)dr["idArea"];
                offset = (int)dr["offset"];
                Task = (ModesTaskType)dr["idTask"];
                // Truncates to the start of the local HQ day and converts back to system time, so
                // each row from the same local day gets the same dt.
                dt = TimeConverter.LocalHqToSystemEx(TimeConverter.SystemToLocalHqEx(DateTime.SpecifyKind((DateTime)dr["dt"], DateTimeKind.Utc)).Date);
                Name = (string)dr["LrName"];
            }
        }

        #endregion Внутренние типы
    }
}
