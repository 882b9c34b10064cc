/*
 * Contract for report definitions and ZVK requests: report templates can be added, changed,
 * generated and removed, ZVK requests can be read, filtered, added and deleted, and the object
 * map, equipment list and transfer history are read or reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Modes.Common;
using Modes.DataAccess;

namespace Modes.Api
{
    /// <summary>
    /// Заявки на вывод из рабочего состояния (ЗВК) и отчёты.
    /// </summary>
    public interface IApiZVK
    {
        List<ReportDef> GetReportDefinitions();

        /// <summary>
        /// ReportDef is passed by ref, so an implementation can replace the caller's instance.
        /// </summary>
        void ChangeReportDefinition(ref ReportDef reportDef);

        Stream GenerateReport(string reportType, ReportDef reportDef);

        ReportDef AddReport(string name, byte[] report);

        void RemoveReport(int reportId);

        void ChangeReportDescription(int reportId, string description);

        void ChangeReportMacros(int reportId, string macros);

        IList<IZVKHeader> GetZVK53500ByFilter(DateTime dtBegin, DateTime dtEnd);

        IZVK GetZVK(long idZVK);

        /// <summary>
        /// objectType is nullable; each remaining filter is a list of integer ids.
        /// </summary>
        IList<IZVK> GetZVKByFilter(DateTime dtBegin, DateTime dtEnd, ModelType? objectType, List<int> objectInner,
            List<int> zvkWorkState, List<int> zvkUserState, List<int> zvkCat, List<int> repairType);

        /// <summary>
        /// All parameters are positional, and many neighbours share a type (DateTime?, string,
        /// int). A swapped argument still compiles. dtCreate and createDate are two separate
        /// DateTime parameters.
        /// </summary>
        ResultOperation AddZVK(int id, int idZVKEquipment, int repairType, DateTime dtCreate, int selfNumber, int alienNumber,
            string userState, string workState, string deviceState, DateTime createDate, DateTime? planDateBegin,
            DateTime? planDateEnd, DateTime? NeedRepairDateBegin, DateTime? NeedRepairDateEnd, DateTime? permitRepairDateBegin,
            DateTime? permitRepairDateEnd, DateTime? factRepairDateBegin, DateTime? factRepairDateEnd, string enterpriseName,
            int category, string condConstruction, int deviceTypeId, string contentWorks, string secureInstructions,
            string relayInstructions, string operationalInstructions, string remainInWork, string derivedFromWork,
            double power, double powerDown, string gtpgValues, int childDeviceId, int idZvkHost);

        ResultOperation DeleteZVK(long idZVK);

        IList<IZVKParamsMapItem> GetZVKParamsMap();

        IList<IZVKObjectMap> GetZVKObjectsMap();

        ResultOperation SetZVKObjectsMap(IList<IZVKObjectMap> zvkObjectsMap);

        ResultOperation ZVKSyncDictionary();

        IList<IZVKEquipment> ZVKGetEquipments();

        IList<IZVKTransferItem> ZVKGetHistoryTransfer();

        /// <summary>
        /// Each transfer item is addressed by the pair (id, idZvkHost), and the reset and delete
        /// calls below use the same pair.
        /// </summary>
        string ZVKGetTransferItem(int id, int idZvkHost);

        ResultOperation ZVKResetStatusTransferItem(int id, int idZvkHost);

        ResultOperation ZVKDeleteTransferItem(int id, int idZvkHost);
    }
}
