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
        /// <param name="Name">Имя объекта</param>
        /// <param name="Type">Тип объекта</param>
        /// <returns></returns>
        private string ObjectKey(string Name, int Type)
        {
            return String.Format("{0}_{1}", Name, Type.ToString());
        }

        #region Синхронизация локального хранилища
        /// <summary>
        /// Синхронизация завершена
        /// </summary>
        public bool SynchronizeCache
        {
            get { return synchronizeCache; }
            set
            {
                if (!synchronizeCache && value && !ModesAggregateApiFactory.OfflineWork)
                {
                    List<MaketListDataSet> DataSync = null;
                    MaketListDataSet MaketSync = null;
                    Dictionary<int, string> ObjectsInner = null;

                    List<string> Users = new List<string>();
                    List<string> Servers = new List<string>();
                    List<Tuple<DateTime, OriginalStorageType, int, DateTime, byte[], byte[]>> OriginalsList = null;

                    bool NotNeedSL = false;

                    using (ManagerLocalCash Sync = new ManagerLocalCash())
                    {
                        /// Список пользователей для рассылки
                        string MyUid = Sync.GetSqlUid();
                        // Only a cache created by the same SQL database as the logged-in user's is
                        // uploaded. On a mismatch nothing is uploaded, but NotNeedSL is still set
                        // so the local cache gets reloaded from the server.
                        if (string.Equals(MyUid, serviceClient.UserInfoRoles.SqlDataBaseUID.ToString().ToLower()))
                        {
                            Servers.AddRange(Sync.GetConnectionEndPoins());
                            Users.AddRange(Sync.GetUsers().Keys);
                            // Получить журнал старта автономного режима
                            DateTime? dtStartAuto = Sync.GetStartOffline();

                            // Upload data is prepared only when an offline-start record exists.
                            // Without it, lists stay null, NotNeedSL stays false and the cache is
                            // not reloaded.
                            if (dtStartAuto != null)
                            {
                                PrepareUpSyncData(Sync, out DataSync, out MaketSync, out ObjectsInner, out OriginalsList);
                                NotNeedSL = true;
                            }
                        }
                        else
                        {
                            NotNeedSL = true;
                        }
                    }
                    // The local cache manager has been disposed by this point. Prepared datasets
                    // can be large, so a collection is forced before the network uploads.
                    GC.Collect();

                    try
                    {
                        // Выгрузка хранилища имеет приоритет
                        if (OriginalsList != null && OriginalsList.Count > 0)
                        {
                            foreach (var O in OriginalsList)
                            {
                                // Each original is tagged with the "AВТ" prefix plus the user's
                                // description, falling back to the login when the description is
                                // blank.
                                serviceClient.SaveOriginal(O.Item1, (int)O.Item2, O.Item3, O.Item4, O.Item5, O.Item6,
                                    string.Format("AВТ: {0}", (string.IsNullOrWhiteSpace(UserInfoRoles.Description) ? UserInfoRoles.Login : UserInfoRoles.Description)));
                            }
                        }

                        // Layouts and values are uploaded only for a user with at least one
                        // controlled station. Otherwise the prepared layouts are dropped silently.
                        if (UserInfoRoles.ControlledStations != null && UserInfoRoles.ControlledStations.Count > 0)
                        {
                            if ((MaketSync != null && MaketSync.MODES_Makets.Rows.Count > 0) || (DataSync != null && DataSync.Count > 0))
                            {
                                // Состав объектов по дате для выбранных сположений
                                Dictionary<DateTime, Dictionary<string, int>> ObjectsMapper = new Dictionary<DateTime, Dictionary<string, int>>(150);

                                // Füllen zuerst von ObjectsMapper
                                if (DataSync != null && DataSync.Count > 0)
                                {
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
                                foreach (KeyValuePair<DateTime, Dictionary<string, int>> De in ObjectsMapper)
                                {
                                    foreach (DataAccess.EquipmentsDataSet.MODES_ObjectsRow EqRowW in serviceClient.GetEquipmentsByDay(De.Key, Modes.WorkModes.AutoGraph).MODES_Objects)
                                    {
                                        // Objects are matched by name and type, not by id, because
                                        // local and server ids differ. Two server objects with the
                                        // same name and type on one date collapse to the first.
                                        string uID = ObjectKey(EqRowW.name, EqRowW.idObjectType);
                                        if (!De.Value.ContainsKey(uID))
                                        {
                                            De.Value.Add(uID, EqRowW.inner);
                                        }
                                    }
                                    foreach (DataAccess.EquipmentsDataSet.MODES_ObjectsRow EqRowD in serviceClient.GetEquipmentsByDay(De.Key, Modes.WorkModes.Plan).MODES_Objects)
                                    {
                                        string uID = ObjectKey(EqRowD.name, EqRowD.idObjectType);
                                        if (!De.Value.ContainsKey(uID))
                                        {
                                            De.Value.Add(uID, EqRowD.inner);
                                        }
                                    }
                                }

                                // Получить состав таблицы параметров
                                HashSet<int> Ph = new HashSet<int>();
                                foreach (DataRow Dr in serviceClient.GetMetadata().MODES_Params.Select())
                                {
                                    DataAccess.MetadataDataSet.MODES_ParamsRow Prm = (DataAccess.MetadataDataSet.MODES_ParamsRow)Dr;
                                    if (!Ph.Contains(Prm.id))
                                    {
                                        Ph.Add(Prm.id);
                                    }
                                }

                                // 1) Вывгрузка данных миграции
                                if (DataSync != null && DataSync.Count > 0)
                                {
                                    Logger.LogWrite(ELevel.log_info, ETaskType.TS_SYNC, "Выгрузка данных автономной работы");
                                    foreach (MaketListDataSet MainMaket in DataSync)
                                    {
                                        // Мапинг локально к удаленному
                                        Dictionary<string, int> Maper = ObjectsMapper[MainMaket.MODES_Makets[0].dtTarget];
                                        bool ValChangedExist = false;
                                        foreach (DataRow DrValue in MainMaket.MODES_MaketValues.Select())
                                        {
                                            MaketListDataSet.MODES_MaketValuesRow MrV = (MaketListDataSet.MODES_MaketValuesRow)DrValue;

                                            // Обновление ИД станций в изменениях
                                            string uIDv = null;
                                            int iw = -1;
                                            // A value is kept only if its local object has a key,
                                            // that key exists on the server for the date, and the
                                            // parameter is known. Anything else is removed so no
                                            // local id reaches the server.
                                            if (ObjectsInner.TryGetValue(MrV.idObject, out uIDv) && Maper.TryGetValue(uIDv, out iw) && Ph.Contains(MrV.idParam))
                                            {
                                                ValChangedExist = true;
                                                MrV.idObject = iw;
                                            }
                                            else
                                            {
                                                MainMaket.MODES_MaketValues.RemoveMODES_MaketValuesRow(MrV);
                                            }
                                        }

                                        // Получить локальные ИД заменить в списке объекты группы
                                        if (ValChangedExist)
                                        {
                                            foreach (DataRow DrObj in MainMaket.MODES_MaketObjects.Select())
                                            {
                                                MaketListDataSet.MODES_MaketObjectsRow ObjRw = (MaketListDataSet.MODES_MaketObjectsRow)DrObj;

                                                // Обновление ИД станций в изменениях
                                                string uIDv = null;
                                                int iw = -1;
                                                // Group members with no server counterpart are
                                                // removed. Values that stay always point to mapped
                                                // objects.
                                                if (ObjectsInner.TryGetValue(ObjRw.idObject, out uIDv) && Maper.TryGetValue(uIDv, out iw))
                                                {
                                                    ObjRw.idObject = iw;
                                                }
                                                else
                                                {
                                                    MainMaket.MODES_MaketObjects.RemoveMODES_MaketObjectsRow(ObjRw);
                                                }
                                            }

                                            string Str = string.Format("Зона {0}, слой {1}, на дату {2}",
                                                MainMaket.MODES_Makets[0].idArea, MainMaket.MODES_Makets[0].idLayer,
                                                MainMaket.MODES_Makets[0].dtTarget);

                                            // Upload failures are logged per layout and do not
                                            // stop the remaining layouts.
                                            ResultOperation Ro = serviceClient.SetMaketOffLine(MainMaket);
                                            Logger.LogWrite(ELevel.log_info, ETaskType.TS_SYNC, Ro.Completed ? "Выгружен макет: " + Str : String.Format("Ошибка выгрузки макета {0}: {1}", Str, Ro.CompletedMessage));
                                        }
                                    }
                                }

                                // 2) Выгрузка тек режима
                                if (MaketSync != null && MaketSync.MODES_Makets.Rows.Count > 0)
                                {
                                    // Привести ИД объектов к серверным
                                    foreach (DataRow DrMaket in MaketSync.MODES_Makets.Select())
                                    {
                                        MaketListDataSet.MODES_MaketsRow Mrw = (MaketListDataSet.MODES_MaketsRow)DrMaket;

                                        // Коррекция ИД объектов в таблице значений
                                        foreach (DataRow DrValue in MaketSync.MODES_MaketValues.Select("maketMrid = '" + Mrw.mrid.ToString() + "' "))
                                        {
                                            MaketListDataSet.MODES_MaketValuesRow MrV = (MaketListDataSet.MODES_MaketValuesRow)DrValue;

                                            // Мапинг локально к удаленному
                                            Dictionary<string, int> Maper = ObjectsMapper[Mrw.dtTarget];

                                            // Обновление ИД станций в изменениях
                                            string uIDv = null;
                                            int iw = -1;
                                            if (ObjectsInner.TryGetValue(MrV.idObject, out uIDv) && Maper.TryGetValue(uIDv, out iw) && Ph.Contains(MrV.idParam))
                                            {
                                                MrV.idObject = iw;
                                            }
                                            else
                                            {
                                                MaketSync.MODES_MaketValues.RemoveMODES_MaketValuesRow(MrV);
                                            }
                                        }

                                        // Коррекция ИД объектов в таблице состава группы
                                        foreach (DataRow DrObj in MaketSync.MODES_MaketObjects.Select("maketMrid = '" + Mrw.mrid.ToString() + "' "))
                                        {
                                            // Мапинг локально к удаленному
                                            Dictionary<string, int> Maper = ObjectsMapper[Mrw.dtTarget];

                                            MaketListDataSet.MODES_MaketObjectsRow ObjRw = (MaketListDataSet.MODES_MaketObjectsRow)DrObj;

                                            // Обновление ИД станций в изменениях
                                            string uIDv = null;
                                            int iw = -1;
                                            if (ObjectsInner.TryGetValue(ObjRw.idObject, out uIDv) && Maper.TryGetValue(uIDv, out iw))
                                                ObjRw.idObject = iw;
                                            else
                                                MaketSync.MODES_MaketObjects.RemoveMODES_MaketObjectsRow(ObjRw);
                                        }
                                    }

                                    // Выгрузка на сервер
                                    if (MaketSync.MODES_Makets.Rows.Count > 0)
                                    {
                                        Logger.LogWrite(ELevel.log_info, ETaskType.TS_SYNC, "Выгрузка макетов");
                                        // The whole current-mode dataset is sent in one call, so
                                        // one failure covers every layout.
                                        ResultOperation Ro = serviceClient.SetMaket53500(MaketSync);
                                        List<Guid> mrids = new List<Guid>();
                                        List<string> reply = new List<string>();

                                        foreach (MaketListDataSet.MODES_MaketsRow root in MaketSync.MODES_Makets.Rows)
                                        {
                                            // Gate replies stored locally on a layout are
                                            // forwarded separately after the upload, as parallel
                                            // arrays of mrid and reply text.
                                            if (!root.IsMPPMReplyNull())
                                            {
                                                mrids.Add(root.mrid);
                                                reply.Add(root.MPPMReply);
                                            }
                                        }

                                        if (mrids.Count > 0)
                                        {
                                            // This is sent even when SetMaket53500 reports
                                            // failure; the result is not checked first.
                                            serviceClient.SetGateMaketAnswers(mrids.ToArray(), reply.ToArray(), null);
                                        }

                                        Logger.LogWrite(ELevel.log_info, ETaskType.TS_SYNC, Ro.Completed ? "Макеты выгружены." : "Ошибка выгрузки макетов: " + Ro.CompletedMessage);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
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
                        // The cache is reloaded only after a user mismatch or after offline data
                        // was prepared, so the server state replaces local edits.
                        if (NotNeedSL)
                        {
                            serviceClient.IApiSynchronize.ReloadLocalCash();
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.LogWrite(ELevel.log_error, ETaskType.TS_SYNC, "Переинициализации кэша: " + exc.ToString());
                    }

                    // Background thread, so it does not keep the process alive. It receives two
                    // arrays in order: users first, then servers.
                    CESyncThread = new Thread(Synchronizer);
                    CESyncThread.IsBackground = true;
                    CESyncThread.Name = "CESyncThread";
                    CESyncThread.Start(new string[][] { Users.ToArray(), Servers.ToArray() });
                    // The flag is set only at the end of the block. An exception from thread
                    // creation leaves it false, so a later set to true runs the whole upload
                    // again.
                    synchronizeCache = true;
                }
            }
        }

        /// <summary>
        /// Подготовить список изменений загрузки для информационного сервиса
        /// </summary>
        /// <param name="Sync">Кэш</param>
        /// <param name="MaketSync">Макеты синхронизации</param>
        /// <param name="ObjectsInner">Состав объектов синхронизации</param>
        private void PrepareUpSyncData(ManagerLocalCash Sync, out List<MaketListDataSet> DataSync, out MaketListDataSet MaketSync, out Dictionary<int, string> ObjectsInner,
            out List<Tuple<DateTime, OriginalStorageType, int, DateTime, byte[], byte[]>> OriginalsList)
        {
            Logger.LogWrite(ELevel.log_info, ETaskType.TS_SYNC, "Построение списка синхронизации на сервер");
            DataSync = null;
            MaketSync = null;

            ObjectsInner = new Dictionary<int, string>(150);
            //// Изменения основного хранилища
            OriginalsList = new ManagerOriginalsArchiveCE(Sync.DatabaseStorage).GetAll();
            
            try
            {
                // Получить журнал старта автономного режима
                DateTime? dtStartAuto = Sync.GetStartOffline();

                if (dtStartAuto != null)
                {
                    // Получение макетов после даты начала
                    ManagerMaketList MM = new ManagerMaketList(Sync.DatabaseStorage, ModelType.Local, serviceClient.UserInfoRoles.Login);
                    ManagerData MD = new ManagerData(Sync.DatabaseStorage, ModelType.Local);
                    ManagerOptionsCe MO = new ManagerOptionsCe(Sync.DatabaseStorage);
                    AdapterOptions AO = new AdapterOptions(MO);
                    ManagerEquipmentsCe MQ = new ManagerEquipmentsCe(Sync.DatabaseStorage, ModelType.Local, serviceClient.UserInfoRoles.Login);

                    ManagerModel MMClient = new ManagerModel(new ManagerMetadataCe(Sync.DatabaseStorage, ModelType.Local), MQ, MD, MM, MO, null, Sync.DatabaseStorage, ModelType.Local);

                    AdapterModules StationM = new AdapterModules(new ManagerModulesCe(Sync.DatabaseStorage, ModelType.Local, false));
                    AdapterModules EquipM = new AdapterModules(new ManagerModulesCe(Sync.DatabaseStorage, ModelType.Local, true));
                    AdapterSdc MSyp = null;

                    // Адаптер для построения состава раздела данных
                    ModesAggregateApi Api = new ModesAggregateApi(MD, MMClient, MM, StationM, EquipM, MO, AO, MSyp);

                    // Выставить все как текущий режим
                    var opt = new Dictionary<string, string> { { "CurentStation", "-1" } };
                    Api.SetSystemOptions(opt);

                    // Заполняем ObjectsInner для последующей операции маппинга
                    foreach (EquipmentsDataSet.MODES_ObjectsRow EqRow in MQ.GetEquipments().MODES_Objects)
                    {
                        string uID = ObjectKey(EqRow.name, EqRow.idObjectType);
                        if (!ObjectsInner.ContainsKey(EqRow.inner))
                            ObjectsInner.Add(EqRow.inner, uID);
                    }

                    // Получить макеты из локального кэша
                    MaketSync = MM.GetMaketForSync(dtStartAuto.Value);

                    // Идет выгрузка данных на сервер
                    // Деактивировать макеты, не выгружаемые или Передать типовой список на сервера

                    foreach (MaketListDataSet.MODES_MaketsRow RMain in MaketSync.MODES_Makets)
                    {
                        // Rows are marked Added so the server inserts them as new records rather
                        // than treating them as unchanged.
                        RMain.SetAdded();

                        // Коррекция темы
                        if (RMain.IscommentNull())
                            RMain.comment = "АВТ:";
                        else
                            RMain.comment = "АВТ: " + RMain.comment;
                    }
                    foreach (var RTab in MaketSync.MODES_MaketObjects)
                    {
                        RTab.SetAdded();
                    }
                    foreach (var RTab in MaketSync.MODES_MaketValues)
                    {
                        RTab.SetAdded();
                    }

                    DataSync = new List<MaketListDataSet>();
                    // Заполняем данные состояний изменений для точек
                    DbCommand Cmd = Sync.DatabaseStorage.GetSqlStringCommand("select VV.[idLayer] as [idLayer], L.[offset] as [offset], VV.[idObject] as [inner], VV.[dt] as [dt], L.[idArea] as [idArea], L.[idTask] as [idTask], L.[name] as [LrName] from [dbo.MODES_VarValHistory] as VV join [dbo.MODES_Layers] as L on VV.[idLayer] = L.[id] Where VV.dtWrite >=@dtStart ");
                    Sync.DatabaseStorage.AddInParameter(Cmd, "dtStart", DbType.DateTime, dtStartAuto);
                    DataSet Ds = Sync.DatabaseStorage.ExecuteDataSet(Cmd);

                    // Получить список объектов с изменениями и формируем суррогатный список дат слоев
                    // Для сортировки найденных по ключу объектов
                    SortedDictionary<string, SyncObjKey> Objects = new SortedDictionary<string, SyncObjKey>();
                    foreach (DataRow Dr in Ds.Tables[0].Select())
                    {
                        // Группировка по ключю
                        string Key = SyncObjKey.GetKey(Dr);
                        SyncObjKey FirstO = null;
                        if (!Objects.TryGetValue(Key, out FirstO))
                        {
                            Objects.Add(Key, FirstO = new SyncObjKey(Dr));
                        }

                        int idInner = (int)Dr["inner"];
                        // Only membership of changed inner ids matters. The dictionary value is
                        // always 0.
                        if (!FirstO.Objects.ContainsKey(idInner))
                        {
                            FirstO.Objects.Add(idInner, 0);
                        }
                    }

                    // Cохраняем как будто изменения есть и мы создали макет на момент перехода в автоном
                    // Для каждого отобранного идем по жерархии родителей, если родитель станция того же слоя на ту же дату то его пропускаем, иначе добавляем
                    // в список без дублирования
                    IModesTimeSlice CurTS = null;
                    foreach (var r in Objects)
                    {
                        // The cached time slice is reused while the area matches and the date is
                        // before DtTo. A null DtTo means it never expires by date.
                        if (CurTS == null || CurTS.IdArea != r.Value.idArea || (CurTS.DtTo != null && CurTS.DtTo.Value <= r.Value.dt))
                        {
                            CurTS = Api.GetGenObjectsForDay(r.Value.dt, r.Value.idArea, false, Modes.WorkModes.Plan, null);
                        }
                        // Date is reassigned even on reuse, so the slice follows the current key's
                        // date.
                        CurTS.Date = r.Value.dt;

                        // Заполнить объекты через копирование
                        var tree = CurTS.GenTree.ToArray();

                        // These are the top-level indivisible objects containing at least one
                        // changed object. Their flat lists contain every descendant that is
                        // uploaded.
                        List<IGenObject> ChStations = GetChStations(null, tree, r.Value.Objects);
                        List<IGenObject> List2Sync = new List<IGenObject>();
                        foreach (IGenObject IGO in ChStations)
                        {
                            List2Sync.AddRange(IGO.GetFlatList());
                        }
                        if (List2Sync.Count > 0)
                        {
                            // Обновить значения в Mi так как свойства состояния не отображают реальных данных
                            Api.RefreshGenObjects(List2Sync, 0, 0, r.Value.dt);

                            // Зачистить состояния
                            foreach (IGenObject IGO in List2Sync)
                            {
                                // Values are reset to the layer's offset with source Calculated,
                                // so the layout carries the stored layer values.
                                IGO.ResetValuesToLayer(r.Value.offset, ValueSource.Calculated);
                            }

                            // Перезаписать
                            StringBuilder StBRem = new StringBuilder();
                            foreach (IGenObject IGO in ChStations)
                            {
                                StBRem.AppendFormat("{0}{1}", StBRem.Length == 0 ? "Станции: " : "; ", IGO.Description);
                            }

                            // Создать макет слоя слой на эту дату
                            MaketListDataSet MLD = _managerModel53500.CreateMaket(r.Value.idLayer, r.Value.idArea, r.Value.dt, (string.IsNullOrWhiteSpace(Api.UserInfoRoles.Description) ? Api.UserInfoRoles.Login : Api.UserInfoRoles.Description) + " Слой: " +
                                r.Value.Name, null, StBRem.ToString(), ChStations, true, true, Api.UserInfoRoles.UserId, ValueSource.Calculated, false);

                            foreach (MaketListDataSet.MODES_MaketsRow rm in MLD.MODES_Makets)
                            {
                                // Receive time is unknown, so it is taken as the creation time.
                                rm.dtReceived = rm.dtCreated; // Запрос неизвестно когда получен
                                rm.state = (int)MaketState.Edit; // Макет в редакторе
                            }
                            DataSync.Add(MLD);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Logger.LogWrite(ELevel.log_error, ETaskType.TS_SYNC, "Ошибка построения списков данных автономной работы: " + Ex.ToString());
                throw;
            }
            Logger.LogWrite(ELevel.log_info, ETaskType.TS_SYNC, "Список построен");
        }

        /// <summary>
        /// Группа измененных объектов
        /// </summary>
        /// <param name="OutList"></param>
        /// <param name="IGO"></param>
        /// <param name="Objects"></param>
        /// <returns></returns>
        private List<IGenObject> GetChStations(List<IGenObject> OutList, IEnumerable<IGenObject> IGO, Dictionary<int, int> Objects)
        {
            // The first call passes null; recursion passes the same list so all results gather in
            // one place.
            if (OutList == null) OutList = new List<IGenObject>();

            // Есть ли в IGO состав объектов Objects
            foreach (IGenObject vIGO in IGO)
            {
                // Инфранезависимые в дальнейшей переборке не нуждаются, есть автоматическое формирования префиксов и правил
                if (vIGO.GenObjType.IsInfrangible)
                {
                    if (HasChanges(vIGO, Objects))
                    {
                        OutList.Add(vIGO);
                    }
                }
                else
                {
                    // Other objects are only containers. The search descends until indivisible
                    // objects are reached, and changed objects outside any such object are never
                    // collected.
                    GetChStations(OutList, vIGO.Children, Objects);
                }
            }

            return OutList;
        }

        /// <summary>
        /// Есть ли изменения в объекте или его потомках
        /// </summary>
        /// <param name="IGO"></param>
        /// <param name="Objects"></param>
        /// <returns></returns>
        private bool HasChanges(IGenObject IGO, Dictionary<int, int> Objects)
        {
            // Depth-first search that returns on the first match. It never returns true on a
            // subtree with no changed inner id.
            if (Objects.ContainsKey(IGO.IdInner))
                return true;

            foreach (IGenObject vIGO in IGO.Children)
            {
                if (HasChanges(vIGO, Objects))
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
            if (ModesAggregateApiFactory.OfflineWork)
            {
                List<BPStationState> Sb = new List<BPStationState>();

                // Steps one day in headquarters local time, converting back to system time, so day
                // boundaries follow local calendar days. dtTo is inclusive.
                for (DateTime dt = dtFrom; dt <= dtTo; dt = TimeConverter.LocalHqToSystemEx(TimeConverter.SystemToLocalHqEx(dt).AddDays(1)))
                {
                    foreach (int inner in UserInfoRoles.ControlledStations)
                    {
                        // Offline, every controlled station with the target-task role is reported
                        // as sendable each day, with stage -1.
                        if (UserInfoRoles.IsRoles(inner, TargetTask))
                            Sb.Add(new BPStationState(inner, -1, dt));
                    }
                }


                return Sb.ToArray();
            }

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
            if (ModesAggregateApiFactory.OfflineWork)
            {
                // Offline, the server call is skipped and success is reported, with "авт" as the
                // message.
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
            // Only changed processes are sent, and with none changed the server is not called. A
            // null BPs throws here.
            var v = BPs.Where(R => R.IsChanged());
            if (v.Count() == 0)
                return new ResultOperation { Completed = true };
            return serviceClient.SetModel(v.ToList());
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

            // An empty array returns success without a server call. A null array throws here.
            if (BPr.Length == 0)
                return new ResultOperation { Completed = true };

            return serviceClient.SetBPContent(BPr);
        }

        public List<BusinessProcess> GetModelByUser()
        {
            if (ModesAggregateApiFactory.OfflineWork)
            {
                return new List<BusinessProcess>();
            }
            return serviceClient.GetModelByUser();
        }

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
                // Offline this returns null, so callers must handle a missing stage.
                return null;
            }
            return serviceClient.GetBPStationStage(idInner, dt);
        }

        public ResultOperation SetBPStationStage(int idInner, int idStage, DateTime dt, Guid? Mrid, string comment, int idPH)
        {
            if (ModesAggregateApiFactory.OfflineWork)
            {
                return new ResultOperation { Completed = true, CompletedMessage = "авт" };
            }
            return serviceClient.SetBPStationStage(idInner, idStage, dt, Mrid, comment, idPH);
        }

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
