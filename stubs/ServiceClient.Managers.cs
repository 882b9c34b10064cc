// Stand-in for the central Modes server (Modes.NetAccess.ServiceClient): the members that the
// manager proxies (Manager...Proxy, ManagerSdcProxy) forward to. See ServiceClient.cs; the stand-in
// comes with a later issue, until then every member throws NotImplementedException.
using System;
using System.Collections.Generic;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using Modes.Sdc;

namespace Modes.NetAccess
{
    public partial class ServiceClient
    {
        #region ManagerMetadataProxy, ManagerEquipmentsProxy

        public MetadataDataSet GetMetadataByDay(ModelType modelType, DateTime dt, int idArea)
        {
            throw new NotImplementedException();
        }

        public EquipmentsDataSet GetEquipments(ModelType modelType)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region ManagerDataProxy

        public DataDataSet GetActualDataForObjects(ModelType modelType, int[] objInners, DateTime dt, int sourceType, int idTask, int[] idParams)
        {
            throw new NotImplementedException();
        }

        public void Update(ModelType modelType, DataDataSet data, int userId, bool writeInHistory, bool overrideAuthRoles)
        {
            throw new NotImplementedException();
        }

        public DataDataSet GetHistory(ModelType modelType, int objInner, int idPar, DateTime dt)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region ManagerMaketListProxy

        public MaketListDataSet GetMaketHeaders(ModelType modelType, Guid[] makets)
        {
            throw new NotImplementedException();
        }

        public void UpdateMakets(ModelType modelType, MaketListDataSet makets, Guid[] deletedMakets, string author)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region ManagerOptionsProxy

        public IList<ModesLayer> GetLayers()
        {
            throw new NotImplementedException();
        }

        public List<ModesLayer> GetLayersByArea(int idArea)
        {
            throw new NotImplementedException();
        }

        public ModesLayer GetModesLayerById(int idLayer)
        {
            throw new NotImplementedException();
        }

        public ModesTask GetModesTaskById(int idTask)
        {
            throw new NotImplementedException();
        }

        public LocalCCInfo GetLocalCCInfo(string login)
        {
            throw new NotImplementedException();
        }

        public List<ScheduleItem> GetSchedule()
        {
            throw new NotImplementedException();
        }

        public DateTime GetScheduleVersion()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region ManagerEventProxy

        public IEventCategoryCollecton EventCategoryCollection
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region ManagerModulesProxy

        public DateTime GetVersionModule(ModelType modelType, bool isLocalModules, ModesModule module)
        {
            throw new NotImplementedException();
        }

        public List<ModuleDate> GetModuleFromDate(ModelType modelType, bool isLocalModules, ModesModule module, DateTime dt)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region ManagerPlansProxy

        public KeyValuePair<DateTime, KeyValuePair<string, PlanType>[]>[] GetPlanNoData(KeyValuePair<DateTime, PlanType>[][] query)
        {
            throw new NotImplementedException();
        }

        public IList<PlanFactorItem> GetPlanFactors()
        {
            throw new NotImplementedException();
        }

        public IList<PlanInfoItem> GetPlanVersionsByStation(DateTime dt, int stationInner)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<PlanValueItem> GetPlanValuesActual(DateTime dtFrom, DateTime dtTo, HeaderEquipments genObject, out PlanType actualPlan, out DateTime actualVersion)
        {
            throw new NotImplementedException();
        }

        public IList<PlanValueItem> GetPlanByDay(DateTime day, PlanType[] types, HeaderEquipments[] genObjects)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region ManagerSdcProxy

        public ResultOperation<SdcListItem[]> GetSdcList(DateTime dt1, DateTime dt2, string[] gouIds)
        {
            throw new NotImplementedException();
        }

        public ResultOperation<SdcPackAgrInfo[]> GetSdcPackAgrInfo(DateTime day, int idGate)
        {
            throw new NotImplementedException();
        }

        public ResultOperation<SdcListItem[]> GetSdcByUid(IList<Guid> uids)
        {
            throw new NotImplementedException();
        }

        public ResultOperation<SdcPackAgrInfo> GetSdcPackAgrInfoByUid(Guid uid)
        {
            throw new NotImplementedException();
        }

        public ResultOperation<SdcChangeInfo[]> GetSdcHistoryByUid(IList<Guid> uids)
        {
            throw new NotImplementedException();
        }

        public GateTaskVersion[] GetSdcVersionByDay(DateTime dt, SdcPurpose purpose, string clientId)
        {
            throw new NotImplementedException();
        }

        public Modes.Sdc.ResultOperation SetSdcPackDeliveryState(Guid packUid, SdcPackDeliveredState state, DateTime dt, string message, string user)
        {
            throw new NotImplementedException();
        }

        public Modes.Sdc.ResultOperation SetSdcProceedState(SdcListItem[] items, string user)
        {
            throw new NotImplementedException();
        }

        public Modes.Sdc.ResultOperation SetSdcPackProceedState(SdcPackAgrInfo sdcPack, string user)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
