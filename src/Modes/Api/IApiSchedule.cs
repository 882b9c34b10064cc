/*
 * Contract for schedules: the export schedule read and written as a pair, power setting plans, and
 * the schedule list with its version timestamp.
 */
using System;
using System.Collections.Generic;
using Modes.Common;
using Modes.Common.PowerPlans;

namespace Modes.Api
{
    /// <summary>
    /// Расписания: выгрузка в ЦК, планы установки мощности, опрос шлюза.
    /// </summary>
    public interface IApiSchedule
    {
        CKExportShedule GetCKExportShedule();

        ResultOperation SetCKExportShedule(CKExportShedule shedule);

        IList<PowerSettingPlanClient> GetPowerSettingPlans(IList<int> idInners, int step);

        /// <summary>
        /// Same result type as GetPowerSettingPlans, but the items are selected by plan id instead
        /// of by idInner.
        /// </summary>
        IList<PowerSettingPlanClient> GetPowerSettingPlansByIdPlan(IList<int> ids, int step);

        DefaultPowerPlan GetDefaultPowerPlan(DateTime dt, int idInner, int step, int idSyncZone, int idLayer);

        void SetPowerPlan(FillObjectsRequest request);

        List<ScheduleItem> GetSchedule();

        DateTime GetScheduleVersion();
    }
}
