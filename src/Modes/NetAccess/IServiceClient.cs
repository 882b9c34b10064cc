/*
 * Declares the members of the central server connection for connection state and server events,
 * system options and data models, gateways and original data, makets, metadata, reports, users and
 * business processes. Most writes return a ResultOperation to check, but some, such as the
 * comment, report and user changes, return void and have no status object. Server events reach
 * subscribers through OnServiceEvent as an MEvent or one of its subclasses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using Renteza.Modes.Event.Filtration;

namespace Modes.NetAccess
{
    /// <summary>
    /// Подключение к центральному серверу. Здесь - члены, которые фасад и фабрика
    /// вызывают напрямую; члены, к которым обращаются менеджеры-прокси, - в IServiceClient.Managers.cs.
    /// </summary>
    public partial interface IServiceClient
    {
        #region Подключение и события

        bool ChannelActive { get; }

        string ServerName { get; }

        ModesUserInfo UserInfoRoles { get; }

        /// <summary>
        /// The property has the same name as its type, which C# allows; it gives the object that
        /// reloads and fills the local cache.
        /// </summary>
        IApiSynchronize IApiSynchronize { get; }

        /// <summary>
        /// Handlers receive an MEvent or a subclass such as MEventMaket or MEventPG, so they test
        /// the argument's type to read the extra fields; Id carries the event code.
        /// </summary>
        event EventHandler<MEvent> OnServiceEvent;

        event EventHandler OnClose;

        void DisСonnect();

        /// <summary>
        /// SyncZone.Site and Client have the same values as Central and Inner, so this dictionary
        /// can hold at most two distinct keys.
        /// </summary>
        IDictionary<SyncZone, string> GetSyncZoneConfig();

        void GenerateEvent(MEvent newEvent);

        /// <summary>
        /// EventRequestType has the single member FromTo, so every request is a window between
        /// dtFrom and dtTo.
        /// </summary>
        EventsDataSet GetEventsByFilter(int[] idsEvent, EventRequestType requestType, DateTime dtFrom, DateTime dtTo);

        #endregion

        #region Настройки, модели данных, обслуживание

        LocalCCInfo GetLocalCCInfo();

        IDictionary<string, string> GetSystemOptions(string[] options);

        ResultOperation SetSystemOptions(IDictionary<string, string> options);

        ResultOperation SetLayersChange(ModesLayerChange[] change);

        ResultOperation ExecuteMaintainDB();

        /// <summary>
        /// Both calls work on arrays of the base type DataModel, so a caller casts each result to
        /// the concrete model type that its query asked for.
        /// </summary>
        DataModel[] GetModelData(DataQuery query);

        ResultOperation SetModelData(DataModel[] models);

        ResultOperation ExportDataToCK(DateTime date, ExportToCKDataType exportType, string clientId, int[] types);

        /// <summary>
        /// The zone arrives as a plain int: (int)SyncZone.Central is 0 and (int)SyncZone.Inner is
        /// 1.
        /// </summary>
        DateTime GetMetaDataVersion(int syncZone);

        MetadataDataSet GetMetadata();

        EquipmentsDataSet GetEquipmentsByDay(DateTime dt, int workMode);

        #endregion

        #region Шлюз и оригиналы

        ResultOperation SaveOriginal(DateTime dtTarget, int type, int idGate, DateTime dt, byte[] data, byte[] soResponse, string sender);

        ResultOperation ImportOriginal(DateTime dtTarget, int type, DateTime dt, byte[] data, byte[] soResponse, Guid importer, Guid autor, int autorNumber);

        ResultOperation ImportOriginalData(int id);

        string[] CurrentCL();

        GateConnectionParam[] GetConnectionParams();

        /// <summary>
        /// Changed or new records and the ids of removed ones travel in one call, and SetGates
        /// below takes the same pair.
        /// </summary>
        ResultOperation SetConnectionParams(GateConnectionParam[] modifed, int[] removed);

        GateWay[] GetGates();

        ResultOperation SetGates(GateWay[] modifedGates, int[] removed);

        GateTaskVersion[] GetActualVersion();

        GateTaskVersion[] GetBackVersionByDay(DateTime dt, string clientId);

        GateTaskVersion[] GetCurrentGatePlanVersionByDay(DateTime dt, string clientId);

        void SetAccComplete(GateTaskVersion[] task);

        GateTaskVersion[] GetAccToSend(string avalibleClientIdfiltre);

        CertificateDescriptor[] GetServerSertificates();

        string GetMaketOriginal(DateTime dtTarget, OriginalStorageType type, DateTime dt);

        void SetGateMaketAnswers(Guid[] mridMakets, string[] answers, string[] comments);

        #endregion

        #region Макеты

        ResultOperation SetMaket53500(MaketListDataSet makets);

        ResultOperation AcceptMaket53500(Guid maketUid, int[] objInners, DateTime dt, int idLayer, bool partialAccept);

        ResultOperation CancelAcceptMaket53500(Guid maketUid);

        /// <summary>
        /// ModesUtils.StatePostedToString and StateProceedToString turn these states into their
        /// plain member names for messages.
        /// </summary>
        ResultOperation ChangeMaketStatePosted53500(Guid maketUid, StatePosted newStatePosted, string causeChangeState);

        ResultOperation ChangeMaketStateProceed53500(Guid maketUid, StateProceed newStateProceed);

        /// <summary>
        /// The result is nullable, so check HasValue before reading the Guid.
        /// </summary>
        Guid? GetLastMaketByParam(string clientId, int task, DateTime dtTarget, int maketFolder);

        string[] GetStationUnSendMaketByDate(DateTime dtTarget, int task, int? idArea);

        ResultOperation SetMaketOffLine(MaketListDataSet makets);

        ResultOperation DeleteMaketOffLine(Guid[] makets, ModelType modelType);

        MaketMaketOffLineCross[] GetMaketMaketOffLineCross(Guid[] maketsUid);

        ResultOperation AcceptMaketOffLine(Guid maketUid, int[] objInners, DateTime dt, int idLayer, bool partialAccept);

        ResultOperation CancelAcceptMaketOffLine(Guid maketUid);

        ResultOperation ChangeMaketStateProceedOffLine(Guid maketUid, StateProceed newStateProceed);

        #endregion

        #region Метаданные и модули

        /// <summary>
        /// There are fifteen positional arguments, several of them ints or bools, so named
        /// arguments make calls easier to check; const_ has an underscore because const is a C#
        /// keyword.
        /// </summary>
        ResultOperation AddVarParam(int idObjectType, int idParam, bool const_, DateTime dt1, DateTime? dt2, bool input, bool required, int? defSource, string defVal, int idSource, int order, string description, int[] idAreas, int step, int[] idTasks);

        ResultOperation AddParam(string paramName, int paramIdValueType, string paramXmlTag);

        ResultOperation DelParam(int id);

        ResultOperation DelVarParam(int idObjectTypeParam);

        ResultOperation EditVarParam(VarParamPropertyes[] varReincarnations);

        ModulesDataSet GetRawLocalModules(bool isLocalModules);

        ResultOperation UpdateRawLocalModules(ModulesDataSet modules, bool isLocalModules, bool isIdentity);

        EnumValueType[] GetLocalEnumTypes();

        ResultOperation SetLocalEnumTypes(EnumValueType[] eTypes);

        #endregion

        #region Данные 53500 и блокировки

        ResultOperation SetData53500(DataDataSet data);

        void SetComment53500(int objInner, int idPar, DateTime dt, int idLayer, string comment);

        CommentInfo GetComment53500(int objInner, int idPar, DateTime dt, int idLayer);

        HistoryValue[] GetHistory53500(int objInner, int idPar, DateTime dt);

        ResultOperation DeleteData53500(int[] objInners, int idLayer, int idSource, DateTime dt);

        /// <summary>
        /// ResetStation takes the same List&lt;TaskToLock&gt; shape as BlockStations, but only
        /// BlockStations reports the outcome as InfoLock entries.
        /// </summary>
        List<InfoLock> BlockStations(List<TaskToLock> stationsToLock);

        void ResetStation(List<TaskToLock> stationsToLock);

        #endregion

        #region Отчеты

        List<ReportDef> GetReportDefinitions();

        /// <summary>
        /// The ref parameter lets the implementation replace the caller's ReportDef with another
        /// instance, so read the variable again after the call instead of keeping an older
        /// reference.
        /// </summary>
        void ChangeReportDefinition(ref ReportDef reportDef);

        Stream GenerateReport(string reportType, ReportDef reportDef);

        ReportDef AddReport(string name, byte[] report);

        void RemoveReport(int reportId);

        void ChangeReportDescription(int reportId, string description);

        void ChangeReportMacros(int reportId, string macros);

        #endregion

        #region Пользователи

        CardRole[] GetAllRoles();

        CardUser[] GetAllUsers();

        CardUser[] GetUsers(string[] logins);

        void SetUsers(CardUser[] users);

        void RemoveUsers(string[] ids);

        #endregion

        #region Бизнес-процессы

        BPStationState[] GetSendAbleProcesses(DateTime dtFrom, DateTime dtTo, ModesTaskType targetTask);

        ResultOperation DeleteMaket(DateTime dtTarget, int idInner);

        ResultOperation StopBP(int idBP);

        /// <summary>
        /// inner is nullable here but required in BlockBProcess, where idTask is nullable instead.
        /// </summary>
        ResultOperation UnBlockBProcess(int? inner, DateTime dt, bool forced);

        ResultOperation BlockBProcess(int inner, DateTime dt, int? idTask);

        List<BusinessProcess> GetModel();

        ResultOperation SetModel(List<BusinessProcess> bps);

        ResultOperation SetBPContent(BPRefine[] bpr);

        List<BusinessProcess> GetModelByUser();

        List<BPStationState> GetActiveBusinessProcess(DateTime dtStart, DateTime dtEnd);

        BPStationState GetBPStationStage(int idInner, DateTime dt);

        ResultOperation SetBPStationStage(int idInner, int idStage, DateTime dt, Guid? mrid, string comment, int idPH);

        ResultOperation DeleteBPByDay(int idInner, DateTime dt);

        #endregion
    }
}
