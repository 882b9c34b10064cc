/*
 * Declares the members of the server connection that the manager proxies reach, grouped by proxy.
 * Calls tied to a data model take ModelType first, while the option, event, plan and Sdc calls
 * take no model argument. It forms one partial interface with IServiceClient.cs, so a class
 * implementing IServiceClient must supply the members of both files.
 */
using System;
using System.Collections.Generic;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using Modes.Sdc;

namespace Modes.NetAccess
{
    /// <summary>
    /// Члены, к которым обращаются менеджеры-прокси (Manager...Proxy, ManagerSdcProxy): у каждого
    /// то же имя и те же параметры, что у метода менеджера, и первым параметром модель данных,
    /// если прокси создан для модели.
    /// </summary>
    public partial interface IServiceClient
    {
        #region ManagerMetadataProxy, ManagerEquipmentsProxy

        MetadataDataSet GetMetadataByDay(ModelType modelType, DateTime dt, int idArea);

        EquipmentsDataSet GetEquipments(ModelType modelType);

        #endregion

        #region ManagerDataProxy

        DataDataSet GetActualDataForObjects(ModelType modelType, int[] objInners, DateTime dt, int sourceType, int idTask, int[] idParams);

        void Update(ModelType modelType, DataDataSet data, int userId, bool writeInHistory, bool overrideAuthRoles);

        DataDataSet GetHistory(ModelType modelType, int objInner, int idPar, DateTime dt);

        #endregion

        #region ManagerMaketListProxy

        /// <summary>
        /// This overload and the next select headers either by maket uids or by a dtFrom to dtTo
        /// range, while GetMakets below takes uids only.
        /// </summary>
        MaketListDataSet GetMaketHeaders(ModelType modelType, Guid[] makets);

        MaketListDataSet GetMaketHeaders(ModelType modelType, DateTime dtFrom, DateTime dtTo);

        MaketListDataSet GetMakets(ModelType modelType, Guid[] makets, bool withData);

        void UpdateMakets(ModelType modelType, MaketListDataSet makets, Guid[] deletedMakets, string author);

        #endregion

        #region ManagerOptionsProxy

        IList<ModesLayer> GetLayers();

        List<ModesLayer> GetLayersByArea(int idArea);

        ModesLayer GetModesLayerById(int idLayer);

        ModesTask GetModesTaskById(int idTask);

        LocalCCInfo GetLocalCCInfo(string login);

        List<ScheduleItem> GetSchedule();

        DateTime GetScheduleVersion();

        #endregion

        #region ManagerEventProxy

        IEventCategoryCollecton EventCategoryCollection { get; }

        #endregion

        #region ManagerModulesProxy

        DateTime GetVersionModule(ModelType modelType, bool isLocalModules, ModesModule module);

        List<ModuleDate> GetModuleFromDate(ModelType modelType, bool isLocalModules, ModesModule module, DateTime dt);

        #endregion

        #region ManagerPlansProxy

        /// <summary>
        /// The query is an array of groups, each a list of (date, plan type) pairs, and each result
        /// entry pairs a date with (string, PlanType) pairs; for example [[(day1, t1), (day2, t1)]]
        /// is one group covering two days of one plan type.
        /// </summary>
        KeyValuePair<DateTime, KeyValuePair<string, PlanType>[]>[] GetPlanNoData(KeyValuePair<DateTime, PlanType>[][] query);

        IList<PlanFactorItem> GetPlanFactors();

        IList<PlanInfoItem> GetPlanVersionsByStation(DateTime dt, int stationInner);

        /// <summary>
        /// Besides the values, the plan type and version reported as actual come back through the
        /// two out parameters, which the implementation must assign before returning.
        /// </summary>
        IEnumerable<PlanValueItem> GetPlanValuesActual(DateTime dtFrom, DateTime dtTo, HeaderEquipments genObject, out PlanType actualPlan, out DateTime actualVersion);

        IList<PlanValueItem> GetPlanByDay(DateTime day, PlanType[] types, HeaderEquipments[] genObjects);

        #endregion

        #region ManagerSdcProxy

        /// <summary>
        /// Data-returning Sdc calls wrap their payload in ResultOperation&lt;T&gt;: Result carries
        /// the data, and Completed and Message report the outcome.
        /// </summary>
        ResultOperation<SdcListItem[]> GetSdcList(DateTime dt1, DateTime dt2, string[] gouIds);

        ResultOperation<SdcPackAgrInfo[]> GetSdcPackAgrInfo(DateTime day, int idGate);

        ResultOperation<SdcListItem[]> GetSdcByUid(IList<Guid> uids);

        ResultOperation<SdcPackAgrInfo> GetSdcPackAgrInfoByUid(Guid uid);

        ResultOperation<SdcChangeInfo[]> GetSdcHistoryByUid(IList<Guid> uids);

        GateTaskVersion[] GetSdcVersionByDay(DateTime dt, SdcPurpose purpose, string clientId);

        /// <summary>
        /// The type name is written in full because the ResultOperation returned in
        /// IServiceClient.cs is a different type; this one carries only Completed and Message.
        /// </summary>
        Modes.Sdc.ResultOperation SetSdcPackDeliveryState(Guid packUid, SdcPackDeliveredState state, DateTime dt, string message, string user);

        Modes.Sdc.ResultOperation SetSdcProceedState(SdcListItem[] items, string user);

        Modes.Sdc.ResultOperation SetSdcPackProceedState(SdcPackAgrInfo sdcPack, string user);

        #endregion
    }
}
