// Stand-in for the central Modes server (Modes.NetAccess.ServiceClient), part: Security.
// See ServiceClient.cs: the stand-in answers in-process over the server database.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using Modes.MdModules;
using Modes.Sdc;
using ResultOperation = Modes.Common.ResultOperation;
using Renteza.Modes.Event.Filtration;

namespace Modes.NetAccess
{
    public partial class ServiceClient
    {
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
    }
}
