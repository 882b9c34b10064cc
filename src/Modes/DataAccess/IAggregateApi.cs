/*
 * Declares one interface that gathers events, methods and properties covering the event journal,
 * export mappings, originals, news, gate settings, makets 53500 and offline makets, object trees,
 * metadata, modules, users, ZVK mapping, Sdc packs, layers, system options and connection
 * lifetime. It holds no state; each member is a contract for an implementing class. Some members
 * match types in this document: the gate parameter and gate methods have the same signatures as
 * GateWayManagerCe's public methods, and GetManagerGI exposes a ManagerGI for reading power plans.
 * Many changing members return ResultOperation, while the Sdc members use the separate Modes.Sdc
 * result types.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.CSV;
using Modes.DataAccess.GraphInitialization;
using Modes.InterLevel;
using Modes.MdModules;
using Modes.NetAccess;
using Renteza.Modes.Event.Filtration;

namespace Modes.DataAccess
{
    /// <summary>
    /// Общий программный интерфейс фасада ModesAggregateApi: члены, которые не отнесены к одному из
    /// интерфейсов IApi*, перечисленных в объявлении класса (сгруппированы по файлам и регионам фасада).
    /// </summary>
    public interface IAggregateApi
    {
        // ModesAggregateApi.CommonServices.cs: Общие сервисы (события)
        event EventHandler<EventRefreshData53500> OnData53500Modified;

        /// <summary>
        /// Each event uses EventHandler&lt;T&gt; with its own payload type, so a subscriber that
        /// holds only this interface receives typed arguments without casting.
        /// </summary>
        event EventHandler<EventPlanDataChanged> OnPlanListDataChanged;

        event EventHandler<EventRefreshJournalMaket53500> OnMaketJournal53500Modified;

        event EventHandler<EventUpdateNsi> OnUpdateNsi;

        event EventHandler<EventUpdateLayers> OnUpdateLayers;

        event EventHandler<EventConnection> OnConnectionChange;

        event EventHandler<EventUserRigthChange> OnUserRigthChange;

        event EventHandler<EventNotifyGateClosing> OnLayerNotify;

        // ModesAggregateApi.CommonServices.cs: Интерфейс IApiEvents реализация методов
        CatDescription[] GetEventsModel();

        IEventCategoryCollecton GetEventsDefinition();

        /// <summary>
        /// The interval is two plain DateTime values with no nullable end, unlike GetNews, so
        /// callers always pass both bounds.
        /// </summary>
        List<MEvent> GetEventsByFilter(int[] idsEvent, EventRequestType reuestType, DateTime dtFrom, DateTime dtTo);

        /// <summary>
        /// GenerateEvent returns void, so the caller gets no ResultOperation to check.
        /// </summary>
        void GenerateEvent(MEvent newEvent);

        // ModesAggregateApi.CommonServices.cs: Методы IApiExport
        ResultOperation ExportDataToCK(DateTime date, ExportToCKDataType exportType, string ClientId, int[] Types);

        /// <summary>
        /// Export mappings and templates are written and read as whole arrays; only
        /// GetExportTemplates takes a filter, an array of ids.
        /// </summary>
        ResultOperation SetExportObjectMapping(Modes.Common.ExportObjectMapping[] Params);

        ResultOperation SetExportParamMapping(Modes.Common.ExportParamMapping[] Params);

        ResultOperation SetExportTemplates(CSVTemplate[] Templates);

        ExportObjectMapping[] GetExportObjectMapping();

        ExportParamMapping[] GetExportParamMapping();

        CSVTemplate[] GetExportTemplates(int[] Ids);

        // ModesAggregateApi.CommonServices.cs: Методы IApiNSI
        InterLevelAbonent[] GetInterLevelAbonents();

        ResultOperation SetInterLevelAbonents(InterLevelAbonent[] Params);

        /// <summary>
        /// The two overloads select originals either by an id array or by a nullable from/to pair,
        /// and both take the same withData and withCorrespondents flags.
        /// </summary>
        OriginalData[] GetОriginals(int[] ids, bool withData, bool withCorrespondents);

        OriginalData[] GetОriginals(DateTime? from, DateTime? to, bool withData, bool withCorrespondents);

        // ModesAggregateApi.CommonServices.cs: Реализация интерфейса IApiNews
        Modes.Common.News[] GetNews(DateTime dtFrom, DateTime? dtTo);

        Modes.Common.NewsVersion[] GetNewsVersions(string clientId);

        // ModesAggregateApi.LowLevel.cs: IApiLowLevel Members
        ResultOperation SaveOriginal(DateTime DtTarget, OriginalStorageType Type, Int32 IdGate, DateTime dt, XmlDocument data, XmlDocument soResponse, String sender);

        /// <summary>
        /// SaveOriginal takes XmlDocument payloads, a gate id and a sender string; ImportOriginal
        /// takes raw byte arrays plus importer and author Guids; ImportOriginalData takes only an
        /// id.
        /// </summary>
        ResultOperation ImportOriginal(DateTime dtTarget, int _type, DateTime dt, byte[] data, byte[] soResponse, Guid importer, Guid autor, int autorNumber);

        ResultOperation ImportOriginalData(int id);

        String[] CurrentCL();

        /// <summary>
        /// These gate members have the same signatures as GateWayManagerCe's methods, where each
        /// Set call upserts the modified items, then deletes the removed ids, then reports
        /// Completed = true.
        /// </summary>
        GateConnectionParam[] GetConnectionParams();

        ResultOperation SetConnectionParams(GateConnectionParam[] modifed, int[] removed);

        GateInteractionOptions GetGateOptions();

        ResultOperation SetGateOptions(GateInteractionOptions value);

        GateTaskVersion[] GetActualVersion();

        GateTaskVersion[] GetBackVersionByDay(DateTime dt, string ClientId);

        /// <summary>
        /// Results are CertificateDescriptor objects, each keeping only the Subject, Thumbprint and
        /// NotAfter of a certificate.
        /// </summary>
        CertificateDescriptor[] GetInstallSertificates(bool fromServer);

        GateWay[] GetGates();

        ResultOperation SetGates(GateWay[] modifedGates, int[] removed);

        void SetAccComplete(GateTaskVersion[] task);

        GateTaskVersion[] GetAccToSend(string avalibleClientIdfiltre);

        /// <summary>
        /// Besides the ResultOperation, the saved maket Guids come back through the out list, which
        /// every implementation must assign before returning.
        /// </summary>
        ResultOperation SetMaket53500(IEnumerable<QuerySaveMaket> queries, out List<Guid> maketUids, ValueSource valueSource);

        /// <summary>
        /// The params array lets callers list maket uids one by one; the other overload selects
        /// headers by a DateTime pair. MaketHeader derives both StatePosted and StateProceed from a
        /// single state column.
        /// </summary>
        IList<IMaketHeader> GetMaketHeaders(params Guid[] maketsUid);

        IList<IMaketHeader> GetMaketHeaders(DateTime dt1, DateTime dt2);

        IList<IMaketEquipmentInfo> GetMaketEquipmentInfo(IList<Guid> mrid);

        IList<IMaketEquipment> GetMaketEquipment(IList<Guid> mrid);

        ResultOperation AcceptMaket(Guid maketUid, Int32[] objInners, DateTime dt, int idLayer, Boolean partialAccept);

        ResultOperation CancelAcceptMaket(Guid maketUid);

        /// <summary>
        /// causeChangeState defaults to an empty string, so callers that omit it pass "" rather
        /// than null.
        /// </summary>
        ResultOperation ChangeMaketStatePosted53500(Guid maketUid, StatePosted newStatePosted, string causeChangeState = "");

        // ModesAggregateApi.MaketsAndModel.cs
        ResultOperation ChangeMaketStateProceed53500(Guid maketUid, StateProceed newStateProceed);

        /// <summary>
        /// The result is a HashSet, so a uid repeated in mridMakets appears only once in it.
        /// </summary>
        HashSet<Guid> GetGuidRgt(Guid[] mridMakets, bool WhichHas);

        /// <summary>
        /// Answers and comments are separate arrays matched to mridMakets by position; the
        /// signature does not require equal lengths.
        /// </summary>
        void SetGateMaketAnswers(Guid[] mridMakets, string[] Answers, string[] comments);

        Dictionary<Guid, IMaketEquipmentInfo> GetMaketsInfragibleObjects(Guid[] mridMakets);

        XmlDocument GenerateMaket(IGenObject IGO, DateTime dtTarget, ModesTaskType IdTask, ParamSource[] paramSources, bool backMaket, SyncZone SyncZone);

        string GetMaketOriginal(DateTime DtTarget, OriginalStorageType Type, DateTime dt);

        Guid? GetLastMaketByParam(string ClientId, ModesTaskType Task, DateTime dtTarget, StatePosted MaketFolder);

        ResultOperation DeleteMakets(Guid[] makets);

        string[] GetStationUnSendMaketByDate(DateTime DtTarget, ModesTaskType Task, int? idArea);

        /// <summary>
        /// The OffLine members repeat the 53500 maket members for offline makets.
        /// MaketMaketOffLineCross pairs an offline maket Guid with its Cross Guid, and
        /// IMaketHeader.CrossMaket is settable to hold that link.
        /// </summary>
        HashSet<Guid> GetGuidRgtOffLine(Guid[] mridMakets, bool WhichHas);

        IList<IMaketHeader> GetMaketOffLineHeaders(Guid[] maketsUid);

        IList<IMaketHeader> GetMaketOffLineHeaders(DateTime dt1, DateTime dt2);

        IList<IMaketEquipmentInfo> GetMaketOffLineEquipmentInfo(IList<Guid> mrid);

        IList<IMaketEquipment> GetMaketOffLineEquipment(IList<Guid> mrid);

        ResultOperation AcceptMaketOffLine(Guid maketUid, int[] objInners, DateTime dt, int idLayer, bool partialAccept);

        ResultOperation CancelAcceptMaketOffLine(Guid maketUid);

        ResultOperation ChangeMaketStateProceedOffLine(Guid maketUid, StateProceed newStateProceed);

        ResultOperation DeleteMaketsOffLine(Guid[] makets);

        Dictionary<Guid, IMaketEquipmentInfo> GetMaketsOffLineInfragibleObjects(Guid[] mridMakets);

        // ModesAggregateApi.MaketsAndModel.cs: Editor
        IModesTimeSlice GetGenObjectsForDay(DateTime dt, int idArea, bool fillData, int treeKind = 0, int? idGate = null);

        /// <summary>
        /// The period found for the tree comes back through dtFrom and the nullable dtTo. treeKind
        /// defaults to 0 and ByRight to true.
        /// </summary>
        IList<HeaderEquipments> GetObjectsTreeForDay(DateTime dtStart, int? idArea, out DateTime dtFrom, out DateTime? dtTo, int treeKind = 0, bool ByRight = true);

        ObjectDataSlice GetObjectData(IList<int> objInners, DateTime dtFromLocal, DateTime dtToLocal);

        IList<HeaderEquipments> GetHeaderEquipments(int? idArea, DateTime? dtTarget = null, DateTime? dtStart = null, DateTime? dtEnd = null);

        /// <summary>
        /// The overloads differ only in the type of the second parameter, DateTime? or int?, so a
        /// typed second argument selects which one runs.
        /// </summary>
        IList<HeaderEquipments> GetHeaderEquipments(int? idArea, int? idType = null, DateTime? dtStart = null, DateTime? dtEnd = null);

        // ModesAggregateApi.MaketsAndModel.cs: Метаданные
        IGenObjectTypeCollection GetObjectTypeParams(DateTime dt, int idArea);

        List<IParamDefinition> GetAllParams();

        /// <summary>
        /// dt1 is required and dt2 may be null; areas and tasks are passed as lists, while the
        /// other settings are single values.
        /// </summary>
        ResultOperation AddVarParam(int idObjectType, int idParam, bool const_, DateTime dt1, DateTime? dt2, bool input, bool required, int? defSource, string defVal, int idSource, int order, string description, List<int> idAreas, int step, List<int> idTasks);

        ResultOperation AddParam(string paramName, int paramIdValueType, string paramXmlTag);

        ResultOperation DelParam(int id);

        ResultOperation DelVarParam(int idObjectTypeParam);

        ResultOperation EditVarParam(VarParamPropertyes[] VarReincornations);

        List<VarParamPropertyes> GetAllVarReincarnations(int idObjectType, string paramName, int idArea);

        DateTime GetVersionMetadata(int idArea);

        // ModesAggregateApi.MaketsAndModel.cs: MeasureModules
        DateTime GetVersionModule(ModesModule module);

        List<ModuleDate> GetModuleFromDate(ModesModule module, DateTime dt);

        // ModesAggregateApi.MaketsAndModel.cs: Metadata
        MetadataDataSet GetMetadataByDay(DateTime dt, int idArea);

        // ModesAggregateApi.MaketsAndModel.cs: Modules
        ModulesDataSet GetRawLocalModules(bool isLocalModules);

        /// <summary>
        /// This takes the same isLocalModules flag as GetRawLocalModules, so a read-modify-write
        /// pair should pass the same value; IsIdentity defaults to false.
        /// </summary>
        ResultOperation UpdateRawLocalModules(ModulesDataSet modules, bool isLocalModules, bool IsIdentity = false);

        EnumValueType[] GetLocalEnumTypes();

        ResultOperation SetLocalEnumTypes(EnumValueType[] eTypes);

        // ModesAggregateApi.UsersZvkSdc.cs
        CardRole[] GetAllRoles();

        CardUser[] GetAllUsers();

        CardUser[] GetUsersByLogin(string[] logins);

        void SetUsers(CardUser[] user);

        void RemoveUsers(string[] ids);

        ZVKMapping[] GetZVKMapping();

        ResultOperation SetZVKMapping(ZVKMapping[] mapping);

        ZVKMetaData GetZVKMetaData();

        /// <summary>
        /// Sdc members return Modes.Sdc.ResultOperation or its generic form, a type other than the
        /// unqualified ResultOperation used elsewhere in this interface.
        /// </summary>
        Modes.Sdc.ResultOperation<Modes.Sdc.SdcListItem[]> GetSdcList(DateTime dt1, DateTime dt2, string[] gouIds);

        Modes.Sdc.ResultOperation<Modes.Sdc.SdcPackAgrInfo[]> GetSdcPackAgrInfo(DateTime day, int idGate);

        Modes.Sdc.ResultOperation SetSdcProceedState(Modes.Sdc.SdcListItem[] items, Guid sdcPackUid);

        Modes.Sdc.ResultOperation SetSdcPackProceedState(Modes.Sdc.SdcPackAgrInfo sdcPack);

        Modes.Sdc.ResultOperation<Modes.Sdc.SdcListItem[]> GetSdcByUid(IList<Guid> uids);

        Modes.Sdc.ResultOperation<Modes.Sdc.SdcPackAgrInfo> GetSdcPackAgrInfoByUid(Guid uid);

        GateTaskVersion[] GetSdcVersionByDay(DateTime dt, Modes.Sdc.SdcPurpose purpose, string clientId);

        Modes.Sdc.ResultOperation SetSdcPackDeliveryState(Guid packUid, Modes.Sdc.SdcPackDeliveredState state, DateTime dt, string message);

        Modes.Sdc.ResultOperation<Modes.Sdc.SdcChangeInfo[]> GetSdcHistoryByUid(IList<Guid> uids);

        string CanEnableChash();

        // ModesAggregateApi.SyncAndBusinessProcesses.cs: Синхронизация локального хранилища
        bool SynchronizeCache { get; set; }

        // ModesAggregateApi.cs: Adapters
        AdapterOptions GetAdapterOptions { get; }

        /// <summary>
        /// GetModulesAdapter and GetModulesAdapterLocal return the same AdapterModules type, so
        /// only the property chosen tells the two apart.
        /// </summary>
        AdapterModules GetModulesAdapter { get; }

        AdapterModules GetModulesAdapterLocal { get; }

        /// <summary>
        /// ManagerGI reads power plans, with their values, from the Database it was built with.
        /// </summary>
        ManagerGI GetManagerGI { get; }

        IServiceClient serviceClient { get; }

        string ServerName { get; }

        ModesUserInfo UserInfoRoles { get; }

        // ModesAggregateApi.cs
        IList<CheckResult> CheckObjectDataByZVK(IGenObject genObj, IZVKHeader zvk, IList<IZVKParamsMapItem> zvkParamMap);

        IList<ModesLayer> GetLayersByArea(int idArea);

        ResultOperation ExecuteMaintainDB();

        IList<ModesLayer> GetLayers();

        ModesLayer GetCurrentLayer(DateTime dayPlanning, int idArea, LayerOffset layerOffsetType);

        /// <summary>
        /// This overload adds verifyDate in front of the parameters of the other GetCurrentLayer.
        /// </summary>
        ModesLayer GetCurrentLayer(DateTime verifyDate, DateTime dayPlanning, int idArea, LayerOffset layerOffsetType);

        bool IsLayerActive(DateTime dayPlanning, int idArea, int idLayaer, LayerOffset layerOffsetType);

        LocalCCInfo GetLocalCCInfo();

        string GetTaskDescription(int idTask);

        string GetLayerDescription(int idLayer);

        IDictionary<string, string> GetSystemOptions(string[] Options);

        ResultOperation SetSystemOptions(IDictionary<string, string> Options);

        ResultOperation ModesLayerChange(ModesLayerChange[] Change);

        Modes.MaintainDB.MaintainDB GetMaintainDBState();

        ResultOperation SetMaintainDBState(Modes.MaintainDB.MaintainDB mdb);

        void Disconnect();

        event EventHandler OnClose;

        void _serviceClient_OnClose(object sender, EventArgs e);

        /// <summary>
        /// The payload is MEvent, the same type that GetEventsByFilter returns and GenerateEvent
        /// accepts.
        /// </summary>
        event EventHandler<MEvent> OnServiceEvent;

        // Члены IApiMaket53500, которые код вызывает через IAggregateApi
        // (ModesAggregateApiFactory.GetAggregateApi() в ModesAggregateApi.InternalTypes.cs).
        ResultOperation SaveData53500(IList<QuerySaveData> queries);

        /// <summary>
        /// dt and idArea default to null.
        /// </summary>
        void RefreshGenObjects(IList<IGenObject> genObjs, int sourceType, int idTask, DateTime? dt = null, int? idArea = null);

        List<InfoLock> BlockStations(List<TaskToLock> stationsToLock);

        /// <summary>
        /// ResetBlockStations takes the same List&lt;TaskToLock&gt; type as BlockStations, so the
        /// list passed to block stations can be passed again to reset them.
        /// </summary>
        void ResetBlockStations(List<TaskToLock> stationsToLock);
    }
}
