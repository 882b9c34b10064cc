// Stand-in for the central Modes server (Modes.NetAccess.ServiceClient), part: Core.
// See ServiceClient.cs: the stand-in answers in-process over the server database.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using Modes.BusinessLogic;
using Modes.Common;
using Modes.DataAccess;
using Modes.MdModules;
using Renteza.Modes.Event.Filtration;

namespace Modes.NetAccess
{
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
    }
}
