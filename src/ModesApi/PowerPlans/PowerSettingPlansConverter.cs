/*
 * Converts power setting plans from the domain model into client objects whose text is ready to
 * display. Plans are processed in order of StateControlFrom. For each plan, minute offsets become
 * day and time strings, and the main object is resolved to a station description. Each plan's
 * equipment objects are sorted by hierarchy depth, their parameters follow metadata order, and
 * enum-typed values are replaced by their names. Every lookup walks the local control center's
 * sync zones in order: the first zone that knows the item supplies it, and a miss in every zone
 * throws. Flattened equipment trees and per-zone metadata are cached under one lock, and
 * ConvertToPSPClient clears both caches at its start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Modes;
using Modes.BusinessLogic;
using static Modes.BusinessLogic.ModesAggregateApi;
using Modes.Common.PowerPlans;
using Modes.Common;

namespace ModesApi.PowerPlans
{

    /// <summary>
    /// Конвертация списка уставок из модели предметной области в модель сервера
    /// </summary>
    internal class PowerSettingPlansConverter : IPowerSettingPlansConverter
    {

        /// <summary>
        /// Кэш с плоскими списками оборудования СЦ
        /// </summary>
        private Dictionary<int, List<GenObjectNsi>> _dicGenObjectNsi = new Dictionary<int, List<GenObjectNsi>>();

        /// <summary>
        /// Кэш с метаданными параметров оборудования СЦ
        /// </summary>
        private Dictionary<int, EquipmentMetadataNsi> _dicMetadata = new Dictionary<int, EquipmentMetadataNsi>();

        /// <summary>
        /// Дерево оборудования
        /// </summary>
        private ModesEquipmentTreeRepository _equipmentTreeRepository;

        /// <summary>
        /// Метаданные параметров оборудования
        /// </summary>
        private ModesMetadataRepository _metadataRepository;

        /// <summary>
        /// Репозитори для работы с конфигурацией СЦ
        /// </summary>
        private ControlCenterRepository _controlCenterRepository;


        /// <summary>
        /// Объект синхронизации
        /// </summary>
        private object _locker;


        /// <summary>
        /// Конструктор
        /// </summary>
        public PowerSettingPlansConverter(
            ModesEquipmentTreeRepository equipmentTreeRepository, 
            ModesMetadataRepository metadataRepository,
            ControlCenterRepository controlCenterRepository
            )
        {
            // One lock object guards both cache dictionaries, so that every check, load and read
            // on them happens as one step.
            _locker = new object();
            _equipmentTreeRepository = equipmentTreeRepository;
            _metadataRepository = metadataRepository;
            _controlCenterRepository = controlCenterRepository;
        }

        /// <summary>
        /// Convert psp list
        /// </summary>
        /// <param name="lstPSP"> </param>
        /// <returns></returns>
        public IList<PowerSettingPlanClient> ConvertToPSPClient(IList<PowerPlan> lstPSP)
        {
            // Clearing first makes each conversion reload trees and metadata for the current UTC
            // date. Within one call, each zone is loaded at most once per cache.
            ResetCache();

            //Локальная конфигурация
            ControlCenterHeader config = _controlCenterRepository.GetControlCenterLocal();


            // One client object is produced per input plan, in the sorted order below.
            var lst = new List<PowerSettingPlanClient>();
            PowerSettingPlanClient obj;
            string comment;
            int eqTypeId;
            string mainObjDesc;
            // OrderBy is stable, so plans with equal StateControlFrom keep their input order.
            foreach (var item in lstPSP.OrderBy(v => v.StateControlFrom))
            {
                //Общие параметры для уставки
                obj = new PowerSettingPlanClient();
                // Null and empty comments both end up as an empty string.
                comment = "";
                if (!string.IsNullOrEmpty(item.Comment))
                {
                    comment = item.Comment;
                }
                obj.Comment = comment;

                eqTypeId = -1; 
                // Throws if no zone's tree contains the main object. As a side effect, it fills
                // the tree cache that the station lookup on the next line reuses.
                GetObjectDescription(item.MainObj, config.SyncZone, out eqTypeId);
                // The main object is climbed up its owner chain, and the description of the first
                // infrangible object found is shown.
                mainObjDesc = GetStationDescription(item.MainObj, config.SyncZone);
                obj.Description = mainObjDesc;
                obj.Id = item.Id;
                obj.MainObjInner = item.MainObj;
                obj.Order = item.Order;
                // StateControlFrom is a count of minutes. For example, 90 becomes "01:30".
                obj.StateControlFrom = ConvertToTime(item.StateControlFrom);
                // Open-ended plans show "..." in place of an end time.
                obj.StateControlTo = item.StateControlTo.HasValue? ConvertToTime(item.StateControlTo.Value): "...";
                obj.StateDescription = item.StateDescription;
                obj.ValueParamsStep = item.ValueParamsStep;

                //Объекты уставки
                obj.Objects = ConvertObjects(item.Objects, config.SyncZone, obj.MainObjInner);
                lst.Add(obj);
            }
            return lst;
        }

        /// <summary>
        /// Получить описание станции для оборудования по зонам синхронизации
        /// </summary>
        private string GetStationDescription(int inner, List<SyncZoneInfo> syncZones)
        {
            string desc = "";
            // Zones are tried in configuration order, and the first zone whose tree contains the
            // object decides the result.
            foreach (var item in syncZones)
            {
                if (GetStationDescriptionFromSyncZone(inner, item.Id, out desc))
                {
                    return desc;
                }
            }
            // Reached only when no zone's flattened tree holds an object with this inner id.
            throw new Exception(string.Format("Не найдено описание станции для объекта с идентификатором {0}", inner));
        }

        /// <summary>
        /// Получить описание станции для оборудования по зоне синхронизации
        /// </summary>
        private bool GetStationDescriptionFromSyncZone(int inner, int syncZone, out string desc)
        {
            desc = "";
            // The lock spans the cache check, the load and the search, so another thread cannot
            // clear or fill the dictionary between these steps.
            lock (_locker)
            {
                if (!_dicGenObjectNsi.ContainsKey(syncZone))
                {
                    // The first lookup for a zone loads its tree for the current UTC date. All
                    // roots are then flattened with GetFlatList, so objects at any depth can be
                    // found by IdInner.
                    var list = _equipmentTreeRepository.GetEquipmentTree(TimeProvider.Current.UtcNowDate, 1, syncZone, WorkModes.Plan);
                    _dicGenObjectNsi[syncZone] = list.GenTree.SelectMany(n => n.GetFlatList()).ToList();
                }
                //формен список
                var zoneObjects = _dicGenObjectNsi[syncZone];
                //ищем станцию по иннеру
                var obj = zoneObjects.FirstOrDefault(v => v.IdInner == inner);
                // A null result means the object is not in this zone. Returning false lets the
                // caller move on to the next zone.
                if (obj != null)
                {
                    desc = GetStationDescription(inner, obj);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Получить описание станции для элемента оборудования
        /// </summary>
        private string GetStationDescription(int inner, GenObjectNsi item)
        {
            // The search stops at the first object whose type is infrangible, and that object may
            // be the item itself.
            if (item.GenObjType.IsInfrangible)
            {
                return item.Description;
            }
            else if (item.Owner != null)
            {
                // Recursion climbs Owner one level per call. If the owner's owner is the first
                // infrangible object, two recursive steps return its Description.
                return GetStationDescription(inner, item.Owner);
            }
            // Reached when the chain hits an object with no owner before any infrangible type.
            throw new Exception("Не удалось определить принадлежность оборудования '" + inner + "'к станции");
        }

        /// <summary>
        /// Сброс кэша
        /// </summary>
        private void ResetCache()
        {
            // Both caches are cleared under the same lock that the lookups use, so a clear never
            // interleaves with a lookup that is filling a cache.
            lock (_locker)
            {
                _dicGenObjectNsi.Clear();
                _dicMetadata.Clear();
            }
        }

        /// <summary>
        /// Получить наименование оборудования по зонам синхронизации
        /// </summary>
        private string GetObjectDescription(int inner, List<SyncZoneInfo> syncZones, out int idEqType)
        {
            string desc = "";
            idEqType = -1;
            // If an object appears in several zones, the first zone's description and type id are
            // used.
            foreach (var item in syncZones)
            {
                if (GetObjectDescriptionFromSyncZone(inner, item.Id, out desc, out idEqType))
                {
                    return desc;
                }
            }
            // Thrown when no zone's tree contains the object, for a plan object and for a plan's
            // main object alike.
            throw new Exception(string.Format("Не найдено описание объекта с идентификатором {0}", inner));
        }

        /// <summary>
        /// Получить наименование оборудования по зоне синхронизации
        /// </summary>
        private bool GetObjectDescriptionFromSyncZone(int inner, int syncZone, out string desc, out int idEqType)
        {
            // Mirrors the station lookup, but returns the object's own Description and type id.
            // The type id stays -1 whenever the result is false.
            bool res = false;
            desc = "";
            idEqType = -1;
            lock (_locker)
            {
                if (!_dicGenObjectNsi.ContainsKey(syncZone))
                {
                    var list = _equipmentTreeRepository.GetEquipmentTree(TimeProvider.Current.UtcNowDate, 1, syncZone, WorkModes.Plan);
                    _dicGenObjectNsi[syncZone] = list.GenTree.SelectMany(n => n.GetFlatList()).ToList();
                }
                var zoneObjects = _dicGenObjectNsi[syncZone];
                var objFromTree = zoneObjects.FirstOrDefault(v => v.IdInner == inner);
                if (objFromTree != null)
                {
                    desc = objFromTree.Description;
                    // This type id later selects the metadata equipment type, which drives
                    // parameter order, parameter names and value types.
                    idEqType = objFromTree.GenObjType.Id;
                    res = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Получить объекты оборудования для уставки
        /// </summary>
        private IList<PowerPlanObjClient> ConvertObjects(IList<PowerPlanObj> listPSPObjects, List<SyncZoneInfo> syncZones, int mainObjInner)
        {
            // The result follows the hierarchy order from SortObjects, not the input order.
            List<PowerPlanObjClient> lst = new List<PowerPlanObjClient>();
            //отсортируем по иерархии
            var lstPPObj = SortObjects(listPSPObjects, syncZones);

            PowerPlanObjClient obj;
            int eqTypeId;
            foreach (var item in lstPPObj)
            {
                eqTypeId = -1;
                obj = new PowerPlanObjClient();
                // The type id set here must exist before the next line, because ConvertValueParams
                // depends on it.
                obj.Description = GetObjectDescription(item.IdInner, syncZones, out eqTypeId);
                obj.ValueParams = ConvertValueParams(eqTypeId, item.Params, syncZones);
                obj.IsMainObject = false;
                // Compared against the plan's MainObj, so the object with that inner id is marked
                // as the main object.
                if (item.IdInner == mainObjInner)
                {
                    obj.IsMainObject = true;
                }
                lst.Add(obj);
            }
            return lst;
        }

        /// <summary>
        /// Сортируем объекты по иерархии
        /// </summary>
        private IList<PowerPlanObj> SortObjects(IList<PowerPlanObj> listPSPObjects, List<SyncZoneInfo> syncZones)
        {
            // The first zone whose tree contains the first listed object decides the order of the
            // whole list.
            foreach (var item in syncZones)
	        {
                List<PowerPlanObj> sorted = new List<PowerPlanObj>();
                if (SortForZone(listPSPObjects, item.Id, out sorted))
                {
                    return sorted;
                }
            }
            // The message lists every inner id, separated by ";".
            throw new Exception("Не удалось отсортировать объекты: " + string.Join(";", listPSPObjects.Select(v => v.IdInner).ToList<int>()));
        }

        /// <summary>
        /// Сортировка объектов по иерархии 
        /// </summary>
        private bool SortForZone(IList<PowerPlanObj> listPSPObjects, int idZone, out List<PowerPlanObj> col)
        {
            // The tree is read from the repository on every call, not through _dicGenObjectNsi and
            // not under the lock.
            col = new List<PowerPlanObj>();
            //получим текущее дерево
            TimeSliceNsi tree = _equipmentTreeRepository.GetEquipmentTree(TimeProvider.Current.UtcNowDate, 1, idZone, WorkModes.Plan);
            var listTree = tree.GenTree.SelectMany(n => n.GetFlatList()).ToList();
            //если в деревне нет, то сразу метод отдает false
            if (listTree.Count(v => v.IdInner == listPSPObjects[0].IdInner) == 0)
            {
                // Only the first object is checked against this zone. Any other object missing
                // from the same tree makes the loop below throw, and no further zone is tried. An
                // empty list fails at the [0] index.
                return false;
            }

            //просчитаем кастомный порядок
            //возьмем наибольший максимальный самостоятельный порядок в дереве
            var maxOrder = listTree.Max(v => v.Order);
            // The dictionary maps inner id to custom order. A duplicate IdInner overwrites its
            // earlier entry, so each id appears once in the result.
            var dicPPCustom = new Dictionary<int, double>();
            foreach (var item in listPSPObjects)
            {
                var treePart = listTree.FirstOrDefault(v => v.IdInner == item.IdInner);
                if (treePart == null)
                {
                    // Thrown when a later object in the list is not in the tree chosen by the
                    // first object.
                    throw new Exception("Не удалось определить порядок для объекта с идентификатором: " + item.IdInner);
                }
                dicPPCustom[item.IdInner] = GetCustomOrder(treePart, maxOrder);
            }
            //отсортируем по значению, заполним результирующую коллекцию
            foreach (var item in from v in dicPPCustom orderby v.Value select v)
	        {
                // Ascending custom order puts shallower objects first, and within one level lower
                // Order first. With maxOrder 9, a top-level object with Order 5 (1.5) comes before
                // its child with Order 0 (2.0). FirstOrDefault returns the first input object that
                // has this id.
                col.Add(listPSPObjects.FirstOrDefault(v=> v.IdInner == item.Key));
	        }
            return true;
        }

        /// <summary>
        /// Определение кастомного порядка
        /// </summary>
        /// <returns></returns>
        private double GetCustomOrder(GenObjectNsi obj, int maxOrder)
        {
            int tempLevel = 0;
            // Order is captured before the loop, because obj is then moved up through its owners.
            int tempOrder = obj.Order;
            // The loop counts the object itself and each owner until the chain ends.
            while (obj != null)
            {
                obj = obj.Owner;
                tempLevel++;
            }
            // The level counts the object itself plus every owner above it, so a top-level object
            // gets 1. The fraction order/(maxOrder + 1) stays below 1 and only ranks siblings
            // within a level. For example, Order 3 with maxOrder 9 two owners deep gives
            // 3 + 0.3 = 3.3.
            double dblCustomOrder = tempLevel + ((double)tempOrder / (maxOrder + 1));
            return dblCustomOrder;
        }

        /// <summary>
        /// Преобразовать в коллекцию из PowerSettingPlanParamClient
        /// </summary>
        private IList<PowerSettingPlanParamClient> ConvertValueParams(int idEqType, IList<PowerPlanObjParam> list, List<SyncZoneInfo> syncZones)
        {
            List<PowerSettingPlanParamClient> lst = new List<PowerSettingPlanParamClient>();
            //отсортируем по порядку в метаданных
            var listSorted = SortValues(idEqType, list, syncZones);

            PowerSettingPlanParamClient obj;
            string paramName;
            int eqParamTypeId;
            // Iterates in metadata order. Parameters that are absent from the type's metadata were
            // dropped by SortValues, unless the list had only one entry.
            foreach (var item in listSorted)
            {
                obj = new PowerSettingPlanParamClient();
                paramName = "";
                eqParamTypeId = -1;
                // Throws if no zone's metadata for this equipment type defines the parameter. The
                // value type id it returns drives enum mapping for the values.
                paramName = GetParamNameById(item.Id, idEqType, syncZones, out eqParamTypeId);
                obj.ParamName = paramName;
                obj.Values = ConvertValues(eqParamTypeId, item.Values, syncZones);
                lst.Add(obj);
            }

            return lst;
        }

        /// <summary>
        /// Сортируем параметры по иерархии
        /// </summary>
        private IList<PowerPlanObjParam> SortValues(int idEqType, IList<PowerPlanObjParam> list,List<SyncZoneInfo> syncZones)
        {
            //если список из одного элемента, не сортируем
            if (list.Count == 1) {return list;}

            // A single-element list returns above without loading metadata, so that element is
            // kept unchecked. Otherwise, the first zone whose metadata contains the equipment type
            // decides the order, and an empty list comes back empty.
            foreach (var item in syncZones)
            {
                List<PowerPlanObjParam> sorted = new List<PowerPlanObjParam>();
                if (SortParamsForZone(list, idEqType, item.Id, out sorted))
                {
                    return sorted;
                }
            }
            throw new Exception("Не удалось отсортировать параметры: " + string.Join(";", list.Select(v => v.Id).ToList<int>()));
        }

        /// <summary>
        /// Сортировка параметров по иерархии в зоне синхронизации
        /// </summary>
        private bool SortParamsForZone(IList<PowerPlanObjParam> list, int idEqType, int idZone, out List<PowerPlanObjParam> col)
        {
            col = new List<PowerPlanObjParam>();
            lock (_locker)
            {
                if (!_dicMetadata.ContainsKey(idZone))
                {
                    // Metadata for each zone is loaded once per conversion, for the current UTC
                    // date.
                    _dicMetadata[idZone] = _metadataRepository.GetEquipmentMetaData(TimeProvider.Current.UtcNowDate, 1, idZone);
                }
                //находим eqtype
                var eqType = _dicMetadata[idZone].EquipmentTypes.FirstOrDefault(v => v.Id == idEqType);
                // Returns true once the type exists in this zone, even if none of the given
                // parameters matched.
                if (eqType != null)
                {
                    //получим словарь с переданными параметрами
                    var dicTransmittedParams = list.ToDictionary(v => v.Id);
                    //получим словарь с метаданными параметров
                    var dicMetaDataParams = eqType.VarParams.ToDictionary(v => v.Id);
                    //обходим метаданные, отбираем переданные параметры в том порядке, в котором они идут в метаданных
                    foreach (var metaParam in (from v in dicMetaDataParams orderby v.Value.Order select v))
                    {
                        // Both ToDictionary calls throw on duplicate ids. Given parameters that
                        // are missing from VarParams are left out. For example, with metadata
                        // orders B=1, A=2, C=3 and given C, B, X, the result is B, C.
                        if (dicTransmittedParams.ContainsKey(metaParam.Key))
                        {
                            col.Add(dicTransmittedParams[metaParam.Key]);
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Получить наименование параметра по идентификатору
        /// </summary>
        private string GetParamNameById(int idParam, int idEqType, List<SyncZoneInfo> syncZones, out int idValueType)
        {
            string res = "";
            idValueType = -1;
            // The first zone whose metadata defines this parameter supplies its name and value
            // type.
            foreach (var item in syncZones)
            {
                if (GetParamFromSyncZone(idParam, idEqType, item.Id, out res, out idValueType))
                {
                    return res;
                }
            }
            throw new Exception(string.Format("Не найден параметр '{0}' для объекта с типом '{1}'", idParam, idEqType));
        }

        /// <summary>
        /// Получить параметр из зоны синхронизации
        /// </summary>
        private bool GetParamFromSyncZone(int idParam, int idEqType, int syncZone, out string paramName, out int idValueType)
        {
            bool res = false;
            paramName = "";
            idValueType = -1;
            lock (_locker)
            {
                if (!_dicMetadata.ContainsKey(syncZone))
                {
                    _dicMetadata[syncZone] = _metadataRepository.GetEquipmentMetaData(TimeProvider.Current.UtcNowDate, 1, syncZone);
                }
                // EquipmentTypes is indexed with idEqType here, while SortParamsForZone searches
                // it by Id. Only the VarParams match on idParam can turn into a false result.
                var obj = _dicMetadata[syncZone].EquipmentTypes[idEqType].VarParams.FirstOrDefault(v => v.Id == idParam);
                if (obj!=null)
                {
                    paramName = obj.Name;
                    idValueType = obj.IdValueType;
                    res = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Преобразовать в коллекцию из PowerSettingPlanParamValueClient
        /// </summary>
        private IList<PowerSettingPlanParamValueClient> ConvertValues(int idValueType, IList<PowerPlanObjParamValue> list, List<SyncZoneInfo> syncZones)
        {
            List<PowerSettingPlanParamValueClient> lst = new List<PowerSettingPlanParamValueClient>();
            PowerSettingPlanParamValueClient obj;
            //для каждого значения обходим зоны
            foreach (var item in list)
            {
                obj = new PowerSettingPlanParamValueClient();
                // Each value's Time is a minute offset, formatted like the plan times.
                obj.Time = ConvertToTime(item.Time);
                // One conversion runs per value, so an enum-typed parameter goes through the zone
                // lookup once for each value.
                obj.Value = ConvertValue(idValueType, item.Value, syncZones);
                lst.Add(obj);
            }
            return lst;
        }

        /// <summary>
        /// Если тип значения - перечисление, отобразим наименование значения, иначе само число
        /// </summary>
        private string ConvertValue(int idValueType, double value, List<SyncZoneInfo> syncZones)
        {
            string valueStr = "";
            // Value types with an id of 100 or more are looked up as enums. Below that, the number
            // is printed with the current culture, so 1.5 may show as "1.5" or "1,5".
            if (idValueType >= 100)
            {
                try
                {
                    // The first zone whose enum contains the truncated value supplies the name.
                    foreach (var item in syncZones)
                    {
                        if (GetEnumValueFromSyncZone(idValueType, value, item.Id, out valueStr))
                        {
                            return valueStr;
                        }
                    }
                    // Thrown inside the try, so the catch below replaces it with the same message.
                    throw new Exception("Не удалось обработать параметр со значением: '" + value + "' типа '" + idValueType + "'");
                }
                catch
                {
                    // Every failure in the try ends here with identical text, including a failed
                    // metadata load or a missing enum type, and the caught exception is not
                    // attached.
                    throw new Exception("Не удалось обработать параметр со значением: '" + value + "' типа '" + idValueType + "'");
                }
            }
            valueStr = value.ToString();
            return valueStr;
        }

        /// <summary>
        /// Получить строковое значение параметра из зоны синхронизации
        /// </summary>
        private bool GetEnumValueFromSyncZone(int idValueType, double value, int syncZone, out string val)
		{
			bool res = false;
            val = "";
            lock (_locker)
            {
                if (!_dicMetadata.ContainsKey(syncZone))
                {
                    _dicMetadata[syncZone] = _metadataRepository.GetEquipmentMetaData(TimeProvider.Current.UtcNowDate, 1, syncZone);
                }
                // (int) truncates toward zero, so a value of 2.9 looks up key 2. EnumTypes is
                // indexed directly by the value type id.
                if (_dicMetadata[syncZone].EnumTypes[idValueType].EnumValues.ContainsKey((int)value))
                {
                    val = _dicMetadata[syncZone].EnumTypes[idValueType].EnumValues[(int)value].Name;
                    res = true;
                }
            }
            return res;
		}

        /// <summary>
        /// Конвертировать в строку по шаблону DDд h:mm
        /// </summary>
        private string ConvertToTime(int duration)
        {
            // Duration is in minutes. For example, 1565 minutes yields "1 д. 02:05".
            StringBuilder time = new StringBuilder();
            var tp = TimeSpan.FromMinutes(duration);
            // The day prefix appears only when the duration reaches at least one whole day.
            if (tp.TotalDays >= 1d)
            {
                time.Append((int)tp.TotalDays + " д. ");
            }
            // hh shows only the hours within a day (0–23), which is why whole days are printed
            // separately above.
            time.Append(TimeSpan.FromMinutes(duration).ToString(@"hh\:mm"));
            return time.ToString();
        }
    }
}
