// Stand-in for the central Modes server and the connection to it (Modes.NetAccess.ServiceClient).
// The real client talks to the server over the network; this stand-in will answer in-process
// over a server database (see DESIGN.md). Until then every member throws NotImplementedException.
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
    /// Подключение к центральному серверу (заглушка).
    /// </summary>
    public partial class ServiceClient : IServiceClient
    {
        public ServiceClient()
        {
        }

        /// <summary>
        /// Подключение с учетной записью операционной системы.
        /// </summary>
        public void LocalADConnect(string serverName, ClientType client, bool useCompress)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Подключение по логину и паролю Modes.
        /// </summary>
        public void LocalMODESConnect(string serverName, ClientType client, string login, string password, bool useCompress)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Проверка доступности сервера по адресу.
        /// </summary>
        public bool IsServerAlive(string endPoint, bool useCompress)
        {
            throw new NotImplementedException();
        }

        #region Подключение и события

        public bool ChannelActive
        {
            get { throw new NotImplementedException(); }
        }

        public string ServerName
        {
            get { throw new NotImplementedException(); }
        }

        public ModesUserInfo UserInfoRoles
        {
            get { throw new NotImplementedException(); }
        }

        public IApiSynchronize IApiSynchronize
        {
            get { throw new NotImplementedException(); }
        }

        public event EventHandler<MEvent> OnServiceEvent;

        public event EventHandler OnClose;

        public void DisСonnect()
        {
            throw new NotImplementedException();
        }

        public IDictionary<SyncZone, string> GetSyncZoneConfig()
        {
            throw new NotImplementedException();
        }

        public void GenerateEvent(MEvent newEvent)
        {
            throw new NotImplementedException();
        }

        public EventsDataSet GetEventsByFilter(int[] idsEvent, EventRequestType requestType, DateTime dtFrom, DateTime dtTo)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Настройки, модели данных, обслуживание

        public LocalCCInfo GetLocalCCInfo()
        {
            throw new NotImplementedException();
        }

        public IDictionary<string, string> GetSystemOptions(string[] options)
        {
            throw new NotImplementedException();
        }

        public ResultOperation SetSystemOptions(IDictionary<string, string> options)
        {
            throw new NotImplementedException();
        }

        public ResultOperation SetLayersChange(ModesLayerChange[] change)
        {
            throw new NotImplementedException();
        }

        public ResultOperation ExecuteMaintainDB()
        {
            throw new NotImplementedException();
        }

        public DataModel[] GetModelData(DataQuery query)
        {
            throw new NotImplementedException();
        }

        public ResultOperation SetModelData(DataModel[] models)
        {
            throw new NotImplementedException();
        }

        public ResultOperation ExportDataToCK(DateTime date, ExportToCKDataType exportType, string clientId, int[] types)
        {
            throw new NotImplementedException();
        }

        public DateTime GetMetaDataVersion(int syncZone)
        {
            throw new NotImplementedException();
        }

        public MetadataDataSet GetMetadata()
        {
            throw new NotImplementedException();
        }

        public EquipmentsDataSet GetEquipmentsByDay(DateTime dt, int workMode)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Шлюз и оригиналы

        public ResultOperation SaveOriginal(DateTime dtTarget, int type, int idGate, DateTime dt, byte[] data, byte[] soResponse, string sender)
        {
            throw new NotImplementedException();
        }

        public ResultOperation ImportOriginal(DateTime dtTarget, int type, DateTime dt, byte[] data, byte[] soResponse, Guid importer, Guid autor, int autorNumber)
        {
            throw new NotImplementedException();
        }

        public ResultOperation ImportOriginalData(int id)
        {
            throw new NotImplementedException();
        }

        public string[] CurrentCL()
        {
            throw new NotImplementedException();
        }

        public GateConnectionParam[] GetConnectionParams()
        {
            throw new NotImplementedException();
        }

        public ResultOperation SetConnectionParams(GateConnectionParam[] modifed, int[] removed)
        {
            throw new NotImplementedException();
        }

        public GateWay[] GetGates()
        {
            throw new NotImplementedException();
        }

        public ResultOperation SetGates(GateWay[] modifedGates, int[] removed)
        {
            throw new NotImplementedException();
        }

        public GateTaskVersion[] GetActualVersion()
        {
            throw new NotImplementedException();
        }

        public GateTaskVersion[] GetBackVersionByDay(DateTime dt, string clientId)
        {
            throw new NotImplementedException();
        }

        public GateTaskVersion[] GetCurrentGatePlanVersionByDay(DateTime dt, string clientId)
        {
            throw new NotImplementedException();
        }

        public void SetAccComplete(GateTaskVersion[] task)
        {
            throw new NotImplementedException();
        }

        public GateTaskVersion[] GetAccToSend(string avalibleClientIdfiltre)
        {
            throw new NotImplementedException();
        }

        public CertificateDescriptor[] GetServerSertificates()
        {
            throw new NotImplementedException();
        }

        public string GetMaketOriginal(DateTime dtTarget, OriginalStorageType type, DateTime dt)
        {
            throw new NotImplementedException();
        }

        public void SetGateMaketAnswers(Guid[] mridMakets, string[] answers, string[] comments)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Макеты

        public ResultOperation SetMaket53500(MaketListDataSet makets)
        {
            throw new NotImplementedException();
        }

        public ResultOperation AcceptMaket53500(Guid maketUid, int[] objInners, DateTime dt, int idLayer, bool partialAccept)
        {
            throw new NotImplementedException();
        }

        public ResultOperation CancelAcceptMaket53500(Guid maketUid)
        {
            throw new NotImplementedException();
        }

        public ResultOperation ChangeMaketStatePosted53500(Guid maketUid, StatePosted newStatePosted, string causeChangeState)
        {
            throw new NotImplementedException();
        }

        public ResultOperation ChangeMaketStateProceed53500(Guid maketUid, StateProceed newStateProceed)
        {
            throw new NotImplementedException();
        }

        public Guid? GetLastMaketByParam(string clientId, int task, DateTime dtTarget, int maketFolder)
        {
            throw new NotImplementedException();
        }

        public string[] GetStationUnSendMaketByDate(DateTime dtTarget, int task, int? idArea)
        {
            throw new NotImplementedException();
        }

        public ResultOperation SetMaketOffLine(MaketListDataSet makets)
        {
            throw new NotImplementedException();
        }

        public ResultOperation DeleteMaketOffLine(Guid[] makets, ModelType modelType)
        {
            throw new NotImplementedException();
        }

        public MaketMaketOffLineCross[] GetMaketMaketOffLineCross(Guid[] maketsUid)
        {
            throw new NotImplementedException();
        }

        public ResultOperation AcceptMaketOffLine(Guid maketUid, int[] objInners, DateTime dt, int idLayer, bool partialAccept)
        {
            throw new NotImplementedException();
        }

        public ResultOperation CancelAcceptMaketOffLine(Guid maketUid)
        {
            throw new NotImplementedException();
        }

        public ResultOperation ChangeMaketStateProceedOffLine(Guid maketUid, StateProceed newStateProceed)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Метаданные и модули

        public ResultOperation AddVarParam(int idObjectType, int idParam, bool const_, DateTime dt1, DateTime? dt2, bool input, bool required, int? defSource, string defVal, int idSource, int order, string description, int[] idAreas, int step, int[] idTasks)
        {
            throw new NotImplementedException();
        }

        public ResultOperation AddParam(string paramName, int paramIdValueType, string paramXmlTag)
        {
            throw new NotImplementedException();
        }

        public ResultOperation DelParam(int id)
        {
            throw new NotImplementedException();
        }

        public ResultOperation DelVarParam(int idObjectTypeParam)
        {
            throw new NotImplementedException();
        }

        public ResultOperation EditVarParam(VarParamPropertyes[] varReincarnations)
        {
            throw new NotImplementedException();
        }

        public ModulesDataSet GetRawLocalModules(bool isLocalModules)
        {
            throw new NotImplementedException();
        }

        public ResultOperation UpdateRawLocalModules(ModulesDataSet modules, bool isLocalModules, bool isIdentity)
        {
            throw new NotImplementedException();
        }

        public EnumValueType[] GetLocalEnumTypes()
        {
            throw new NotImplementedException();
        }

        public ResultOperation SetLocalEnumTypes(EnumValueType[] eTypes)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Данные 53500 и блокировки

        public ResultOperation SetData53500(DataDataSet data)
        {
            throw new NotImplementedException();
        }

        public void SetComment53500(int objInner, int idPar, DateTime dt, int idLayer, string comment)
        {
            throw new NotImplementedException();
        }

        public CommentInfo GetComment53500(int objInner, int idPar, DateTime dt, int idLayer)
        {
            throw new NotImplementedException();
        }

        public HistoryValue[] GetHistory53500(int objInner, int idPar, DateTime dt)
        {
            throw new NotImplementedException();
        }

        public ResultOperation DeleteData53500(int[] objInners, int idLayer, int idSource, DateTime dt)
        {
            throw new NotImplementedException();
        }

        public List<InfoLock> BlockStations(List<TaskToLock> stationsToLock)
        {
            throw new NotImplementedException();
        }

        public void ResetStation(List<TaskToLock> stationsToLock)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Отчеты

        public List<ReportDef> GetReportDefinitions()
        {
            throw new NotImplementedException();
        }

        public void ChangeReportDefinition(ref ReportDef reportDef)
        {
            throw new NotImplementedException();
        }

        public Stream GenerateReport(string reportType, ReportDef reportDef)
        {
            throw new NotImplementedException();
        }

        public ReportDef AddReport(string name, byte[] report)
        {
            throw new NotImplementedException();
        }

        public void RemoveReport(int reportId)
        {
            throw new NotImplementedException();
        }

        public void ChangeReportDescription(int reportId, string description)
        {
            throw new NotImplementedException();
        }

        public void ChangeReportMacros(int reportId, string macros)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Пользователи

        public CardRole[] GetAllRoles()
        {
            throw new NotImplementedException();
        }

        public CardUser[] GetAllUsers()
        {
            throw new NotImplementedException();
        }

        public CardUser[] GetUsers(string[] logins)
        {
            throw new NotImplementedException();
        }

        public void SetUsers(CardUser[] users)
        {
            throw new NotImplementedException();
        }

        public void RemoveUsers(string[] ids)
        {
            throw new NotImplementedException();
        }
        #endregion

        #region Бизнес-процессы

        public BPStationState[] GetSendAbleProcesses(DateTime dtFrom, DateTime dtTo, ModesTaskType targetTask)
        {
            throw new NotImplementedException();
        }

        public ResultOperation DeleteMaket(DateTime dtTarget, int idInner)
        {
            throw new NotImplementedException();
        }

        public ResultOperation StopBP(int idBP)
        {
            throw new NotImplementedException();
        }

        public ResultOperation UnBlockBProcess(int? inner, DateTime dt, bool forced)
        {
            throw new NotImplementedException();
        }

        public ResultOperation BlockBProcess(int inner, DateTime dt, int? idTask)
        {
            throw new NotImplementedException();
        }

        public List<BusinessProcess> GetModel()
        {
            throw new NotImplementedException();
        }

        public ResultOperation SetModel(List<BusinessProcess> bps)
        {
            throw new NotImplementedException();
        }

        public ResultOperation SetBPContent(BPRefine[] bpr)
        {
            throw new NotImplementedException();
        }

        public List<BusinessProcess> GetModelByUser()
        {
            throw new NotImplementedException();
        }

        public List<BPStationState> GetActiveBusinessProcess(DateTime dtStart, DateTime dtEnd)
        {
            throw new NotImplementedException();
        }

        public BPStationState GetBPStationStage(int idInner, DateTime dt)
        {
            throw new NotImplementedException();
        }

        public ResultOperation SetBPStationStage(int idInner, int idStage, DateTime dt, Guid? mrid, string comment, int idPH)
        {
            throw new NotImplementedException();
        }

        public ResultOperation DeleteBPByDay(int idInner, DateTime dt)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
