/*
 * Saves, reads and deletes 53500 equipment data, manages station edit locks, and passes plan,
 * schedule, report and power-plan calls to their adapters, subsystems or the service client. Most
 * methods branch on ModesAggregateApiFactory.OfflineWork: offline they work through the local
 * managers and adapters, online they call the service client. SaveData53500 groups queries by
 * date, layer and source, saves each group through the model manager and merges the results into
 * one dataset before it is stored. Station locks live in lstLockEquipments53500, guarded by
 * lockerEquipments53500: BlockStations adds to it, the elapsed handler resends every entry, and
 * ResetBlockStations removes entries.
 */
using System;
using System.Collections.Generic;
using Modes.Api;
using Modes.DataAccess;
using Modes.NetAccess;
using Number = System.Double;
using System.IO;
using System.Threading;
using System.Linq;
using System.Timers;
using Modes.Common;
using Modes.Common.PowerPlans;
using ModesApi.PowerPlans;
using Renteza.Modes.Subsystem;

namespace Modes.BusinessLogic
{
    public partial class ModesAggregateApi : uInterface, IAggregateApi, IApiGateConnect, IApiMaket53500, IApiMaketOffLine, IApiPlan, IApiSchedule, IApiSecurity, IApiZVK, IApiBusinessProcesses
    {
        #region Реализация IApiGateConnect

        #endregion

        #region Реализация IApiMaket53500

        /// <summary>
        /// Groups queries that share date, LayerOffset and modesSource and saves each group with
        /// one SaveV2 call. For example, queries A(d1,L0,s1), B(d2,L0,s1) and C(d1,L0,s1) give two
        /// saves, A+C and B. The first query of a group adds its objects flattened by
        /// GetInfrObjFlatLst, while later members add their objList as given. Returns
        /// Completed=false when no value rows resulted, otherwise the offline or online save
        /// outcome.
        /// </summary>
        public ResultOperation SaveData53500(IList<QuerySaveData> queries)
        {
            Logger.LogWrite(ELevel.debug_, ETaskType.Maket53500, "Сохранение изменений в объектах генерации...");
            ResultOperation res;
            // Collects the value rows returned by every group save, so the final store or send
            // happens once for all groups.
            DataDataSet dataAll = new DataDataSet();
            List<int> processed = new List<int>();
            List<IGenObject> objs = new List<IGenObject>();
            int userId = UserInfoRoles.UserId;
            //Сортируем, объединяем по слоям и дате - блочим ИНФРЫ, не важно, одну станцию меняем или все - в горизонте загрузки ИНФРЫ не доступны для редактирования
            for (int i = 0; i < queries.Count; i++)
            {
                // Indexes already pulled into an earlier group are skipped, so each query is saved
                // exactly once.
                if (!processed.Contains(i))
                {
                    // objs is reused per group, so it is cleared before the group's objects are
                    // gathered.
                    objs.Clear();
                    IList<IGenObject> infrObjs = GetInfrObjFlatLst(queries[i].objList);
                    objs.AddRange(infrObjs);
                    processed.Add(i);
                    for (int j = i + 1; j < queries.Count; j++)
                    {
                        if (queries[i].date.Equals(queries[j].date))
                        {
                            if (queries[i].LayerOffset.Equals(queries[j].LayerOffset) && queries[i].modesSource.Equals(queries[j].modesSource))
                            {
                                objs.AddRange(queries[j].objList);
                                processed.Add(j);
                            }
                        }
                    }

                    // The group is saved with the layer, date and source of its first query, which
                    // all members share; a null result adds nothing to dataAll.
                    DataDataSet data = _managerModel53500.SaveV2(objs, queries[i].LayerOffset, queries[i].date, queries[i].modesSource, userId);
                    if (data != null)
                        DataUtil.MergeVarValuesDatasets(dataAll, data);
                }
            }



            // An empty merged dataset means none of the saves produced values, and nothing is
            // written or sent.
            if (dataAll.MODES_VarVal.Rows.Count > 0)
            {
                // Offline, values go into the local cache database and the owning infrangible
                // objects are announced as locked; online, the whole merged dataset goes to the
                // service in one call.
                if (ModesAggregateApiFactory.OfflineWork)
                {
                    if (dataAll.MODES_VarVal.Count > 0)
                    {
                        // The lock event carries the date of the first query only.
                        var dt = queries[0].date;

                        Modes.DataAccess.ManagerLocalCash localCache = new Modes.DataAccess.ManagerLocalCash();

                        try
                        {
                            ManagerData localDataManager = new ManagerData(localCache.DatabaseStorage, ModelType.ModeDataModel);
                            // History is not written, and role checks are overridden unless the
                            // current user holds AuthRoles.AdminUps.
                            localDataManager.Update(dataAll, userId, writeInHistory: false, overrideAuthRoles: !UserInfoRoles.IsRoles(AuthRoles.AdminUps));

                            //получаем станции для блокировки
                            IEnumerable<int> objIdsToBlock = dataAll.MODES_VarVal.Select(n => n.idObject).Distinct();
                            List<IGenObject> queriedObjects = new List<IGenObject>();
                            for (int i = 0; i < queries.Count; i++)
                            {
                                queriedObjects.AddRange(queries[i].objList);
                            }
                            // The same object may stand in several queries (other dates or
                            // layers): it is looked up once.
                            Dictionary<int, IGenObject> objectsByInner = queriedObjects.GroupBy(n => n.IdInner).ToDictionary(g => g.Key, g => g.First());

                            List<int> objsToLock = new List<int>();
                            IGenObject obj = null;
                            //2. идентифицируем их станции и получаем родительские инфры
                            foreach (int objIdToBlock in objIdsToBlock)
                            {
                                if (objectsByInner.ContainsKey(objIdToBlock))
                                {
                                    obj = objectsByInner[objIdToBlock];
                                    // Climbs the Owner chain from the changed object to its first
                                    // infrangible ancestor; if the chain ends without one, obj is
                                    // null and the id is skipped.
                                    while (obj != null && !obj.GenObjType.IsInfrangible)//если не инфра идем к родителю до инфры
                                        obj = obj.Owner;

                                    if (obj != null && obj.GenObjType.IsInfrangible)
                                    {
                                        // Several changed objects can share one infrangible owner,
                                        // which is listed once.
                                        if (!objsToLock.Contains(obj.IdInner))
                                            objsToLock.Add(obj.IdInner);
                                    }
                                }
                            }

                            // A LockEquipments event with layer 0 and task 0 carries the collected
                            // ids and the target date.
                            MEventDataInfo mEventDataInfoToBlock = new MEventDataInfo((int)EventType.LockEquipments);
                            mEventDataInfoToBlock.Equipments = objsToLock.ToArray();
                            mEventDataInfoToBlock.DTTarget = dt;
                            mEventDataInfoToBlock.Layer = 0;
                            mEventDataInfoToBlock.Task = 0;

                            // The event is raised on a thread-pool thread with a null sender, so
                            // the save returns without waiting for _serviceClient_OnServiceEvent.
                            ThreadPool.QueueUserWorkItem(state =>
                            {
                                MEventDataInfo info = state as MEventDataInfo;
                                if (info != null)
                                    _serviceClient_OnServiceEvent(null, info);

                            }, mEventDataInfoToBlock);
                        }
                        finally
                        {
                            // The local cache is disposed even when the update throws; the
                            // exception still leaves SaveData53500, because there is no catch.
                            if (localCache != null)
                                localCache.Dispose();
                        }
                    }

                    res = new ResultOperation();
                    res.Completed = true;
                    res.CompletedMessage = "Сохранение уведомлений по оборудованию 53500 выполнено";
                }
                else
                {
                    // Online, the service decides the outcome, and its ResultOperation is returned
                    // unchanged.
                    res = _serviceClient.SetData53500(dataAll);
                }

                Logger.LogWrite(ELevel.debug_, ETaskType.Maket53500, "Сохранение изменений в объектах генерации завершено.");
            }
            else
            {
                res = new ResultOperation();
                res.Completed = false;
                res.CompletedMessage = "Нет изменений по оборудованию";
                Logger.LogWrite(ELevel.debug_, ETaskType.Maket53500, "Нет изменений по оборудованию. Сохранение изменений в объектах генерации завершено.");
            }

            return res;
        }

        /// <summary>
        /// Reloads the current values of the given objects and applies them through the model
        /// manager. When dt or idArea is omitted, it is taken from the TimeSlice of the first
        /// object, so the list must then hold at least one object.
        /// </summary>
        public void RefreshGenObjects(IList<IGenObject> genObjs, int sourceType, int idTask, Nullable<DateTime> dt = null, Nullable<int> idArea = null)
        {
            Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Обновление объектов генерации...");

            if (!dt.HasValue)
                dt = genObjs[0].TimeSlice.Date;
            if (!idArea.HasValue)
                idArea = genObjs[0].TimeSlice.IdArea;

            ModesStorageDataSet data = new ModesStorageDataSet();
            //не получилось сделать донные через AllIGenObj ибо многопоточность :(
            int[] objIds = genObjs.Select(n => n.IdInner).ToArray();
            // Values are fetched by inner id for one date, source type and task.
            var dataVal = _managerData53500.GetActualDataForObjects(objIds, dt.Value, sourceType, idTask);
            
            // Merging into a fresh ModesStorageDataSet gives RefreshObjects its MODES_VarVal
            // table.
            data.Merge(dataVal);

            var reloaded = _managerModel53500.RefreshObjects(genObjs, data.MODES_VarVal, idArea);
            Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Обновление объектов генерации завершено.");
        }

        /// <summary>
        /// Delegates to the model manager, which returns the refreshed objects for the data window,
        /// source, task and optional date, with debug logging around the call.
        /// </summary>
        public IGenObject[] RefreshGenObject(IGenObject genObj, int dataWnd, int sourceType, int idTask, Nullable<DateTime> date = null)
        {
            Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Обновление объектов генерации...");
            IGenObject[] genObjs = _managerModel53500.RefreshObject(genObj, dataWnd, sourceType, idTask, date);
            Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Обновление объектов генерации завершено.");
            return genObjs;
        }

        /// <summary>
        /// Hands the objects to the model manager to prepare them for editing.
        /// </summary>
        public void PrepareForEdit(IList<IGenObject> genObjs)
        {
            _managerModel53500.PrepareForEdit(genObjs);
        }

        /// <summary>
        /// Offline, the comment is written by the local data manager under the current user id.
        /// Online, the service call carries no user id.
        /// </summary>
        public void SetComment53500(int objInner, int idPar, DateTime dt, int idLayer, string comment)
        {
            if (ModesAggregateApiFactory.OfflineWork)
            {
                try
                {
                    // Offline, a failed comment write is logged and passed on to the caller.
                    this._managerData53500.SetComment(objInner, idPar, dt, idLayer, comment, UserInfoRoles.UserId);
                }
                catch (Exception ex)
                {
                    Logger.LogWrite(ELevel.error, ETaskType.Other, string.Format("SetComment53500 : {0}", ex.ToString()));
                    throw;
                }
                return;
            }
            else
            {
                _serviceClient.SetComment53500(objInner, idPar, dt, idLayer, comment);
                return;
            }
        }

        /// <summary>
        /// Offline, reads the comment locally and sets UserName to the current login only when the
        /// comment's author is the current user. Other authors keep the name they came with. Any
        /// error is logged and null is returned. Online, the service result is returned as is.
        /// </summary>
        public CommentInfo GetComment53500(int objInner, int idPar, DateTime dt, int idLayer)
        {
            if (ModesAggregateApiFactory.OfflineWork)
            {
                try
                {
                    CommentInfo commentInfo = this._managerData53500.GetComment(objInner, idPar, dt, idLayer);
                    if (commentInfo != null)
                    {
                        if (commentInfo.UserId.Equals(UserInfoRoles.UserId))
                        {
                            commentInfo.UserName = UserInfoRoles.Login;
                        }
                    }
                    return commentInfo;
                }
                catch (Exception ex)
                {
                    Logger.LogWrite(ELevel.error, ETaskType.Other, string.Format("GetComment53500 : {0}", ex.ToString()));
                    return null;
                }
            }
            else
            {
                return this._serviceClient.GetComment53500(objInner, idPar, dt, idLayer);
            }
        }

        /// <summary>
        /// Offline, turns each MODES_VarVal row of the local history into a HistoryValue, copying
        /// comment, layer, source, user, write time, action and value, with idSource cast to
        /// ValueSource. Rows written by the current user also get the current login as UserName.
        /// Any error is logged and null is returned.
        /// </summary>
        public HistoryValue[] GetHistory53500(int objInner, int idPar, DateTime dt)
        {
            if (ModesAggregateApiFactory.OfflineWork)
            {
                try
                {
                    DataDataSet history = this._managerData53500.GetHistory(objInner, idPar, dt);
                    Dictionary<int, int> ids = new Dictionary<int, int>();
                    List<HistoryValue> values = new List<HistoryValue>(history.MODES_VarVal.Count);
                    foreach (DataDataSet.MODES_VarValRow row in history.MODES_VarVal)
                    {
                        HistoryValue val = new HistoryValue();
                        val.Comment = row.comment;
                        val.LayerId = row.idLayer;
                        val.Source = (ValueSource)row.idSource;
                        val.UserId = row.user;
                        val.DtWrite = row.dtWrite;
                        val.Action = row.action;
                        val.Value = row.value;
                        values.Add(val);
                        if (!ids.ContainsKey(row.user))
                        {
                            ids.Add(row.user, row.user);
                        }
                    }

                    foreach (HistoryValue val in values)
                    {
                        if (val.UserId.Equals(UserInfoRoles.UserId))
                        {
                            val.UserName = UserInfoRoles.Login;
                        }
                    }

                    return values.ToArray();
                }
                catch (Exception ex)
                {
                    Logger.LogWrite(ELevel.error, ETaskType.Other, string.Format("GetHistory53500 : {0}", ex.ToString()));
                    return null;
                }
            }
            else
            {
                return this._serviceClient.GetHistory53500(objInner, idPar, dt);
            }
        }

        /// <summary>
        /// Offline, deletes the stored values of the given objects for one layer and source on date
        /// dt, and reports any failure in the result instead of throwing. Online, the service
        /// performs the delete.
        /// </summary>
        public ResultOperation DeleteData53500(int[] objInners, int idLayer, int idSource, DateTime dt)
        {
            if (ModesAggregateApiFactory.OfflineWork)
            {
                ResultOperation res = new ResultOperation();
                res.Completed = false;
                try
                {
                    // The layer is looked up only to confirm the id is known; an unknown id ends
                    // with Completed=false and a message naming the id.
                    var layer = this.adapterOptions.GetModesLayerById(idLayer);
                    if (layer == null)
                    {
                        string message = string.Format("Не удалось идентифицировать слой для удаления данных - {0}", idLayer);
                        Logger.LogWrite(ELevel.error, ETaskType.Other, string.Format("DeleteData53500 : {0}", message));
                        res.CompletedMessage = message;
                        res.Completed = false;
                        return res;
                    }

                    // Current data for the objects is loaded first, so DeleteData can mark the
                    // matching layer and source rows and Update can write those deletions back.
                    DataDataSet data = _managerData53500.GetActualDataForObjects(objInners, dt);
                    data.MODES_VarVal.DeleteData(objInners, idLayer, idSource);

                    // Like the offline save, this skips history and overrides role checks unless
                    // the user is an AdminUps administrator.
                    _managerData53500.Update(data, UserInfoRoles.UserId, false, !UserInfoRoles.IsRoles(AuthRoles.AdminUps));

                    res.Completed = true;
                    res.CompletedMessage = "Удаление данных по оборудованию 53500 выполнено";

                }
                catch (Exception ex)
                {
                    // Any exception becomes Completed=false with the exception message.
                    res.CompletedMessage = ex.Message;
                    res.Completed = false;
                }
                return res;
            }
            else
            {
                ResultOperation res = this._serviceClient.DeleteData53500(objInners, idLayer, idSource, dt);
                return res;
            }
        }

        /// <summary>
        /// Online, validates every request, asks the service for the locks and records them locally
        /// so the timer can renew them. Offline, no lock is taken; instead each station is checked
        /// and one InfoLock is returned for each station that cannot be edited.
        /// </summary>
        public List<InfoLock> BlockStations(List<TaskToLock> stationsToLock)
        {
            List<InfoLock> lockInfos = new List<InfoLock>();
            if (ModesAggregateApiFactory.OfflineWork == false)
            {
                Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Установка блокировки станций...");

                foreach (TaskToLock stationToLock in stationsToLock)
                {
                    DateTime dt = stationToLock.DT;
                    // Every item is checked before the service is called, so one bad item throws
                    // and none of the stations is locked.
                    if (dt.Kind != DateTimeKind.Utc)
                        throw new ModesCommonExeption("BlockStations : параметр TaskToLock.dt должен быть в формате utc");

                    DateTime dtLoc = TimeConverter.SystemToLocalHqEx(stationToLock.DT);//локальное, но местное, чтобы проверить усл выше
                    // dtLoc.Date equals dtLoc only at local midnight, so a DT that converts to
                    // 00:00 local time passes and one that converts to 03:00 throws.
                    if (dtLoc.Date != TimeConverter.SystemToLocalHqEx(stationToLock.DT))
                        throw new ModesCommonExeption("BlockStations : параметр TaskToLock.dt должен указывать на начало суток в формате utc");
                }

                // A non-empty answer from the service is returned as is and nothing is recorded
                // locally; only an empty answer leads to local recording.
                lockInfos = serviceClient.BlockStations(stationsToLock);
                if (lockInfos.Count > 0)
                {
                    return lockInfos;
                }

                bool lockTaken = false;
                object catchLock = lockerEquipments53500;
                try
                {
                    // Monitor.Enter with lockTaken ensures Exit runs only when the lock was
                    // actually acquired, even if Enter is interrupted.
                    Monitor.Enter(catchLock, ref lockTaken);

                    foreach (TaskToLock stationToLock in stationsToLock)
                    {
                        // Locks are kept per inner object id as a list of days with no duplicates,
                        // so re-locking the same station and day changes nothing.
                        if (!lstLockEquipments53500.ContainsKey(stationToLock.IdInnerObject))
                        {
                            lstLockEquipments53500.Add(stationToLock.IdInnerObject, new List<DateTime>());
                        }
                        if (!lstLockEquipments53500[stationToLock.IdInnerObject].Contains(stationToLock.DT))
                        {
                            lstLockEquipments53500[stationToLock.IdInnerObject].Add(stationToLock.DT);
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(catchLock);
                    }
                }

                Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Установка блокировки станций завершена.");
            }
            else
            {
                DataAccess.EquipmentsDataSet equipments = _managerEquipments53500.GetEquipments();

                // The array is indexed directly by idArea, so this branch handles area values 0
                // and 1; the layer list of each area is loaded on first need and reused.
                List<ModesLayer>[] layersByArea = new List<ModesLayer>[2];

                foreach (TaskToLock stationToLock in stationsToLock)
                {
                    EquipmentsDataSet.MODES_ObjectsRow[] objRows = equipments.MODES_Objects.Select(" inner = " + stationToLock.IdInnerObject) as EquipmentsDataSet.MODES_ObjectsRow[];

                    
                    // Stations without a row or without an area produce no InfoLock and are
                    // silently accepted.
                    if (objRows.Length > 0 && !objRows[0].IsidAreaNull())
                    {
                        int indexArea = objRows[0].idArea;
                        if (layersByArea[indexArea] == null)
                            layersByArea[indexArea] = adapterOptions.GetLayersByArea(indexArea);

                        // The layer current for the station's day decides which stage, and so
                        // which role, applies.
                        ModesLayer layer = CurrentLayerUtil.GetCurrentLayer(stationToLock.DT, layersByArea[indexArea], Modes.LayerOffset.None);
                        
                        InfoLock infolock = new InfoLock();
                        infolock.ObjectName = objRows[0].description;
                        infolock.IdInner = stationToLock.IdInnerObject;
                        infolock.DT = stationToLock.DT;
                        // LockTime is taken in UTC, and User holds the current user's Uid as text.
                        infolock.LockTime = DateTime.UtcNow;
                        infolock.User = UserInfoRoles.UserUid.ToString();

                        // No current layer means planning for the day has ended. Otherwise the
                        // needed role follows the layer task: GDP needs AuthRoles.GDP, DNP needs
                        // AuthRoles.DNP, and any other task needs Maket53500. A user without it
                        // gets a message naming the stage and the station.
                        if (layer == null)
                        {
                            infolock.Message = "Планирование завершено";
                            lockInfos.Add(infolock);
                        }
                        else if (!UserInfoRoles.IsRoles(stationToLock.IdInnerObject, layer.IdTask == (int)ModesTaskType.GDP ? AuthRoles.GDP : (layer.IdTask == (int)ModesTaskType.DNP ? AuthRoles.DNP : AuthRoles.Maket53500)))
                        {
                            infolock.Message = string.Format("У Вас нет прав на редактирование данных на текущем этапе ({0}) по станции {1}",
                                ModesUtils.ModesTaskToString((ModesTaskType)layer.IdTask),
                                objRows[0].description);

                            lockInfos.Add(infolock);
                        }
                    }
                }
            }

            return lockInfos;
        }

        /// <summary>
        /// Resends every recorded station and day to the service, so locks taken through
        /// BlockStations stay in force until ResetBlockStations removes them.
        /// </summary>
        void lockerEquipments53500Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            List<TaskToLock> stationsToLock;
            bool lockTaken = false;
            object catchLock = lockerEquipments53500;
            try
            {
                // The lock is held through the service call, so BlockStations and
                // ResetBlockStations wait until the resend returns.
                Monitor.Enter(catchLock, ref lockTaken);

                stationsToLock = new List<TaskToLock>();
                foreach (KeyValuePair<int, List<DateTime>> kvp in lstLockEquipments53500)
                {
                    foreach (DateTime dt in kvp.Value)
                    {
                        TaskToLock stationToLock = new TaskToLock();
                        stationToLock.IdInnerObject = kvp.Key;
                        stationToLock.DT = dt;
                        stationsToLock.Add(stationToLock);
                    }
                }

                // With no recorded locks the service is not called; the service's answer to the
                // resend is ignored.
                if (stationsToLock.Count > 0)
                {
                    this.serviceClient.BlockStations(stationsToLock);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(catchLock);
                }
            }
        }

        /// <summary>
        /// Online only: validates the requests like BlockStations, removes the days from the local
        /// lock record and then tells the service to release them. Offline, the call does nothing.
        /// </summary>
        public void ResetBlockStations(List<TaskToLock> stationsToLock)
        {
            if (ModesAggregateApiFactory.OfflineWork == false)
            {
                Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Сброс блокировки станций...");

                foreach (TaskToLock stationToLock in stationsToLock)
                {
                    DateTime dt = stationToLock.DT;
                    // The exception texts name BlockStations, though they are thrown while
                    // resetting.
                    if (dt.Kind != DateTimeKind.Utc)
                        throw new ModesCommonExeption("BlockStations : параметр TaskToLock.dt должен быть в формате utc");

                    DateTime dtLoc = TimeConverter.SystemToLocalHqEx(stationToLock.DT);//локальное, но местное, чтобы проверить усл выше
                    if (dtLoc.Date != TimeConverter.SystemToLocalHqEx(stationToLock.DT))
                        throw new ModesCommonExeption("BlockStations : параметр TaskToLock.dt должен указывать на начало суток в формате utc");
                }

                bool lockTaken = false;
                object catchLock = lockerEquipments53500;
                try
                {
                    Monitor.Enter(catchLock, ref lockTaken);

                    foreach (TaskToLock stationToLock in stationsToLock)
                    {
                        if (lstLockEquipments53500.ContainsKey(stationToLock.IdInnerObject))
                        {
                            // A station whose last day is removed is dropped from the dictionary,
                            // so the timer stops renewing it.
                            if (lstLockEquipments53500[stationToLock.IdInnerObject].Contains(stationToLock.DT))
                                lstLockEquipments53500[stationToLock.IdInnerObject].Remove(stationToLock.DT);
                            if (lstLockEquipments53500[stationToLock.IdInnerObject].Count == 0)
                                lstLockEquipments53500.Remove(stationToLock.IdInnerObject);
                        }
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(catchLock);
                    }
                }

                // The service is told after the local record is updated and the monitor is
                // released.
                serviceClient.ResetStation(stationsToLock);
                Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Сброс блокировки станций завершен.");
            }
        }
        #endregion

        #region Реализация IApiMaketOffLine

        #endregion

        #region Реализация IApiPlan

        /// <summary>
        /// Passes the query straight to the plan adapter and returns its answer.
        /// </summary>
        public KeyValuePair<DateTime, KeyValuePair<string, PlanType>[]>[] GetPlanNoData(KeyValuePair<DateTime, PlanType>[][] query)
        {
            return this._adapterPlans.GetPlanNoData(query);
        }

        public IList<PlanFactorItem> GetPlanFactors()
        {
            Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Предоставление списка параметров ...");
            IList<PlanFactorItem> list = _adapterPlans.GetPlanFactors();
            Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Предоставление списка параметров.");
            return list;
        }

        public IList<PlanInfoItem> GetPlanVersions(DateTime dt, int stationInner)
        {
            Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Предоставление списка версий ...");
            IList<PlanInfoItem> list = _adapterPlans.GetPlanVersionsByStation(dt, stationInner);
            Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Предоставление списка версий выполнено.");
            return list;
        }

        public IList<PlanValueItem> GetPlanValuesActual(DateTime dtFrom, DateTime dtTo, HeaderEquipments genObject, ref PlanType ActualPlan, ref DateTime ActualVersion)
        {
            Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Предоставление списка планов для запрошенной станции ...");
            // The adapter fills the two out values, which flow back to the caller through the ref
            // parameters; ToList copies the sequence into a list.
            IList<PlanValueItem> list = _adapterPlans.GetPlanValuesActual(dtFrom, dtTo, genObject, out ActualPlan, out ActualVersion).ToList();
            Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Предоставление списка планов для запрошенной станции выполнено.");
            return list;
        }

        public IList<PlanValueItem> GetPlanByDay(DateTime day, IList<PlanType> types, IList<HeaderEquipments> genObjects)
        {
            Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Предоставление списка планов для массива IGenObject ...");
            IList<PlanValueItem> list = _adapterPlans.GetPlanByDay(day, types.ToArray(), genObjects.ToArray());
            Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Предоставление списка планов для массива IGenObject.");
            return list;
        }

        public IList<PlanValueItem> GetPlanByDay(DateTime day, IList<PlanType> types, IList<IGenObject> lstGenObjects)
        {
            Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Предоставление списка планов для массива IGenObject ...");
            // The IGenObject overload converts the objects with HeaderEquipments.ConvertFromIGO
            // and then makes the same adapter call as the HeaderEquipments overload.
            IList<PlanValueItem> list = _adapterPlans.GetPlanByDay(day, types.ToArray(), HeaderEquipments.ConvertFromIGO(lstGenObjects));
            Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Предоставление списка планов для массива IGenObject.");
            return list;
        }

        /// <summary>
        /// Offline, the adapter is asked with the current login, and any failure yields an empty
        /// array logged at debug level. Online, the service answers.
        /// </summary>
        public GateTaskVersion[] GetCurrentGatePlanVersionByDay(DateTime dt, string ClientId)
        {
            if (ModesAggregateApiFactory.OfflineWork)
            {
                Logger.LogWrite(ELevel.debug_, ETaskType.Other, "Обработка запроса GetCurrentGatePlanVersionByDay...");
                GateTaskVersion[] res = null;
                try
                {
                    res = this._adapterPlans.GetCurrentGatePlanVersionByDay(dt, ClientId, UserInfoRoles.Login);
                }
                catch (Exception ex)
                {
                    res = new GateTaskVersion[0];
                    Logger.LogWrite(ELevel.debug_, ETaskType.Other, "Ошибка обработки GetCurrentGatePlanVersionByDay" + ex.ToString());
                }
                Logger.LogWrite(ELevel.debug_, ETaskType.Other, "Обработка запроса GetCurrentGatePlanVersionByDay завершена");
                return res;
            }
            else
            {
                return _serviceClient.GetCurrentGatePlanVersionByDay(dt, ClientId);
            }
        }

        /// <summary>
        /// Builds plan-gate events from the service's current event slice. Offline, the result is
        /// always an empty list.
        /// </summary>
        public IEnumerable<MEventPG> GetPlanSlice()
        {
            if (ModesAggregateApiFactory.OfflineWork)
            {
                return new List<MEventPG>();
            }
            // The from and to bounds are both the current UTC time, read in two separate calls.
            EventsDataSet data = this._serviceClient.GetEventsByFilter(null, Renteza.Modes.Event.Filtration.EventRequestType.FromTo, DateTime.UtcNow, DateTime.UtcNow);
            List<MEventPG> list = new List<MEventPG>();
            if (data != null)
            {
                foreach (EventsDataSet.MODES_EventRow row in data.MODES_Event)
                {
                    if (!row.IsmessageNull() & !row.IshostNull())
                    {
                        EventsDataSet.MODES_EventParamsRow[] pars = row.GetMODES_EventParamsRows();
                        // Only events with exactly three parameters, all non-blank, are
                        // considered.
                        if (pars.Length == 3 && !string.IsNullOrWhiteSpace(pars[0].value) && !string.IsNullOrWhiteSpace(pars[1].value) && !string.IsNullOrWhiteSpace(pars[2].value))
                        {
                            DateTime day = DateTime.MinValue;
                            int planType = -1;
                            int gate = -1;
                            for (var i = 0; i < pars.Length; i++)
                            {
                                // Parameter id 1 holds the plan type, 2 the day and 3 the gate;
                                // for ids 1, 2 and 3 with values "2", a date and "5", the event
                                // gets plan type 2 and gate 5.
                                switch (pars[i].idParam)
                                {
                                    case 1:
                                        // int.TryParse sets its output to 0 when parsing fails, so
                                        // -1 remains only when no parameter with that id exists,
                                        // while an unparsable number gives 0.
                                        int.TryParse(pars[i].value, out planType);
                                        break;
                                    case 2:
                                        DateTime.TryParse(pars[i].value, out day);
                                        break;
                                    case 3:
                                        int.TryParse(pars[i].value, out gate);
                                        break;
                                }
                            }

                            // A failed day parse leaves MinValue, so such events are dropped. Note
                            // that clientId takes the row's message and Message takes its host,
                            // and the day is marked UTC without conversion.
                            if (planType != -1 & gate != -1 & day != DateTime.MinValue)
                                list.Add(new MEventPG((EventType)row.evId) { clientId = row.message, Message = row.host, Day = DateTime.SpecifyKind(day, DateTimeKind.Utc), Type = (PlanType)planType, idGate = gate });
                        }
                    }
                }
            }
            return list;
        }
        #endregion

        #region Реализация IApiSchedule

        /// <summary>
        /// Each of the four power-plan methods creates PowerSettingPlansSubsystem on its first call
        /// and reuses the same instance afterwards.
        /// </summary>
        public IList<PowerSettingPlanClient> GetPowerSettingPlans(IList<int> idInners, int step)
        {
            if (m_powerPlansSubsystem == null)
            {
                m_powerPlansSubsystem = new PowerSettingPlansSubsystem();
            }

            return m_powerPlansSubsystem.GetPowerSettingPlans(idInners, step);
        }

        public IList<PowerSettingPlanClient> GetPowerSettingPlansByIdPlan(IList<int> ids, int step)
        {
            if (m_powerPlansSubsystem == null)
            {
                m_powerPlansSubsystem = new PowerSettingPlansSubsystem();
            }

            return m_powerPlansSubsystem.GetPowerSettingPlansByIdPlan(ids, step);
        }

        public DefaultPowerPlan GetDefaultPowerPlan(DateTime dt, int idInner, int step, int idSyncZone, int idLayer)
        {
            if (m_powerPlansSubsystem == null)
            {
                m_powerPlansSubsystem = new PowerSettingPlansSubsystem();
            }

            return m_powerPlansSubsystem.GetDefaultPowerPlan(dt, idInner, step, idSyncZone, idLayer);
        }

        public void SetPowerPlan(FillObjectsRequest request)
        {
            if (m_powerPlansSubsystem == null)
            {
                m_powerPlansSubsystem = new PowerSettingPlansSubsystem();
            }

            m_powerPlansSubsystem.SetPowerPlan(request);
        }
        #endregion

        #region Методы IApiZVK

        /// <summary>
        /// Report calls always go to the service client, with no offline branch.
        /// </summary>
        public List<Modes.ReportDef> GetReportDefinitions()
        {
            return serviceClient.GetReportDefinitions();
        }

        /// <summary>
        /// Passed by ref, so the service's version of the definition replaces the caller's.
        /// </summary>
        public void ChangeReportDefinition(ref Modes.ReportDef reportDef)
        {
            serviceClient.ChangeReportDefinition(ref reportDef);
        }

        public Stream GenerateReport(string reportType, Modes.ReportDef reportDef)
        {
            return serviceClient.GenerateReport(reportType, reportDef);
        }

        public Modes.ReportDef AddReport(string name, byte[] report)
        {
            return serviceClient.AddReport(name, report);
        }

        public void RemoveReport(int reportId)
        {
            serviceClient.RemoveReport(reportId);
        }

        public void ChangeReportDescription(int reportId, string description)
        {
            serviceClient.ChangeReportDescription(reportId, description);
        }

        public void ChangeReportMacros(int reportId, string macros)
        {
            serviceClient.ChangeReportMacros(reportId, macros);
        }

        #endregion


        #region Методы IApiSchedule

        /// <summary>
        /// Returns the gateway polling schedule from the schedule adapter, with debug logging
        /// around the call.
        /// </summary>
        public List<Modes.ScheduleItem> GetSchedule()
        {
            Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Предоставление расписания опроса шлюза...");
            var schedule = _adapterSchedule.GetSchedule();
            Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Предоставление расписания опроса шлюза выполнено.");
            return schedule;
        }

        /// <summary>
        /// Returns the schedule version from the same adapter, so callers can compare it with the
        /// version they hold.
        /// </summary>
        public DateTime GetScheduleVersion()
        {
            Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Предоставление версии расписания опроса шлюза...");
            var version = _adapterSchedule.GetScheduleVersion();
            Logger.LogWrite(ELevel.debug_, ETaskType.GDP, "Предоставление версии расписания опроса шлюза выполнено.");
            return version;
        }

        #endregion

        #region IApiBusinessProcesses

        /// <summary>
        /// Each call creates a new ManagerData over GenObjectsStorageServer for the operational
        /// model and passes the arguments through unchanged, with no offline branch.
        /// </summary>
        public void ProceedCommandToDpc(int ID_INNEROBJECT, int ID_PARAM, int? VALUE, int ID_LAYER_BEFORE, DateTime DT, int ID_SIMULATIONTYPE, bool isOverride)
        {
            ManagerData dataManager = new ManagerData(new GenObjectsStorageServer(), ModelType.OperModel);

            dataManager.ProceedCommandToDpc(ID_INNEROBJECT, ID_PARAM, VALUE, ID_LAYER_BEFORE, DT, ID_SIMULATIONTYPE, isOverride);
        }

        #endregion 
    }


}
