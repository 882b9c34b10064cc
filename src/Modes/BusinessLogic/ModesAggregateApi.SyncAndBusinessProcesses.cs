/*
 * Uploads work done offline to the server and restarts cache synchronization, and routes
 * business-process calls either to the server or to offline stubs. The first time SynchronizeCache
 * is set to true while online, the setter reads the local cache and calls PrepareUpSyncData, which
 * rebuilds makets from the local value history using GetChangedStations and HasChanges. The setter
 * then maps local object ids to server ids through the name-and-type key from ObjectKey, uploads
 * originals and makets, reloads the cache when needed and starts a background synchronizer thread.
 * In the business-process region, each method checks ModesAggregateApiFactory.OfflineWork first
 * and returns a fixed result offline instead of calling serviceClient.
 */
namespace Modes.BusinessLogic
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Modes.Api;
    using Modes.Common;
    using Modes.DataAccess;
    using Modes.DataAccess.OriginalsArchive;
    using Modes.NetAccess;

    /// <summary>
    /// Обертка в интерфейсы агрегирующие
    /// </summary>
    public partial class ModesAggregateApi : uInterface, IAggregateApi, IApiGateConnect, IApiMaket53500, IApiMaketOffLine, IApiPlan, IApiSchedule,
        IApiSecurity, IApiZVK, IApiBusinessProcesses
    {
        /// <summary>
        /// Получить ключ объекта группы
        /// </summary>
        /// <param name="name">Имя объекта</param>
        /// <param name="type">Тип объекта</param>
        /// <returns></returns>
        private string ObjectKey(string name, int type)
        {
            // Local and server ids for the same object differ, so objects are matched by this key
            // on both sides. For example, name "S1" with type 3 gives "S1_3". When two objects
            // share a name and type, callers keep the first one they see.
            return String.Format("{0}_{1}", name, type.ToString());
        }

        #region Синхронизация локального хранилища
        /// <summary>
        /// Синхронизация завершена
        /// </summary>
        public bool SynchronizeCache
        {
            // Returns the backing field, which becomes true only at the very end of a successful
            // setter run.
            get { return synchronizeCache; }
            set
            {
                // Runs only on a false-to-true change while online. Setting false, repeating true
                // or working offline does nothing. If an exception escapes from PrepareUpSyncData,
                // the flag stays false, so a later set to true runs the whole sequence again.
                if (!synchronizeCache && value && !ModesAggregateApiFactory.OfflineWork)
                {
                    // These stay null unless PrepareUpSyncData runs, and every later use checks
                    // for that. ObjectsInner is read without a check, but only on paths where
                    // DataSync or MaketSync is non-null, which means PrepareUpSyncData has already
                    // filled it.
                    List<MaketListDataSet> DataSync = null;
                    MaketListDataSet MaketSync = null;
                    Dictionary<int, string> ObjectsInner = null;

                    // The user and server lists collected here are handed to the synchronizer
                    // thread started at the end of the setter.
                    List<string> Users = new List<string>();
                    List<string> Servers = new List<string>();
                    List<Tuple<DateTime, OriginalStorageType, int, DateTime, byte[], byte[]>> OriginalsList = null;

                    bool reloadCache = false;

                    // The local cache is disposed before any network call, so everything needed
                    // for upload must be pulled out inside this block.
                    using (ManagerLocalCash localCache = new ManagerLocalCash())
                    {
                        /// Список пользователей для рассылки
                        string cacheUid = localCache.GetSqlUid();
                        // Only a cache created by the same SQL database as the logged-in user's is
                        // uploaded. On a mismatch nothing is uploaded, but reloadCache is still set
                        // so the local cache gets reloaded from the server.
                        if (string.Equals(cacheUid, serviceClient.UserInfoRoles.SqlDataBaseUID.ToString().ToLower()))
                        {
                            // Known endpoints and users are taken from the cache only when its SQL
                            // uid matches. Otherwise the thread starts with just the current login
                            // and ServerName, which are added later.
                            Servers.AddRange(localCache.GetConnectionEndPoins());
                            Users.AddRange(localCache.GetUsers().Keys);
                            // Получить журнал старта автономного режима
                            DateTime? dtStartAuto = localCache.GetStartOffline();

                            // Upload data is prepared only when an offline-start record exists.
                            // Without it, lists stay null, reloadCache stays false and the cache is
                            // not reloaded.
                            if (dtStartAuto != null)
                            {
                                // PrepareUpSyncData checks the offline-start record again itself
                                // and fills all four out values.
                                PrepareUpSyncData(localCache, out DataSync, out MaketSync, out ObjectsInner, out OriginalsList);
                                reloadCache = true;
                            }
                        }
                        else
                        {
                            reloadCache = true;
                        }
                    }
                    GC.Collect();

                    // Any failure while uploading is logged and swallowed, so the cache reload and
                    // the thread start below still happen.
                    try
                    {
                        // Выгрузка хранилища имеет приоритет
                        if (OriginalsList != null && OriginalsList.Count > 0)
                        {
                            // Originals are sent one by one before any maket, even when the user
                            // controls no stations. The description is a fixed prefix followed by
                            // the user's description, or the login if the description is blank.
                            foreach (var original in OriginalsList)
                            {
                                serviceClient.SaveOriginal(original.Item1, (int)original.Item2, original.Item3, original.Item4, original.Item5, original.Item6,
                                    string.Format("AВТ: {0}", (string.IsNullOrWhiteSpace(UserInfoRoles.Description) ? UserInfoRoles.Login : UserInfoRoles.Description)));
                            }
                        }

                        // Makets are uploaded only for users with controlled stations. Otherwise
                        // the prepared makets are dropped, although the cache may still be
                        // reloaded.
                        if (UserInfoRoles.ControlledStations != null && UserInfoRoles.ControlledStations.Count > 0)
                        {
                            if ((MaketSync != null && MaketSync.MODES_Makets.Rows.Count > 0) || (DataSync != null && DataSync.Count > 0))
                            {
                                // Состав объектов по дате для выбранных сположений
                                Dictionary<DateTime, Dictionary<string, int>> ObjectsMapper = new Dictionary<DateTime, Dictionary<string, int>>(150);

                                // Füllen zuerst von ObjectsMapper
                                if (DataSync != null && DataSync.Count > 0)
                                {
                                    // Each distinct target date from both sources gets one entry,
                                    // so the server equipment list is fetched only once per date.
                                    foreach (MaketListDataSet MainMaket in DataSync)
                                    {
                                        foreach (MaketListDataSet.MODES_MaketsRow MR in MainMaket.MODES_Makets)
                                        {
                                            if (!ObjectsMapper.ContainsKey(MR.dtTarget))
                                            {
                                                ObjectsMapper.Add(MR.dtTarget, new Dictionary<string, int>());
                                            }
                                        }
                                    }
                                }

                                if (MaketSync != null)
                                {
                                    foreach (MaketListDataSet.MODES_MaketsRow MR in MaketSync.MODES_Makets)
                                    {
                                        if (!ObjectsMapper.ContainsKey(MR.dtTarget))
                                        {
                                            ObjectsMapper.Add(MR.dtTarget, new Dictionary<string, int>());
                                        }
                                    }
                                }

                                // Заполняем для каждой даты мап локальный ИД объекта в id на сервере с учетом возможного отсутствия станции
                                foreach (KeyValuePair<DateTime, Dictionary<string, int>> dateObjects in ObjectsMapper)
                                {
                                    // For each date, AutoGraph-mode objects are added first and
                                    // Plan-mode objects second. If the same key appears in both,
                                    // the AutoGraph server id wins because existing keys are never
                                    // overwritten.
                                    foreach (DataAccess.EquipmentsDataSet.MODES_ObjectsRow autoGraphRow in serviceClient.GetEquipmentsByDay(dateObjects.Key, Modes.WorkModes.AutoGraph).MODES_Objects)
                                    {
                                        string objectKey = ObjectKey(autoGraphRow.name, autoGraphRow.idObjectType);
                                        if (!dateObjects.Value.ContainsKey(objectKey))
                                        {
                                            dateObjects.Value.Add(objectKey, autoGraphRow.inner);
                                        }
                                    }
                                    foreach (DataAccess.EquipmentsDataSet.MODES_ObjectsRow planRow in serviceClient.GetEquipmentsByDay(dateObjects.Key, Modes.WorkModes.Plan).MODES_Objects)
                                    {
                                        string objectKey = ObjectKey(planRow.name, planRow.idObjectType);
                                        if (!dateObjects.Value.ContainsKey(objectKey))
                                        {
                                            dateObjects.Value.Add(objectKey, planRow.inner);
                                        }
                                    }
                                }

                                // Получить состав таблицы параметров
                                HashSet<int> knownParams = new HashSet<int>();
                                // Builds the set of parameter ids the server knows. Values whose
                                // parameter is missing from it are dropped below.
                                foreach (DataRow row in serviceClient.GetMetadata().MODES_Params.Select())
                                {
                                    DataAccess.MetadataDataSet.MODES_ParamsRow paramRow = (DataAccess.MetadataDataSet.MODES_ParamsRow)row;
                                    if (!knownParams.Contains(paramRow.id))
                                    {
                                        knownParams.Add(paramRow.id);
                                    }
                                }

                                // 1) Вывгрузка данных миграции
                                if (DataSync != null && DataSync.Count > 0)
                                {
                                    Logger.LogWrite(ELevel.log_info, ETaskType.TS_SYNC, "Выгрузка данных автономной работы");
                                    // Each dataset in DataSync is expected to hold a maket row at
                                    // index 0, and that row's date selects the mapper. The date is
                                    // always present in ObjectsMapper because it was added above.
                                    foreach (MaketListDataSet MainMaket in DataSync)
                                    {
                                        // Мапинг локально к удаленному
                                        Dictionary<string, int> mapper = ObjectsMapper[MainMaket.MODES_Makets[0].dtTarget];
                                        // Becomes true once at least one value survives the
                                        // remapping. Makets with no surviving values are not
                                        // uploaded.
                                        bool ValChangedExist = false;
                                        // Select() returns an array snapshot, so removing rows
                                        // inside the loop is allowed. A value is kept only when
                                        // its local id has a key, that key exists on the server
                                        // for the maket's date, and the parameter is known. For
                                        // example, local id 12 maps to "S1_3", which maps to
                                        // server id 540, so idObject becomes 540.
                                        foreach (DataRow DrValue in MainMaket.MODES_MaketValues.Select())
                                        {
                                            MaketListDataSet.MODES_MaketValuesRow valueRow = (MaketListDataSet.MODES_MaketValuesRow)DrValue;

                                            // Обновление ИД станций в изменениях
                                            string objectKey = null;
                                            int serverInner = -1;
                                            if (ObjectsInner.TryGetValue(valueRow.idObject, out objectKey) && mapper.TryGetValue(objectKey, out serverInner) && knownParams.Contains(valueRow.idParam))
                                            {
                                                ValChangedExist = true;
                                                valueRow.idObject = serverInner;
                                            }
                                            else
                                            {
                                                MainMaket.MODES_MaketValues.RemoveMODES_MaketValuesRow(valueRow);
                                            }
                                        }

                                        // Получить локальные ИД заменить в списке объекты группы
                                        if (ValChangedExist)
                                        {
                                            // Group membership rows follow the same id mapping but
                                            // skip the parameter check. Members with no server
                                            // match are removed.
                                            foreach (DataRow DrObj in MainMaket.MODES_MaketObjects.Select())
                                            {
                                                MaketListDataSet.MODES_MaketObjectsRow objectRow = (MaketListDataSet.MODES_MaketObjectsRow)DrObj;

                                                // Обновление ИД станций в изменениях
                                                string objectKey = null;
                                                int serverInner = -1;
                                                if (ObjectsInner.TryGetValue(objectRow.idObject, out objectKey) && mapper.TryGetValue(objectKey, out serverInner))
                                                {
                                                    objectRow.idObject = serverInner;
                                                }
                                                else
                                                {
                                                    MainMaket.MODES_MaketObjects.RemoveMODES_MaketObjectsRow(objectRow);
                                                }
                                            }

                                            string maketTitle = string.Format("Зона {0}, слой {1}, на дату {2}",
                                                MainMaket.MODES_Makets[0].idArea, MainMaket.MODES_Makets[0].idLayer,
                                                MainMaket.MODES_Makets[0].dtTarget);

                                            // Each maket is uploaded with its own call. A failure
                                            // is only logged, and the loop moves on to the next
                                            // maket.
                                            ResultOperation result = serviceClient.SetMaketOffLine(MainMaket);
                                            Logger.LogWrite(ELevel.log_info, ETaskType.TS_SYNC, result.Completed ? "Выгружен макет: " + maketTitle : String.Format("Ошибка выгрузки макета {0}: {1}", maketTitle, result.CompletedMessage));
                                        }
                                    }
                                }

                                // 2) Выгрузка тек режима
                                if (MaketSync != null && MaketSync.MODES_Makets.Rows.Count > 0)
                                {
                                    // Привести ИД объектов к серверным
                                    foreach (DataRow DrMaket in MaketSync.MODES_Makets.Select())
                                    {
                                        // For each maket, its value and object rows are picked out
                                        // with a maketMrid filter string and remapped with the
                                        // mapper for that maket's target date.
                                        MaketListDataSet.MODES_MaketsRow maketRow = (MaketListDataSet.MODES_MaketsRow)DrMaket;

                                        // Коррекция ИД объектов в таблице значений
                                        foreach (DataRow DrValue in MaketSync.MODES_MaketValues.Select("maketMrid = '" + maketRow.mrid.ToString() + "' "))
                                        {
                                            MaketListDataSet.MODES_MaketValuesRow valueRow = (MaketListDataSet.MODES_MaketValuesRow)DrValue;

                                            // Мапинг локально к удаленному
                                            Dictionary<string, int> mapper = ObjectsMapper[maketRow.dtTarget];

                                            // Обновление ИД станций в изменениях
                                            string objectKey = null;
                                            int serverInner = -1;
                                            // Uses the same keep-or-remove rule as the offline
                                            // makets: a known local key, a server match on that
                                            // date, and a known parameter.
                                            if (ObjectsInner.TryGetValue(valueRow.idObject, out objectKey) && mapper.TryGetValue(objectKey, out serverInner) && knownParams.Contains(valueRow.idParam))
                                            {
                                                valueRow.idObject = serverInner;
                                            }
                                            else
                                            {
                                                MaketSync.MODES_MaketValues.RemoveMODES_MaketValuesRow(valueRow);
                                            }
                                        }

                                        // Коррекция ИД объектов в таблице состава группы
                                        foreach (DataRow DrObj in MaketSync.MODES_MaketObjects.Select("maketMrid = '" + maketRow.mrid.ToString() + "' "))
                                        {
                                            // Мапинг локально к удаленному
                                            Dictionary<string, int> mapper = ObjectsMapper[maketRow.dtTarget];

                                            MaketListDataSet.MODES_MaketObjectsRow objectRow = (MaketListDataSet.MODES_MaketObjectsRow)DrObj;

                                            // Обновление ИД станций в изменениях
                                            string objectKey = null;
                                            int serverInner = -1;
                                            // Membership rows are remapped without the parameter
                                            // check. Rows with no match are removed.
                                            if (ObjectsInner.TryGetValue(objectRow.idObject, out objectKey) && mapper.TryGetValue(objectKey, out serverInner))
                                                objectRow.idObject = serverInner;
                                            else
                                                MaketSync.MODES_MaketObjects.RemoveMODES_MaketObjectsRow(objectRow);
                                        }
                                    }

                                    // Выгрузка на сервер
                                    if (MaketSync.MODES_Makets.Rows.Count > 0)
                                    {
                                        Logger.LogWrite(ELevel.log_info, ETaskType.TS_SYNC, "Выгрузка макетов");
                                        // All makets go up in one call. The maket rows themselves
                                        // are never removed above, so this point is reached
                                        // whenever MaketSync had makets.
                                        ResultOperation result = serviceClient.SetMaket53500(MaketSync);
                                        List<Guid> mrids = new List<Guid>();
                                        List<string> replies = new List<string>();

                                        // Gathers the makets that carry a reply, as two parallel
                                        // lists where the same index refers to the same maket, so
                                        // the answers can be sent in a separate call.
                                        foreach (MaketListDataSet.MODES_MaketsRow maketRow in MaketSync.MODES_Makets.Rows)
                                        {
                                            if (!maketRow.IsMPPMReplyNull())
                                            {
                                                mrids.Add(maketRow.mrid);
                                                replies.Add(maketRow.MPPMReply);
                                            }
                                        }

                                        if (mrids.Count > 0)
                                        {
                                            // Sent only when at least one reply exists, with null
                                            // for the third argument.
                                            serviceClient.SetGateMaketAnswers(mrids.ToArray(), replies.ToArray(), null);
                                        }

                                        Logger.LogWrite(ELevel.log_info, ETaskType.TS_SYNC, result.Completed ? "Макеты выгружены." : "Ошибка выгрузки макетов: " + result.CompletedMessage);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        // Logged but not rethrown, so a failed upload does not block the steps
                        // that follow.
                        Logger.LogWrite(ELevel.log_error, ETaskType.TS_SYNC, "Ошибка выгрузки результатов работы автономного режима: " + Ex.ToString());
                    }

                    // Сервер и пользователь
                    if (!Users.Contains(serviceClient.UserInfoRoles.Login))
                    {
                        Users.Add(serviceClient.UserInfoRoles.Login);
                    }
                    if (!Servers.Contains(ServerName))
                    {
                        Servers.Add(ServerName);
                    }

                    try
                    {
                        // reloadCache is true after an upload was prepared, or when the cache
                        // belongs to a different database. A failed reload is only logged.
                        if (reloadCache)
                        {
                            serviceClient.IApiSynchronize.ReloadLocalCash();
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.LogWrite(ELevel.log_error, ETaskType.TS_SYNC, "Переинициализации кэша: " + exc.ToString());
                    }

                    // As a background thread, the synchronizer does not keep the process alive.
                    // Its argument is a jagged array ordered as users first and servers second,
                    // and Synchronizer must read it in that order.
                    CESyncThread = new Thread(Synchronizer);
                    CESyncThread.IsBackground = true;
                    CESyncThread.Name = "CESyncThread";
                    CESyncThread.Start(new string[][] { Users.ToArray(), Servers.ToArray() });
                    // Set last, so the flag is true only after the thread has been started.
                    synchronizeCache = true;
                }
            }
        }

        /// <summary>
        /// Подготовить список изменений загрузки для информационного сервиса
        /// </summary>
        /// <param name="localCache">Кэш</param>
        /// <param name="MaketSync">Макеты синхронизации</param>
        /// <param name="ObjectsInner">Состав объектов синхронизации</param>
        private void PrepareUpSyncData(ManagerLocalCash localCache, out List<MaketListDataSet> DataSync, out MaketListDataSet MaketSync, out Dictionary<int, string> ObjectsInner,
            out List<Tuple<DateTime, OriginalStorageType, int, DateTime, byte[], byte[]>> OriginalsList)
        {
            Logger.LogWrite(ELevel.log_info, ETaskType.TS_SYNC, "Построение списка синхронизации на сервер");
            // These remain null when there is no offline-start record. The caller treats null as
            // nothing to upload.
            DataSync = null;
            MaketSync = null;

            // Maps each local inner id to its name-and-type key, so the caller can translate it to
            // a server id.
            ObjectsInner = new Dictionary<int, string>(150);
            //// Изменения основного хранилища
            OriginalsList = new ManagerOriginalsArchiveCE(localCache.DatabaseStorage).GetAll();
            
            try
            {
                // Получить журнал старта автономного режима
                DateTime? dtStartAuto = localCache.GetStartOffline();

                // Everything after this check depends on an offline-start record. Without one,
                // only the originals list is returned.
                if (dtStartAuto != null)
                {
                    // Получение макетов после даты начала
                    ManagerMaketList maketListManager = new ManagerMaketList(localCache.DatabaseStorage, ModelType.Local, serviceClient.UserInfoRoles.Login);
                    // All of these managers work on the local cache storage in Local model mode.
                    // Together they feed a second ModesAggregateApi, localApi, that reads local
                    // data.
                    ManagerData dataManager = new ManagerData(localCache.DatabaseStorage, ModelType.Local);
                    ManagerOptionsCe optionsManager = new ManagerOptionsCe(localCache.DatabaseStorage);
                    AdapterOptions optionsAdapter = new AdapterOptions(optionsManager);
                    ManagerEquipmentsCe equipmentsManager = new ManagerEquipmentsCe(localCache.DatabaseStorage, ModelType.Local, serviceClient.UserInfoRoles.Login);

                    ManagerModel modelManager = new ManagerModel(new ManagerMetadataCe(localCache.DatabaseStorage, ModelType.Local), equipmentsManager, dataManager, maketListManager, optionsManager, null, localCache.DatabaseStorage, ModelType.Local);

                    AdapterModules stationModules = new AdapterModules(new ManagerModulesCe(localCache.DatabaseStorage, ModelType.Local, false));
                    AdapterModules equipmentModules = new AdapterModules(new ManagerModulesCe(localCache.DatabaseStorage, ModelType.Local, true));
                    // localApi is built without an SDC adapter.
                    AdapterSdc sdcAdapter = null;

                    // Адаптер для построения состава раздела данных
                    ModesAggregateApi localApi = new ModesAggregateApi(dataManager, modelManager, maketListManager, stationModules, equipmentModules, optionsManager, optionsAdapter, sdcAdapter);

                    // Выставить все как текущий режим
                    var options = new Dictionary<string, string> { { "CurentStation", "-1" } };
                    // Sets the "CurentStation" option to "-1" on localApi before the tree and
                    // refresh calls below use it.
                    localApi.SetSystemOptions(options);

                    // Заполняем ObjectsInner для последующей операции маппинга
                    foreach (EquipmentsDataSet.MODES_ObjectsRow equipmentRow in equipmentsManager.GetEquipments().MODES_Objects)
                    {
                        // Fills ObjectsInner from the local equipment. If an inner id repeats, its
                        // first key is kept.
                        string objectKey = ObjectKey(equipmentRow.name, equipmentRow.idObjectType);
                        if (!ObjectsInner.ContainsKey(equipmentRow.inner))
                            ObjectsInner.Add(equipmentRow.inner, objectKey);
                    }

                    // Получить макеты из локального кэша
                    MaketSync = maketListManager.GetMaketForSync(dtStartAuto.Value);

                    // Идет выгрузка данных на сервер
                    // Деактивировать макеты, не выгружаемые или Передать типовой список на сервера

                    foreach (MaketListDataSet.MODES_MaketsRow maketRow in MaketSync.MODES_Makets)
                    {
                        // SetAdded turns unchanged rows into added rows, so the server treats them
                        // as inserts. DataRow.SetAdded throws if a row is not in the Unchanged
                        // state.
                        maketRow.SetAdded();

                        // Коррекция темы
                        if (maketRow.IscommentNull())
                            maketRow.comment = "АВТ:";
                        else
                            maketRow.comment = "АВТ: " + maketRow.comment;
                    }
                    foreach (var row in MaketSync.MODES_MaketObjects)
                    {
                        row.SetAdded();
                    }
                    foreach (var row in MaketSync.MODES_MaketValues)
                    {
                        row.SetAdded();
                    }

                    DataSync = new List<MaketListDataSet>();
                    // Заполняем данные состояний изменений для точек
                    DbCommand command = localCache.DatabaseStorage.GetSqlStringCommand("select VV.[idLayer] as [idLayer], L.[offset] as [offset], VV.[idObject] as [inner], VV.[dt] as [dt], L.[idArea] as [idArea], L.[idTask] as [idTask], L.[name] as [LrName] from [dbo.MODES_VarValHistory] as VV join [dbo.MODES_Layers] as L on VV.[idLayer] = L.[id] Where VV.dtWrite >=@dtStart ");
                    // The query joins local value history with layers and keeps only rows written
                    // at or after the offline start time, which is passed as a parameter. Each row
                    // gives a layer, offset, object inner id, date, area, task and layer name.
                    localCache.DatabaseStorage.AddInParameter(command, "dtStart", DbType.DateTime, dtStartAuto);
                    DataSet history = localCache.DatabaseStorage.ExecuteDataSet(command);

                    // Получить список объектов с изменениями и формируем суррогатный список дат слоев
                    // Для сортировки найденных по ключу объектов
                    SortedDictionary<string, SyncObjKey> syncKeys = new SortedDictionary<string, SyncObjKey>();
                    // Rows are grouped by SyncObjKey.GetKey. Each new key builds its SyncObjKey
                    // from the first row seen with it. The SortedDictionary orders entries by key
                    // string, and the time-slice reuse below relies on that order.
                    foreach (DataRow historyRow in history.Tables[0].Select())
                    {
                        // Группировка по ключю
                        string key = SyncObjKey.GetKey(historyRow);
                        SyncObjKey syncKey = null;
                        if (!syncKeys.TryGetValue(key, out syncKey))
                        {
                            syncKeys.Add(key, syncKey = new SyncObjKey(historyRow));
                        }

                        // Collects the distinct changed inner ids for each group. The stored value
                        // of 0 is not read in this file.
                        int idInner = (int)historyRow["inner"];
                        if (!syncKey.Objects.ContainsKey(idInner))
                        {
                            syncKey.Objects.Add(idInner, 0);
                        }
                    }

                    // Cохраняем как будто изменения есть и мы создали макет на момент перехода в автоном
                    // Для каждого отобранного идем по жерархии родителей, если родитель станция того же слоя на ту же дату то его пропускаем, иначе добавляем
                    // в список без дублирования
                    IModesTimeSlice timeSlice = null;
                    // A time slice is loaded again only when the area changes, or when the slice
                    // has an end date at or before this entry's date. If DtTo is null, one slice
                    // is reused for every later entry in the same area.
                    foreach (var entry in syncKeys)
                    {
                        if (timeSlice == null || timeSlice.IdArea != entry.Value.idArea || (timeSlice.DtTo != null && timeSlice.DtTo.Value <= entry.Value.dt))
                        {
                            timeSlice = localApi.GetGenObjectsForDay(entry.Value.dt, entry.Value.idArea, false, Modes.WorkModes.Plan, null);
                        }
                        // The slice's date is moved to this entry's date whether or not the slice
                        // was reloaded.
                        timeSlice.Date = entry.Value.dt;

                        // Заполнить объекты через копирование
                        var tree = timeSlice.GenTree.ToArray();

                        // Starting from the roots of the tree, this collects the infrangible
                        // objects that changed themselves or through a descendant. Their flattened
                        // lists are the objects to refresh.
                        List<IGenObject> changedStations = GetChangedStations(null, tree, entry.Value.Objects);
                        List<IGenObject> objectsToSync = new List<IGenObject>();
                        foreach (IGenObject genObj in changedStations)
                        {
                            objectsToSync.AddRange(genObj.GetFlatList());
                        }
                        // Values are refreshed from local data and then reset to the entry's layer
                        // offset as Calculated, before the maket is built from the changed
                        // stations.
                        if (objectsToSync.Count > 0)
                        {
                            // Обновить значения в Mi так как свойства состояния не отображают реальных данных
                            localApi.RefreshGenObjects(objectsToSync, 0, 0, entry.Value.dt);

                            // Зачистить состояния
                            foreach (IGenObject genObj in objectsToSync)
                            {
                                // Each object, including every flattened descendant, is reset to
                                // the layer given by the history row's offset.
                                genObj.ResetValuesToLayer(entry.Value.offset, ValueSource.Calculated);
                            }

                            // Перезаписать
                            StringBuilder stationNames = new StringBuilder();
                            foreach (IGenObject genObj in changedStations)
                            {
                                // The first name gets the leading label and later names are joined
                                // with "; ". For example, A and B give the label followed by "A;
                                // B".
                                stationNames.AppendFormat("{0}{1}", stationNames.Length == 0 ? "Станции: " : "; ", genObj.Description);
                            }

                            // Создать макет слоя слой на эту дату
                            MaketListDataSet maketList = _managerModel53500.CreateMaket(entry.Value.idLayer, entry.Value.idArea, entry.Value.dt, (string.IsNullOrWhiteSpace(localApi.UserInfoRoles.Description) ? localApi.UserInfoRoles.Login : localApi.UserInfoRoles.Description) + " Слой: " +
                                entry.Value.Name, null, stationNames.ToString(), changedStations, true, true, localApi.UserInfoRoles.UserId, ValueSource.Calculated, false);

                            // The maket is built by this instance's _managerModel53500, not by
                            // localApi. Every new maket row gets its received time set to its
                            // creation time and its state set to Edit.
                            foreach (MaketListDataSet.MODES_MaketsRow maketRow in maketList.MODES_Makets)
                            {
                                maketRow.dtReceived = maketRow.dtCreated; // Запрос неизвестно когда получен
                                maketRow.state = (int)MaketState.Edit; // Макет в редакторе
                            }
                            // A maket is added only for groups that have at least one changed
                            // infrangible object.
                            DataSync.Add(maketList);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Logger.LogWrite(ELevel.log_error, ETaskType.TS_SYNC, "Ошибка построения списков данных автономной работы: " + Ex.ToString());
                // Rethrown after logging. The exception passes out through the caller's using
                // block and out of the setter, leaving SynchronizeCache false.
                throw;
            }
            // Logged only when the list was built without an exception.
            Logger.LogWrite(ELevel.log_info, ETaskType.TS_SYNC, "Список построен");
        }

        /// <summary>
        /// Группа измененных объектов
        /// </summary>
        /// <param name="stations"></param>
        /// <param name="genObjects"></param>
        /// <param name="changedInners"></param>
        /// <returns></returns>
        private List<IGenObject> GetChangedStations(List<IGenObject> stations, IEnumerable<IGenObject> genObjects, Dictionary<int, int> changedInners)
        {
            // Recursive calls pass in the same list, so matches from every level of the tree
            // gather into one result.
            if (stations == null) stations = new List<IGenObject>();

            // Есть ли в genObjects состав объектов changedInners
            foreach (IGenObject genObj in genObjects)
            {
                // Инфранезависимые в дальнейшей переборке не нуждаются, есть автоматическое формирования префиксов и правил
                if (genObj.GenObjType.IsInfrangible)
                {
                    // The search stops at infrangible objects: one is added if it or any
                    // descendant changed, and its children are not searched further. Other objects
                    // are never added themselves, only searched through. For example, a region
                    // holding station S, whose unit with inner 42 is in changedInners, returns S.
                    if (HasChanges(genObj, changedInners))
                    {
                        stations.Add(genObj);
                    }
                }
                else
                {
                    GetChangedStations(stations, genObj.Children, changedInners);
                }
            }

            return stations;
        }

        /// <summary>
        /// Есть ли изменения в объекте или его потомках
        /// </summary>
        /// <param name="genObj"></param>
        /// <param name="changedInners"></param>
        /// <returns></returns>
        private bool HasChanges(IGenObject genObj, Dictionary<int, int> changedInners)
        {
            // Depth-first search that returns as soon as the object or any descendant is in the
            // changed set.
            if (changedInners.ContainsKey(genObj.IdInner))
                return true;

            foreach (IGenObject child in genObj.Children)
            {
                if (HasChanges(child, changedInners))
                    return true;
            }

            return false;
        }
        #endregion

        #region Методы для IApiBusinessProcesses

        /// <summary>
        /// 11.06.15 Метод может использоваться в оффлайне
        /// </summary>
        /// <param name="dtFrom">Дата начала</param>
        /// <param name="dtTo">Дата конца</param>
        /// <param name="TargetTask">Целевая задача</param>
        /// <returns>Результат операции</returns>
        public BPStationState[] GetSendAbleProcesses(DateTime dtFrom, DateTime dtTo, ModesTaskType TargetTask)
        {
            // Offline, this returns one state with stage -1 for each day and each controlled
            // station where the user has a role for the target task, without calling the server.
            if (ModesAggregateApiFactory.OfflineWork)
            {
                List<BPStationState> states = new List<BPStationState>();

                // Steps by adding one day in local time and converting back, so each step follows
                // local calendar days. Both ends are included. If dtFrom is after dtTo, the result
                // is empty.
                for (DateTime dt = dtFrom; dt <= dtTo; dt = TimeConverter.LocalHqToSystemEx(TimeConverter.SystemToLocalHqEx(dt).AddDays(1)))
                {
                    foreach (int inner in UserInfoRoles.ControlledStations)
                    {
                        if (UserInfoRoles.IsRoles(inner, TargetTask))
                            states.Add(new BPStationState(inner, -1, dt));
                    }
                }


                return states.ToArray();
            }

            // Online, the query goes to the server unchanged.
            return serviceClient.GetSendAbleProcesses(dtFrom, dtTo, TargetTask);
        }

        /// <summary>
        /// 11.06.15 может использоваться на автономе
        /// </summary>
        /// <param name="DtTarget"></param>
        /// <param name="idInner"></param>
        /// <returns></returns>
        public ResultOperation DeleteMaket(DateTime DtTarget, int idInner)
        {
            // Offline, this reports success with a marker message and calls nothing. Nothing is
            // deleted by this method.
            if (ModesAggregateApiFactory.OfflineWork)
            {
                return new ResultOperation { Completed = true, CompletedMessage = "авт" };
            }
            return serviceClient.DeleteMaket(DtTarget, idInner);
        }

        /// <summary>
        /// 11.06.15 может использоваться на автономе
        /// </summary>
        /// <param name="IdBP"></param>
        /// <returns></returns>
        public ResultOperation StopBP(int IdBP)
        {
            // Offline, the stop is reported as done without calling the server.
            if (ModesAggregateApiFactory.OfflineWork)
            {
                return new ResultOperation { Completed = true, CompletedMessage = "авт" };
            }
            return serviceClient.StopBP(IdBP);
        }

        /// <summary>
        /// 11.06.15 может использоваться на автономе
        /// </summary>
        /// <param name="inner"></param>
        /// <param name="dt"></param>
        /// <param name="Forced"></param>
        /// <returns></returns>
        public ResultOperation UnBlockBProcess(int? inner, DateTime dt, bool Forced = false)
        {
            // Offline, the unblock is reported as done without calling the server. Forced is
            // passed through only when online.
            if (ModesAggregateApiFactory.OfflineWork)
            {
                return new ResultOperation { Completed = true, CompletedMessage = "авт" };
            }
            return serviceClient.UnBlockBProcess(inner, dt, Forced);
        }

        /// <summary>
        /// 11.06.15 может использоваться на автономе
        /// </summary>
        /// <param name="inner"></param>
        /// <param name="dt"></param>
        /// <param name="idTask"></param>
        /// <returns></returns>
        public ResultOperation BlockBProcess(int inner, DateTime dt, int? idTask)
        {
            // Offline, the block is reported as done without calling the server.
            if (ModesAggregateApiFactory.OfflineWork)
            {
                return new ResultOperation { Completed = true, CompletedMessage = "авт" };
            }
            return serviceClient.BlockBProcess(inner, dt, idTask);
        }

        /// <summary>
        /// Получить модель бизнес процессов
        /// </summary>
        public List<BusinessProcess> GetModel()
        {
            // Offline, an empty model is returned, so callers see no business processes.
            if (ModesAggregateApiFactory.OfflineWork)
            {
                return new List<BusinessProcess>();
            }
            return serviceClient.GetModel();
        }

        /// <summary>
        /// Сохранить изменения в модели (Основной режим)
        /// </summary>
        public ResultOperation SetModel(List<BusinessProcess> BPs)
        {
            if (ModesAggregateApiFactory.OfflineWork)
            {
                return new ResultOperation { Completed = true, CompletedMessage = "авт" };
            }
            // Only changed processes are sent. Where is lazy, so IsChanged is evaluated once by
            // Count() and again by ToList(). If nothing changed, the result is success with no
            // message and no server call.
            var changed = BPs.Where(process => process.IsChanged());
            if (changed.Count() == 0)
                return new ResultOperation { Completed = true };
            return serviceClient.SetModel(changed.ToList());
        }

        /// <summary>
        /// Сохранить результаты уточнения содержимого бизнес процесса
        /// </summary>
        /// <param name="BPr"></param>
        /// <returns></returns>
        public ResultOperation SetBPContent(BPRefine[] BPr)
        {
            if (ModesAggregateApiFactory.OfflineWork)
            {
                return new ResultOperation { Completed = true, CompletedMessage = "авт" };
            }

            // An empty array returns success without a server call.
            if (BPr.Length == 0)
                return new ResultOperation { Completed = true };

            return serviceClient.SetBPContent(BPr);
        }

        /// <summary>
        /// Offline, this returns an empty list. Online, it returns the server's user-specific
        /// model.
        /// </summary>
        public List<BusinessProcess> GetModelByUser()
        {
            if (ModesAggregateApiFactory.OfflineWork)
            {
                return new List<BusinessProcess>();
            }
            return serviceClient.GetModelByUser();
        }

        /// <summary>
        /// Offline, this returns an empty list, so no process appears active.
        /// </summary>
        public List<BPStationState> GetActiveBusinessProcess(DateTime dtStart, DateTime dtEnd)
        {
            if (ModesAggregateApiFactory.OfflineWork)
            {
                return new List<BPStationState>();
            }
            return serviceClient.GetActiveBusinessProcess(dtStart, dtEnd);
        }

        public BPStationState GetBPStationStage(int idInner, DateTime dt)
        {
            if (ModesAggregateApiFactory.OfflineWork)
            {
                // Offline, this returns null instead of a state, and callers must handle null.
                return null;
            }
            return serviceClient.GetBPStationStage(idInner, dt);
        }

        /// <summary>
        /// Offline, the stage change is reported as done without calling the server. Mrid, comment
        /// and idPH are used only online.
        /// </summary>
        public ResultOperation SetBPStationStage(int idInner, int idStage, DateTime dt, Guid? Mrid, string comment, int idPH)
        {
            if (ModesAggregateApiFactory.OfflineWork)
            {
                return new ResultOperation { Completed = true, CompletedMessage = "авт" };
            }
            return serviceClient.SetBPStationStage(idInner, idStage, dt, Mrid, comment, idPH);
        }

        /// <summary>
        /// Offline, the deletion is reported as done without calling the server.
        /// </summary>
        public ResultOperation DeleteBPByDay(int idInner, DateTime dt)
        {
            if (ModesAggregateApiFactory.OfflineWork)
            {
                return new ResultOperation { Completed = true, CompletedMessage = "авт" };
            }
            return serviceClient.DeleteBPByDay(idInner, dt);
        }
        #endregion
    }
}
