/*
 * Implements the gateway, storage and 53500 layout operations of the aggregate API. Most methods
 * switch on ModesAggregateApiFactory.OfflineWork: when it is false the call is forwarded to the
 * service client, and when it is true the work is done locally through the manager and adapter
 * fields. Local paths that change data then publish a notification, either through GenerateEvent
 * or by passing an MEventMaket to _serviceClient_OnServiceEvent with a null sender, so listeners
 * receive the kind of event the service would raise. SaveOriginal routes by the numeric value of
 * the storage type into plan import, layout import with a background auto-accept, or plain
 * storage. Failures are mostly reported through the returned ResultOperation, but SetMaket53500
 * turns a failed save into an exception.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Text;
using Modes.DataAccess;
using System.Linq;
using System.Xml;
using System.ComponentModel;
using Modes.Common;
using System.Security.Cryptography.X509Certificates;
using Modes.NetAccess;
using System.Security.Permissions;
using System.Data.Common;
#endregion

namespace Modes.BusinessLogic
{
    public partial class ModesAggregateApi : uInterface, IAggregateApi, IApiGateConnect, Api.IApiMaket53500, Api.IApiMaketOffLine, IApiPlan, Api.IApiSchedule, Api.IApiSecurity, Api.IApiZVK, IApiBusinessProcesses
    {
        #region IApiLowLevel Members

        #region SO
        /// <summary>
        /// Packs both XML documents, then either forwards them to the service or, offline, imports
        /// them locally according to the numeric storage type and raises events for the imported
        /// data.
        /// </summary>
        public ResultOperation SaveOriginal(DateTime DtTarget, OriginalStorageType Type, Int32 IdGate, DateTime dt, XmlDocument data, XmlDocument soResponse, String sender)
        {
            byte[] packedData, packedResponse;
            ResultOperation result;
            // The XML text is encoded as UTF-16 (Encoding.Unicode) before GZip compression, and
            // the same encoding must be used when unpacking. A null document stays null rather
            // than becoming an empty payload.
            packedData = (data == null) ? null : GZipCompressor.Compress(Encoding.Unicode.GetBytes(data.OuterXml));
            packedResponse = (soResponse == null) ? null : GZipCompressor.Compress(Encoding.Unicode.GetBytes(soResponse.OuterXml));

            // Online, the already packed payloads and the integer value of the type are sent as
            // they are, so the rejection check and local import below run only offline.
            if (ModesAggregateApiFactory.OfflineWork == false)
                return this.serviceClient.SaveOriginal(DtTarget, (int)Type, IdGate, dt, packedData, packedResponse, sender);
            try
            {

                // Only plan-graph acceptance responses are unpacked again and searched for a fixed
                // rejection phrase, which is logged as a warning. Any exception here is swallowed
                // so that this diagnostic can never stop the save that follows.
                if (Type == OriginalStorageType.PlanGraphAccept && packedResponse != null)
                {
                    var responseText = Encoding.Unicode.GetString(GZipCompressor.Decompress(packedResponse));
                    if (responseText.Contains("Полученные данные не удовлетворяют заданным правилам"))
                    {
                        Modes.Logger.LogWrite(ELevel.Warning, ETaskType.LogClient, "Выявлен факт отклонения макета на шлюзе СО.");

                    }
                }
            }
            catch { }
            try
            {
                // The type's integer value picks the import path: for example 7 goes to plan
                // import, 101 to layout import, and 50 (outside both ranges) to plain storage
                // through the adapter.
                if ((int)Type >= 0 && (int)Type <= 24)
                {
                    // pType is filled by importPBR through ref and is later copied into every
                    // plan-received event.
                    Modes.PlanType pType = default(Modes.PlanType);
                    result = _adapterImportSO.importPBR(DtTarget, Type, IdGate, dt, packedData, packedResponse, null, null, ref pType, true);

                    if (result.Completed)
                    {
                        // A completed plan import is expected to be a ResultOperationSaveOriginal.
                        // One event is raised for each entry of its Statinos list, with that entry
                        // used as the client id.
                        var resultPBR = (ResultOperationSaveOriginal)result;
                        foreach (var st in resultPBR.Statinos)
                        {
                            var ev = new Modes.NetAccess.MEventPG((Modes.EventType)ModesPlanListDataChanged);//851 - Событие в Центр журнала "Получен плановый график"
                            ev.Type = pType;
                            ev.Day = DtTarget;
                            ev.Version = resultPBR.Version;
                            ev.idGate = IdGate;
                            ev.clientId = st;
                            ev.Message = st + ": получен плановый график_" + pType.ToString();
                            GenerateEvent(ev);
                        }
                    }
                }
                else if ((int)Type >= 100 && (int)Type <= 102)
                {
                    // mrid, itask and layer are outputs of importMaket. They feed the
                    // layout-received events and, for mrid, the auto-accept worker.
                    Guid mrid = Guid.Empty;
                    ModesTaskType itask = default(ModesTaskType);
                    Int32 layer = 0;
                    result = _adapterImportSO.importMaket(DtTarget, Type, IdGate, dt, packedData, packedResponse, null, null, sender, ref mrid, ref itask, ref layer, true);

                    if (result.Completed)
                    {
                        var resultMaket = (ResultOperationSaveOriginal)result;
                        foreach (var st in resultMaket.Statinos)
                        {
                            var ev = new Modes.NetAccess.MEventMaket(201);//201 - Событие в Центр журнала "Получен макет"
                            ev.Mrid = mrid;// Guid
                            ev.DTTarget = DtTarget;// DateTime
                            ev.Task = (int)itask; // ModesTaskType
                            ev.Layer = layer;// Idlayer
                            ev.Sender = sender;
                            ev.Message = sender + "Получен макет обратного хода";
                            GenerateEvent(ev);
                        }
                    }

                    // Auto-accept runs on a BackgroundWorker, so SaveOriginal returns without
                    // waiting for it. The worker is started with the mrid whether or not the
                    // import completed.
                    var autoAcceptWorker = new BackgroundWorker();
                    autoAcceptWorker.DoWork += (workerSender, e) =>
                    {
                        if (e.Argument is Guid)
                        {
                            try
                            {
                                // The worker queries a single layout uid, so index 0 of the header
                                // and equipment lists is the layout itself.
                                var headers = _managerModel53500.GetMaketHeaders(new[] { (Guid)e.Argument });
                                var inners = new List<int>();
                                var equipmentInfos = _managerModel53500.GetMaketEquipmentInfo(new[] { (Guid)e.Argument });
                                // Every equipment item of the layout is collected, so the
                                // auto-accept covers the whole layout and not a chosen subset.
                                foreach (var equipment in equipmentInfos[0].EquipmentInfo)
                                {
                                    inners.Add(equipment.IdInner);
                                }
                                var layers = adapterOptions.GetLayersByArea(headers[0].IdArea);
                                // The target date is marked as UTC before the current layer is
                                // looked up among the layers of the layout's area.
                                ModesLayer currentLayer = CurrentLayerUtil.GetCurrentLayer(DateTime.SpecifyKind(headers[0].DtTarget, DateTimeKind.Utc), layers, LayerOffset.Current);
                                // If no current layer exists for that date, nothing is accepted
                                // and no accept event is raised.
                                if (currentLayer != null)
                                {
                                    Guid[] updatedMaketsUids;
                                    ((ManagerModel)_managerModel53500).AcceptMaket53500((Guid)e.Argument, inners.ToArray(), DateTime.SpecifyKind(headers[0].DtTarget, System.DateTimeKind.Utc), currentLayer.Id, out updatedMaketsUids, UserInfoRoles.UserId, true);
                                    string message = string.Format("Автоакцепт макета 53500 на {0}. {1} : слой - {2}. Пользователь - {3}",
                                        TimeConverter.SystemToLocalHqEx(headers[0].DtTarget).Date.ToString("dd.MM.yyyy"), ModesUtils.ModesTaskToString((ModesTaskType)headers[0].Id_Task), currentLayer.ToString(), UserInfoRoles.Description);
                                    var toServer = new MEventMaket(Subject.MAKET_ACCEPT) { Message = message };
                                    toServer.Mrid = (Guid)e.Argument;
                                    toServer.DTTarget = DateTime.SpecifyKind(headers[0].DtTarget, DateTimeKind.Utc);
                                    toServer.Task = headers[0].Id_Task;
                                    toServer.Layer = currentLayer.Id;
                                    // The accept notification is passed straight to the local
                                    // event handler with a null sender, as the offline accept
                                    // paths below do.
                                    _serviceClient_OnServiceEvent(null, toServer);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors can only be logged here, because SaveOriginal has already
                                // returned its result to the caller.
                                Logger.LogWrite(ELevel.Error, ETaskType.Maket53500, "Автоакцепт макета 53500: " + ex.ToString());
                            }
                        }
                    };
                    autoAcceptWorker.RunWorkerAsync(mrid);
                }
                else
                {
                    // Types outside both ranges are stored as they are, without import or events.
                    result = _adapterImportSO.SaveOriginal(DtTarget, (Int32)Type, IdGate, dt, packedData, packedResponse);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the import paths becomes a failed result carrying the
                // exception message, so SaveOriginal itself does not throw for import errors.
                result = new ResultOperation()
                {
                    Completed = false,
                    CompletedMessage = "SaveOriginal: " + ex.Message
                };
            }
            return result;
        } //[+]

        /// <summary>
        /// Offline, the call does nothing and reports success, so callers cannot tell that no
        /// import took place.
        /// </summary>
        public ResultOperation ImportOriginal(DateTime dtTarget, int _type, DateTime dt, byte[] data, byte[] soResponse, Guid importer, Guid autor, int autorNumber)
        {
            if (ModesAggregateApiFactory.OfflineWork == false)
                return this.serviceClient.ImportOriginal(dtTarget, _type, dt, data, soResponse, importer, autor, autorNumber);
            else
                return new ResultOperation() { Completed = true };
        } //[+]

        /// <summary>
        /// Offline, this operation is refused with a failed result and an explanatory message.
        /// </summary>
        public ResultOperation ImportOriginalData(int id)
        {
            if (ModesAggregateApiFactory.OfflineWork == false)
                return this.serviceClient.ImportOriginalData(id);
            else
                return new ResultOperation() { Completed = false, CompletedMessage = "В автономном режиме операция недоступна" };
        } //[+]

        /// <summary>
        /// Offline, null is returned rather than an empty array, so callers must check for null.
        /// </summary>
        public String[] CurrentCL()
        {
            if (ModesAggregateApiFactory.OfflineWork == true)
                return null;
            else
                return this.serviceClient.CurrentCL();
        } //[+]

        #endregion

        #region Services

        /// <summary>
        /// Offline, the parameters come from the local gateway manager instead of the service.
        /// </summary>
        public GateConnectionParam[] GetConnectionParams()
        {
            if (ModesAggregateApiFactory.OfflineWork == false)
            {
                return this.serviceClient.GetConnectionParams();
            }
            else
            {
                return _managerGW.GetConnectionParams();
            }

        }

        /// <summary>
        /// Offline, the changes are written through the gateway manager. Only on success an
        /// NSI-change event of type GateConnectionParam is raised, with both dates set to the
        /// current UTC time.
        /// </summary>
        public ResultOperation SetConnectionParams(GateConnectionParam[] modifed, int[] removed)
        {
            if (ModesAggregateApiFactory.OfflineWork == false)
            {
                return this.serviceClient.SetConnectionParams(modifed, removed);
            }
            else
            {
                var result = _managerGW.SetConnectionParams(modifed, removed);
                if (result.Completed)
                {
                    MEventNSIInfo ev = new MEventNSIInfo(EventType.NSIAction);
                    ev.Date = DateTime.UtcNow;
                    ev.DTTarget = DateTime.UtcNow;
                    ev.Type = NSIType.GateConnectionParam;
                    GenerateEvent(ev);
                }
                return result;

            }
        }

        /// <summary>
        /// Получить параметры взаимодействия со шлюзом
        /// </summary>
        /// <returns></returns>
        public GateInteractionOptions GetGateOptions()
        {
            // With no service connection, or offline, fixed defaults are returned: SMTP port 25,
            // both checks on, and reset values 5 and 10.
            if (ModesAggregateApiFactory.OfflineWork == true || this.serviceClient == null)
                return new GateInteractionOptions()
                {
                    SendType = SendType.Send,
                    MaketMailSMTPPort = 25,
                    PGCheck = true,
                    BackCheck = true,
                    PGReset = 5,
                    BackReset = 10
                };
            // The options are fetched as generic model data for the GateInteractionOptions model
            // type.
            var modelData = this.serviceClient.GetModelData(new DataQueryIds() { ModelType = DataModelType.GateInteractionOptions });
            // An empty or missing answer falls back to the same defaults as the offline case.
            if (modelData == null || modelData.Length == 0)
                return new GateInteractionOptions()
                {
                    SendType = SendType.Send,
                    MaketMailSMTPPort = 25,
                    PGCheck = true,
                    BackCheck = true,
                    PGReset = 5,
                    BackReset = 10
                };
            // Only the first returned element is used and any further ones are ignored.
            return modelData.Cast<GateInteractionOptions>().ToArray()[0];
        }

        /// <summary>
        /// Offline, or with no client, the options are not stored anywhere but success is still
        /// reported.
        /// </summary>
        public ResultOperation SetGateOptions(GateInteractionOptions value)
        {
            if (ModesAggregateApiFactory.OfflineWork == true || this.serviceClient == null)
                return new ResultOperation() { Completed = true };

            return this.serviceClient.SetModelData(new GateInteractionOptions[] { value });
        }

        /// <summary>
        /// Offline, the version list is built locally: up to two data model versions (one per
        /// synchronisation zone of the local centre), three library versions and one equipment
        /// version for the current station. Any exception, online or offline, yields an empty
        /// array.
        /// </summary>
        public GateTaskVersion[] GetActualVersion()
        {
            try
            {
                if (ModesAggregateApiFactory.OfflineWork == true)
                {
                    var result = new List<GateTaskVersion>(10);
                    Modes.Logger.LogWrite(ELevel.Message, ETaskType.LogClient, "Обработка запроса GetActualVersion...");
                    // zones is indexed by the numeric area id and is filled only for the Central
                    // and Inner zones of the local centre; zones[0] and zones[1] are read below.
                    Boolean[] zones = new Boolean[2];
                    ModesCCInfo cc = this.GetLocalCCInfo();

                    foreach (var area in cc.Areas)
                    {
                        if (area.Id == SyncZone.Central | area.Id == SyncZone.Inner)
                        {
                            zones[(int)area.Id] = true;
                        }
                    }

                    if (zones[0])
                        result.Add(new GateTaskVersion() { GateTask = GateTasks.Em, ClientId = "Model_sz0", Description = "Модель данных", Version = _managerMetadata53500.GetMetaDataVersion((int)SyncZone.Central) });
                    if (zones[1])
                        result.Add(new GateTaskVersion() { GateTask = GateTasks.Em, ClientId = "Model_sz1", Description = "Модель данных второй сз", Version = _managerMetadata53500.GetMetaDataVersion((int)SyncZone.Inner) });
                    result.Add(new GateTaskVersion() { GateTask = GateTasks.Em, ClientId = "Calc", Description = "Библиотека дорасчетов", Version = this.GetVersionModule(ModesModule.CalcDll) });
                    result.Add(new GateTaskVersion() { GateTask = GateTasks.Em, ClientId = "AutoFill", Description = "Библиотека автозаполнения", Version = this.GetVersionModule(ModesModule.AutoFillDll) });
                    result.Add(new GateTaskVersion() { GateTask = GateTasks.Em, ClientId = "Check", Description = "Библиотека проверок", Version = this.GetVersionModule(ModesModule.CheckDll) });

                    // The station is taken from the system option named "CurentStation" only when
                    // exactly one option is returned.
                    var station = string.Empty;
                    var opts = this.GetSystemOptions(new string[] { "CurentStation" });
                    if (opts.Count == 1)
                    {
                        station = opts.First().Value;
                    }
                    if (!String.IsNullOrWhiteSpace(station))
                    {
                        // Only the last semicolon-separated part is kept: for example, "a;b;c"
                        // gives "c".
                        var ids = station.Split(new char[] { ';' });
                        station = ids[ids.Length - 1];
                    }

                    // The equipment manager is cast to ManagerEquipmentsCe to read the equipment
                    // version of that station.
                    var stationVersions = ((ManagerEquipmentsCe)_managerEquipments53500).GetEquipmentsVersion(new string[] { station });
                    DateTime[] versions;
                    // A station with no known version is reported with DateTime.MinValue.
                    if (!(stationVersions.TryGetValue(station, out versions)))
                        versions = new DateTime[] { DateTime.MinValue };


                    // The station string serves as both the client id and the description of this
                    // entry.
                    result.Add(new GateTaskVersion() { GateTask = GateTasks.Em, ClientId = (station), Description = (station), Version = versions[0] });
                    

                    Modes.Logger.LogWrite(ELevel.Message, ETaskType.LogClient, "Обработка запроса GetActualVersion завершена");
                    return result.ToArray();
                }
                else
                    return this.serviceClient.GetActualVersion();
            }
            catch { return new GateTaskVersion[0]; }
        }

        /// <summary>
        /// Offline, the back versions for the day come from the back manager for the current login.
        /// Errors are logged and give an empty array instead of an exception.
        /// </summary>
        public GateTaskVersion[] GetBackVersionByDay(DateTime dt, string ClientId)
        {
            if (ModesAggregateApiFactory.OfflineWork == true)
            {
                GateTaskVersion[] versions = null;
                try
                {
                    versions = _managerBack.GetCurrentBackVersionByDay(dt, ClientId, UserInfoRoles.Login);
                }
                catch (Exception e)
                {
                    versions = new GateTaskVersion[0];
                    Modes.Logger.LogWrite(ELevel.Message, ETaskType.LogClient, "Ошибка обработки" + e.ToString());
                }
                return versions;
            }
            else
                return this.serviceClient.GetBackVersionByDay(dt, ClientId);
        }

        /// <summary>
        /// Получить размещенные на шлюзе сертификаты
        /// </summary>
        /// <returns></returns>
        public CertificateDescriptor[] GetInstallSertificates(bool fromServer)
        {
            // Server certificates are returned only when asked for and online. In every other case
            // the local store is read instead.
            if (fromServer == true)
            {
                if (ModesAggregateApiFactory.OfflineWork == false)
                {
                    return this.serviceClient.GetServerSertificates();
                }

            }

            // The X509Store constructor with only a store name opens the current user's personal
            // (My) store. It is opened read-only, so the certificates are only listed.
            X509Store store = new X509Store(StoreName.My);

            store.Open(OpenFlags.ReadOnly);

            List<CertificateDescriptor> certificates = new List<CertificateDescriptor>(10);

            X509Certificate2 certificate;
            // Each certificate in the store is wrapped in a CertificateDescriptor, in enumeration
            // order.
            var enumerator = store.Certificates.GetEnumerator();
            while (enumerator.MoveNext())
            {
                certificate = enumerator.Current;
                certificates.Add(new CertificateDescriptor(certificate));
            }

            return certificates.ToArray();


        }

        /// <summary>
        /// Offline, the gateway list comes from the local gateway manager.
        /// </summary>
        public GateWay[] GetGates()
        {
            if (ModesAggregateApiFactory.OfflineWork == false)
            {
                return this.serviceClient.GetGates();
            }
            else
            {
                return _managerGW.GetGates();
            }
        }

        /// <summary>
        /// Offline, the gateways are saved locally. On success an NSI-change event of type GateWay
        /// is raised, the same way SetConnectionParams does for connection parameters.
        /// </summary>
        public ResultOperation SetGates(GateWay[] modifedGates, int[] removed)
        {
            if (ModesAggregateApiFactory.OfflineWork == false)
            {
                return this.serviceClient.SetGates(modifedGates, removed);
            }
            else
            {
                var result = _managerGW.SetGates(modifedGates, removed);
                if (result.Completed)
                {
                    MEventNSIInfo ev = new MEventNSIInfo(EventType.NSIAction);
                    ev.Date = DateTime.UtcNow;
                    ev.DTTarget = DateTime.UtcNow;
                    ev.Type = NSIType.GateWay;
                    GenerateEvent(ev);
                }
                return result;

            }
        }

        /// <summary>
        /// Offline, or with an empty task array, nothing is sent to the service.
        /// </summary>
        public void SetAccComplete(GateTaskVersion[] task)
        {
            if (ModesAggregateApiFactory.OfflineWork == true || task.Length == 0)
                return;
            this.serviceClient.SetAccComplete(task);
        }

        /// <summary>
        /// Offline, there is never anything to send, so an empty array is returned.
        /// </summary>
        public GateTaskVersion[] GetAccToSend(string avalibleClientIdfiltre)
        {
            if (ModesAggregateApiFactory.OfflineWork == true)
                return new GateTaskVersion[0];

            return this.serviceClient.GetAccToSend(avalibleClientIdfiltre);
        }

        #endregion

        #region IApi53500

        /// <summary>
        /// The layout dataset is built locally in both modes. The author is the user's name, or the
        /// login when the name is blank. The result is then saved locally or sent to the service.
        /// </summary>
        public ResultOperation SetMaket53500(IEnumerable<QuerySaveMaket> queries, out List<Guid> maketUids, ValueSource valueSource)
        {
            Modes.Logger.LogWrite(ELevel.Message, ETaskType.System, "Сохранение макета... Источник данных:" + valueSource.ToString() + ";");
            var maketList = _managerModel53500.CreateMaket53500(queries, out maketUids, valueSource, string.IsNullOrWhiteSpace(UserInfoRoles.Name) ? UserInfoRoles.Login : UserInfoRoles.Name);
            ResultOperation result;
            // Offline, the layouts are stored first. A layout-received event (id 201) is then
            // prepared for each stored layout, marked with the autonomous host.
            if (ModesAggregateApiFactory.OfflineWork == true)
            {

                result = new ResultOperation();
                try
                {
                    _managerMaketList53500.UpdateMakets(maketList, null, null);
                    // Events are collected first and raised only after all of them are built, so
                    // an exception while building any of them means no event is raised at all.
                    var events = new List<MEventMaket>();
                    foreach (var maket in maketList.MODES_Makets)
                    {
                        string message = string.Format("Новый макет на {0}. {1} : слой - {2}. Принадлежность - {3}. Пользователь - {4}",
                                        TimeConverter.SystemToLocalHqEx(maket.dtTarget).Date.ToString("dd.MM.yyyy"), adapterOptions.GetModesTaskById(maket.idTask),
                                        adapterOptions.GetModesLayerById(maket.idLayer), maket.sender, this.UserInfoRoles.Description);
                        Modes.Logger.LogWrite(ELevel.Warning, ETaskType.LogClient, message);

                        //Модифицированное событие - Добавление : Событие Журнала (Получение макета)
                        MEventMaket toServer = new MEventMaket(201) { Message = message, User = UserInfoRoles.Login, Host="Автономная работа" }; //МЕТКА 201 - Событие в Центр журнала "Получен макет";
                        toServer.Mrid = maket.mrid;
                        toServer.DTTarget = DateTime.SpecifyKind(maket.dtTarget, DateTimeKind.Utc);
                        toServer.Task = maket.idTask;
                        toServer.Layer = maket.idLayer;
                        toServer.Sender = maket.sender;
                        events.Add(toServer);
                    }
                    foreach (var ev in events)
                    {
                        _serviceClient_OnServiceEvent(null, ev);
                    }
                    result.Completed = true;
                }
                catch (Exception e)
                {
                    result.Completed = false;
                    result.CompletedMessage = "Ошибка сохранения макетов" + e.Message;
                }
            }
            else
            {
                result = _serviceClient.SetMaket53500(maketList);
            }

            // In both modes a failed save is raised as an exception carrying the result message,
            // so callers see either success or an exception.
            if (result.Completed == false)
                throw new Exception(result.CompletedMessage);

            Modes.Logger.LogWrite(ELevel.Message, ETaskType.System, "Сохранение макета завершено.");
            return result;

        }
        // Методы для макетов 53500
        #region метод IApi53500.GetMaketHeaders(params Guid[] maketsUid)
        public IList<IMaketHeader> GetMaketHeaders(params Guid[] maketsUid)
        {
            Modes.Logger.LogWrite(ELevel.Message, ETaskType.System, "Получение списка заголовков макетов по идентификаторам...");

            IList<IMaketHeader> result = _managerModel53500.GetMaketHeaders(maketsUid);

            Modes.Logger.LogWrite(ELevel.Message, ETaskType.System, "Получение списка заголовков макетов по идентификаторам завершено..");

            return result;
        }
        #endregion


        #region метод IApi53500.GetMaketHeaders(DateTime dt1, DateTime dt2)
        /// <summary>
        /// Headers for the interval come from the local model manager in both modes. The interval
        /// bounds are passed on unchanged.
        /// </summary>
        public IList<IMaketHeader> GetMaketHeaders(DateTime dt1, DateTime dt2)
        {
            Modes.Logger.LogWrite(ELevel.Message, ETaskType.System, "Получение списка заголовков макетов в интервале времени от " + dt1.ToString() + " до " + dt2.ToString() + "...");

            IList<IMaketHeader> result = _managerModel53500.GetMaketHeaders(dt1, dt2);

            Modes.Logger.LogWrite(ELevel.Message, ETaskType.System, "Получение списка заголовков макетов в интервале времени от " + dt1.ToString() + " до " + dt2.ToString() + " завершено.");

            return result;
        }
        #endregion

        #region метод IApi53500.GetMaketEquipmentInfo(params Guid[] mrid)
        /// <summary>
        /// Returns, through the local model manager, the equipment ids of the given layouts
        /// together with their acceptance flag.
        /// </summary>
        public IList<IMaketEquipmentInfo> GetMaketEquipmentInfo(IList<Guid> mrid)
        {
            Modes.Logger.LogWrite(ELevel.Message, ETaskType.System, "Получение списка идентификаторов оборудования для макетов с признаком акцептования");

            IList<IMaketEquipmentInfo> result = _managerModel53500.GetMaketEquipmentInfo(mrid);

            Modes.Logger.LogWrite(ELevel.Message, ETaskType.System, "Получение идентификаторов оборудования для макетов с признаком акцептования завершено.");

            return result;
        }
        #endregion

        #region метод IApi53500.GetMaketEquipment(params Guid[] mrid)
        /// <summary>
        /// Loads the equipment data of the given layouts from local storage through the model
        /// manager.
        /// </summary>
        public IList<IMaketEquipment> GetMaketEquipment(IList<Guid> mrid)
        {
            Modes.Logger.LogWrite(ELevel.Message, ETaskType.System, "Извлечения макета из хранилища...");

            IList<IMaketEquipment> result = _managerModel53500.GetMaketEquipment(mrid);

            Modes.Logger.LogWrite(ELevel.Message, ETaskType.System, "Извлечения макета из хранилища завершено.");

            return result;
        }
        #endregion

        /// <summary>
        /// Online, the accept is forwarded to the service. Offline, the model manager accepts the
        /// given equipment of the layout for the date and layer, and an accept event is then raised
        /// locally.
        /// </summary>
        public ResultOperation AcceptMaket(Guid maketUid, Int32[] objInners, DateTime dt, int idLayer, Boolean partialAccept)
        {
            Modes.Logger.LogWrite(ELevel.Message, ETaskType.System, "Акцепт макета... Дата:" + dt.ToString() + "; Смещение слоя:" + idLayer.ToString());
            // Для всех операций записи
            ResultOperation result = new ResultOperation();
            if (!ModesAggregateApiFactory.OfflineWork)
            {
                result = _serviceClient.AcceptMaket53500(maketUid, objInners, dt, idLayer, partialAccept);
            }
            else
            {
                Guid[] updatedMaketsUids;
                Int32 Author = UserInfoRoles.UserId;
                // On an exception the method returns at once with an error message: Completed is
                // not set and no event is raised.
                try
                {
                    ((ManagerModel)_managerModel53500).AcceptMaket53500(maketUid, objInners, dt, idLayer, out updatedMaketsUids, Author, false);
                    Modes.Logger.LogWrite(ELevel.Message, ETaskType.LogClient, "Акцепт макета выполнен");
                }
                catch (Exception ex)
                {
                    result.CompletedMessage = "Ошибка акцепта макета 53500 : " + ex.Message;
                    Modes.Logger.LogWrite(ELevel.Error, ETaskType.LogClient, result.CompletedMessage);
                    return result;
                }

                MEventMaket toServer = new MEventMaket(Subject.MAKET_ACCEPT);//202 - Событие в Центр журнала "Акцепт макета (автоматический)";
                toServer.Mrid = maketUid;
                toServer.DTTarget = dt;
                // Task is always 0 on this path, and the layer is the one the caller passed in.
                toServer.Task = 0;//У операторского макета макета нет задачи, но можно считать типом задачи макета нужный тип задачи в задаче EM, которая влияет на текущий отчет.(в примерах в энум форматах типов задач макетов и типов задачи EM везде совпадали значения этих типов)
                toServer.Layer = idLayer;//Сдвиг смещения слоя, совпадает с актуальным смещением слоя
                _serviceClient_OnServiceEvent(null, toServer);
                result.Completed = true;
                result.CompletedMessage = "Акцепт выполнен";

            }
            Modes.Logger.LogWrite(ELevel.Message, ETaskType.System, "Акцепт макета завершен.");
            return result;

        }
        #region метод IApi53500.CancelAcceptMaket(Guid maketUid)
        /// <summary>
        /// Online, the cancel is forwarded to the service. Offline, the layout is rejected locally,
        /// its header is read back to get the target date, and a cancel-accept event (id 203) is
        /// raised.
        /// </summary>
        public ResultOperation CancelAcceptMaket(Guid maketUid)
        {
            Modes.Logger.LogWrite(ELevel.Message, ETaskType.System, "Отмена акцепта макета...");
            // Для всех операций записи
            ResultOperation result = new ResultOperation();
            if (!ModesAggregateApiFactory.OfflineWork)
            {
                result = _serviceClient.CancelAcceptMaket53500(maketUid);
            }
            else
            {
                Int32 Author = UserInfoRoles.UserId;
                MaketListDataSet maketList = null;
                String message;
                // The header is read after the rejection and inside the same try, so an error in
                // either step returns an error message and raises no event.
                try
                {
                    ((ManagerModel)_managerModel53500).RejectMaket53500(maketUid, Author);
                    maketList = _managerMaketList53500.GetMaketHeaders(maketUid);


                }
                catch (Exception ex)
                {
                    message = "Ошибка отмены акцепта макетов 53500 : " + ex.Message;
                    Modes.Logger.LogWrite(ELevel.Error, ETaskType.LogClient, message);
                    result.CompletedMessage = message;
                    return result;
                }

                MEventMaket toServer = new MEventMaket(203);//203 - Событие в Центр журнала "Отмена акцепта"
                toServer.Mrid = maketUid;
                toServer.DTTarget = DateTime.SpecifyKind(maketList.MODES_Makets[0].dtTarget, DateTimeKind.Utc);//По идее не должно быть пустым, если верно выполнять код выше
                toServer.Task = 0;//У операторского макета макета нет задачи, но можно считать типом задачи макета нужный тип задачи в задаче EM, которая влияет на текущий отчет.(в примерах в энум форматах типов задач макетов и типов задачи EM везде совпадали значения этих типов)
                // Unlike AcceptMaket, this event carries layer 0 and not the layer of the layout.
                toServer.Layer = 0;//Сдвиг смещения слоя, совпадает с актуальным смещением слоя
                _serviceClient_OnServiceEvent(null, toServer);
                result.CompletedMessage = "Операция отмены акцепта выполнена";
                result.Completed = true;
            }
            Modes.Logger.LogWrite(ELevel.Message, ETaskType.System, "Отмена акцепта макета завершена.");
            return result;
        }
        #endregion

        /// <summary>
        /// Offline, if the layout is not found, nothing changes, no event is raised, and the call
        /// reports no success.
        /// </summary>
        public ResultOperation ChangeMaketStatePosted53500(Guid maketUid, StatePosted newStatePosted, string causeChangeState = "")
        {
            // Online, the change is forwarded to the service. Offline, the stored state is
            // rewritten and an event is raised that matches the new posted state.
            Modes.Logger.LogWrite(ELevel.Message, ETaskType.System, string.Format("Обработка запроса на установку нового состояния макета - {0} ...", newStatePosted));
            // Для всех операций записи
            ResultOperation result = new ResultOperation();
            if (!ModesAggregateApiFactory.OfflineWork)
            {
                result = _serviceClient.ChangeMaketStatePosted53500(maketUid, newStatePosted, causeChangeState);
            }
            else
            {
                var maketList = _managerMaketList53500.GetMaketHeaders(maketUid);
                // Only the first matching row is used, since the header is looked up by a single
                // uid.
                if (maketList.MODES_Makets.Rows.Count != 0)
                {
                    // The stored state value combines a posted part and a proceed part. Only the
                    // posted part is replaced, and the proceed part read here is written back
                    // unchanged.
                    var oldStatePosted = ManagerMaketList.ConvertMaketStateToStatePosted(maketList.MODES_Makets[0].state);
                    var stateProceed = ManagerMaketList.ConvertMaketStateToStateProceed(maketList.MODES_Makets[0].state);
                    var mEvent = new MEventMaket(123);//Редактрование макета
                    // The event id starts as 123 and is replaced for Sended, Rejected and
                    // AutoSended. Draft and any other value keep 123. AutoSended also stamps the
                    // send time in UTC.
                    switch (newStatePosted)
                    {
                        case StatePosted.Sended:
                            mEvent.Id = (int)Modes.EventType.MaketAccept; //Одобрение
                            break;
                        case StatePosted.Rejected:
                            mEvent.Id = (int)Modes.EventType.MaketReject; //Отказ
                            break;
                        case StatePosted.AutoSended:
                            mEvent.Id = (int)Modes.EventType.MaketSend; //Разослан
                            maketList.MODES_Makets[0].dtSent = DateTime.UtcNow;
                            break;
                        case StatePosted.Draft: //не нужно событие вызывается когда устанавливается либо активный, либо предупреждаюший( до этого была черновик)
                            break;
                    }
                    try
                    {
                        // The new state value and, for AutoSended, the send time are written in
                        // one update. On failure the message names both the old and the new posted
                        // states.
                        maketList.MODES_Makets[0].state = ManagerMaketList.ConvertMaketStateToInt(newStatePosted, stateProceed);
                        _managerMaketList53500.UpdateMakets(maketList, null, null);
                    }
                    catch (Exception ex)
                    {
                        result.CompletedMessage = string.Format("Ошибка перевода макета 53500 из состояния {0} в состояние {1} : {2}", ModesUtils.StatePostedToString(oldStatePosted), ModesUtils.StatePostedToString(newStatePosted), ex.Message);
                        Modes.Logger.LogWrite(ELevel.Error, ETaskType.LogClient, result.CompletedMessage);
                        return result;
                    }

                    mEvent.Mrid = maketUid;
                    mEvent.DTTarget = DateTime.SpecifyKind(maketList.MODES_Makets[0].dtTarget,DateTimeKind.Utc);//По идее не должно быть пустым, если верно выполнять код выше
                    mEvent.Task = 0;//У операторского макета макета нет задачи, но можно считать типом задачи макета нужный тип задачи в задаче EM, которая влияет на текущий отчет.(в примерах в энум форматах типов задач макетов и типов задачи EM везде совпадали значения этих типов)
                    mEvent.Layer = 0;//Сдвиг смещения слоя, совпадает с актуальным смещением слоя

                    // The event is raised only after the update has succeeded, and success is
                    // reported through a fresh result.
                    _serviceClient_OnServiceEvent(null, mEvent);
                    result = new ResultOperation() { Completed = true };
                }
            }
            Modes.Logger.LogWrite(ELevel.Message, ETaskType.System, string.Format("Обработка запроса на установку нового состояния макета завершена. Результат : {0}", result.Completed));
            return result;
        }
        #endregion

        #endregion
    }
}
