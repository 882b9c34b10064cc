/*
 * Forwards SDC list and pack requests to an injected IServiceClient. Each method passes its
 * arguments through unchanged and returns the service's result as is, with no caching, conversion
 * or argument checks of its own. The query methods return ResultOperation wrappers, except
 * GetSdcVersionByDay, which returns a bare array. The three Set methods return the non-generic
 * Modes.Sdc.ResultOperation.
 */
using System;
using System.Collections.Generic;
using Modes.Common;
using Modes.NetAccess;
using Modes.Sdc;

namespace Modes.DataAccess.Sdc
{
    /// <summary>
    /// Списки и пакеты СДК на сервере.
    /// </summary>
    public class ManagerSdcProxy
    {
        /// <summary>
        /// This is the only state the class holds. It is set once in the constructor, and every
        /// call goes through it.
        /// </summary>
        private readonly IServiceClient _serviceClient;

        public ManagerSdcProxy(IServiceClient serviceClient)
        {
            _serviceClient = serviceClient;
        }

        public ResultOperation<SdcListItem[]> GetSdcList(DateTime dt1, DateTime dt2, string[] gouIds)
        {
            return _serviceClient.GetSdcList(dt1, dt2, gouIds);
        }

        public ResultOperation<SdcPackAgrInfo[]> GetSdcPackAgrInfo(DateTime day, int idGate)
        {
            return _serviceClient.GetSdcPackAgrInfo(day, idGate);
        }

        public ResultOperation<SdcListItem[]> GetSdcByUid(IList<Guid> uids)
        {
            return _serviceClient.GetSdcByUid(uids);
        }

        public ResultOperation<SdcPackAgrInfo> GetSdcPackAgrInfoByUid(Guid uid)
        {
            return _serviceClient.GetSdcPackAgrInfoByUid(uid);
        }

        public ResultOperation<SdcChangeInfo[]> GetSdcHistoryByUid(IList<Guid> uids)
        {
            return _serviceClient.GetSdcHistoryByUid(uids);
        }

        /// <summary>
        /// Unlike the other queries, this returns the service's array directly, so the caller
        /// receives no ResultOperation status to check.
        /// </summary>
        public GateTaskVersion[] GetSdcVersionByDay(DateTime dt, SdcPurpose purpose, string clientId)
        {
            return _serviceClient.GetSdcVersionByDay(dt, purpose, clientId);
        }

        /// <summary>
        /// The state change is identified only by packUid. The dt, message and user values are
        /// passed along to the service as given.
        /// </summary>
        public Modes.Sdc.ResultOperation SetSdcPackDeliveryState(Guid packUid, SdcPackDeliveredState state, DateTime dt, string message, string user)
        {
            return _serviceClient.SetSdcPackDeliveryState(packUid, state, dt, message, user);
        }

        public Modes.Sdc.ResultOperation SetSdcProceedState(SdcListItem[] items, string user)
        {
            return _serviceClient.SetSdcProceedState(items, user);
        }

        public Modes.Sdc.ResultOperation SetSdcPackProceedState(SdcPackAgrInfo sdcPack, string user)
        {
            return _serviceClient.SetSdcPackProceedState(sdcPack, user);
        }
    }
}
