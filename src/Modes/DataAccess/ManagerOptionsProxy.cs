/*
 * Serves layers, tasks, control-centre info and the gate schedule by forwarding each call
 * unchanged to a remote service client, which is the only state held. No caching, conversion or
 * validation happens here, so results, nulls and exceptions are whatever the service client
 * produces.
 */
using System;
using System.Collections.Generic;
using Modes.Common;
using Modes.NetAccess;

namespace Modes.DataAccess
{
    /// <summary>
    /// Настройки системы с сервера.
    /// </summary>
    public class ManagerOptionsProxy : IManagerOptions
    {
        private readonly IServiceClient _serviceClient;

        public ManagerOptionsProxy(IServiceClient serviceClient)
        {
            _serviceClient = serviceClient;
        }

        public IList<ModesLayer> GetLayers()
        {
            return _serviceClient.GetLayers();
        }

        public List<ModesLayer> GetLayersByArea(int idArea)
        {
            return _serviceClient.GetLayersByArea(idArea);
        }

        public ModesLayer GetModesLayerById(int idLayer)
        {
            return _serviceClient.GetModesLayerById(idLayer);
        }

        public ModesTask GetModesTaskById(int idTask)
        {
            return _serviceClient.GetModesTaskById(idTask);
        }

        public LocalCCInfo GetLocalCCInfo(string login)
        {
            // The login is passed on to the service, unlike the local ManagerOptions, which does
            // not filter by it.
            return _serviceClient.GetLocalCCInfo(login);
        }

        public List<ScheduleItem> GetSchedule()
        {
            return _serviceClient.GetSchedule();
        }

        public DateTime GetScheduleVersion()
        {
            return _serviceClient.GetScheduleVersion();
        }
    }
}
