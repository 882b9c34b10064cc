/*
 * Serves the maket list from the server instead of a local database. Each method passes the model
 * type fixed at construction, together with its own arguments, to the service client and returns
 * the client's result directly. Both this class and ManagerMaketList implement IManagerMaketList,
 * so either one can back its callers.
 */
using System;
using Modes.NetAccess;

namespace Modes.DataAccess
{
    /// <summary>
    /// Список макетов на сервере.
    /// </summary>
    public class ManagerMaketListProxy : IManagerMaketList
    {
        private readonly IServiceClient _serviceClient;
        private readonly ModelType _modelType;

        public ManagerMaketListProxy(IServiceClient serviceClient, ModelType modelType)
        {
            _serviceClient = serviceClient;
            _modelType = modelType;
        }

        public MaketListDataSet GetMaketHeaders(params Guid[] makets)
        {
            return _serviceClient.GetMaketHeaders(_modelType, makets);
        }

        public MaketListDataSet GetMaketHeaders(DateTime dtFrom, DateTime dtTo)
        {
            return _serviceClient.GetMaketHeaders(_modelType, dtFrom, dtTo);
        }

        public MaketListDataSet GetMakets(Guid[] makets, bool withData)
        {
            return _serviceClient.GetMakets(_modelType, makets, withData);
        }

        public void UpdateMakets(MaketListDataSet makets, Guid[] deletedMakets, string author)
        {
            _serviceClient.UpdateMakets(_modelType, makets, deletedMakets, author);
        }
    }
}
