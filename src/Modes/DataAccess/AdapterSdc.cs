/*
 * Forwards every query for SDC lists, packages and history, and every delivery or processing state
 * update, to ManagerSdcProxy with the arguments unchanged. Results come back as the proxy returns
 * them, wrapped in ResultOperation or as version arrays, without inspection. The adapter holds
 * nothing but the proxy, so repeated calls always reach it.
 */
using System;
using System.Collections.Generic;
using Modes.Common;
using Modes.DataAccess.Sdc;
using Modes.Sdc;

namespace Modes.DataAccess
{
    /// <summary>
    /// Доступ к спискам и пакетам СДК.
    /// </summary>
    public class AdapterSdc
    {
        private readonly ManagerSdcProxy _managerSdc;

        public AdapterSdc(ManagerSdcProxy managerSdc)
        {
            _managerSdc = managerSdc;
        }

        public ResultOperation<SdcListItem[]> GetSdcList(DateTime dt1, DateTime dt2, string[] gouIds)
        {
            return _managerSdc.GetSdcList(dt1, dt2, gouIds);
        }

        public ResultOperation<SdcPackAgrInfo[]> GetSdcPackAgrInfo(DateTime day, int idGate)
        {
            return _managerSdc.GetSdcPackAgrInfo(day, idGate);
        }

        public ResultOperation<SdcListItem[]> GetSdcByUid(IList<Guid> uids)
        {
            return _managerSdc.GetSdcByUid(uids);
        }

        public ResultOperation<SdcPackAgrInfo> GetSdcPackAgrInfoByUid(Guid uid)
        {
            return _managerSdc.GetSdcPackAgrInfoByUid(uid);
        }

        public ResultOperation<SdcChangeInfo[]> GetSdcHistoryByUid(IList<Guid> uids)
        {
            return _managerSdc.GetSdcHistoryByUid(uids);
        }

        public GateTaskVersion[] GetSdcVersionByDay(DateTime dt, SdcPurpose purpose, string clientId)
        {
            return _managerSdc.GetSdcVersionByDay(dt, purpose, clientId);
        }

        /// <summary>
        /// Setters return the non-generic Modes.Sdc.ResultOperation, unlike the readers, which
        /// return a generic ResultOperation with a payload.
        /// </summary>
        public Modes.Sdc.ResultOperation SetSdcPackDeliveryState(Guid packUid, SdcPackDeliveredState state, DateTime dt, string message, string user)
        {
            return _managerSdc.SetSdcPackDeliveryState(packUid, state, dt, message, user);
        }

        public Modes.Sdc.ResultOperation SetSdcProceedState(SdcListItem[] items, string user)
        {
            return _managerSdc.SetSdcProceedState(items, user);
        }

        public Modes.Sdc.ResultOperation SetSdcPackProceedState(SdcPackAgrInfo sdcPack, string user)
        {
            return _managerSdc.SetSdcPackProceedState(sdcPack, user);
        }
    }
}
