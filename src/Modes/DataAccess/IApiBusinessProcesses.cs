/*
 * Declares the business-process contract for stations: sending commands, blocking and unblocking,
 * reading and replacing the process model, and reading or setting a station's stage for a day.
 */
using System;
using System.Collections.Generic;
using Modes.Common;

namespace Modes.DataAccess
{
    /// <summary>
    /// Бизнес-процессы станций.
    /// </summary>
    public interface IApiBusinessProcesses
    {
        void ProceedCommandToDpc(int ID_INNEROBJECT, int ID_PARAM, int? VALUE, int ID_LAYER_BEFORE, DateTime DT, int ID_SIMULATIONTYPE, bool isOverride);

        BPStationState[] GetSendAbleProcesses(DateTime dtFrom, DateTime dtTo, ModesTaskType TargetTask);

        ResultOperation DeleteMaket(DateTime DtTarget, int idInner);

        ResultOperation StopBP(int IdBP);

        /// <summary>
        /// The inner argument may be null and Forced defaults to false.
        /// </summary>
        ResultOperation UnBlockBProcess(int? inner, DateTime dt, bool Forced = false);

        /// <summary>
        /// Unlike UnBlockBProcess, this requires a concrete inner and takes an optional idTask
        /// instead.
        /// </summary>
        ResultOperation BlockBProcess(int inner, DateTime dt, int? idTask);

        List<BusinessProcess> GetModel();

        ResultOperation SetModel(List<BusinessProcess> BPs);

        ResultOperation SetBPContent(BPRefine[] BPr);

        List<BusinessProcess> GetModelByUser();

        List<BPStationState> GetActiveBusinessProcess(DateTime dtStart, DateTime dtEnd);

        BPStationState GetBPStationStage(int idInner, DateTime dt);

        /// <summary>
        /// Only Mrid is optional (Guid?); idStage, dt, comment and idPH are always passed.
        /// </summary>
        ResultOperation SetBPStationStage(int idInner, int idStage, DateTime dt, Guid? Mrid, string comment, int idPH);

        ResultOperation DeleteBPByDay(int idInner, DateTime dt);
    }
}
