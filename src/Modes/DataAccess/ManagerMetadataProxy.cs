/*
 * Gets metadata from the server by forwarding to the service client. The version request sends the
 * zone alone, while the day request also sends the model type fixed at construction.
 */
using System;
using Modes.NetAccess;

namespace Modes.DataAccess
{
    /// <summary>
    /// Метаданные с сервера.
    /// </summary>
    public class ManagerMetadataProxy : IManagerMetadata
    {
        private readonly IServiceClient _serviceClient;
        private readonly ModelType _modelType;

        public ManagerMetadataProxy(IServiceClient serviceClient, ModelType modelType)
        {
            _serviceClient = serviceClient;
            _modelType = modelType;
        }

        public DateTime GetMetaDataVersion(int syncZone)
        {
            return _serviceClient.GetMetaDataVersion(syncZone);
        }

        public MetadataDataSet GetMetadataByDay(DateTime dt, int idArea)
        {
            return _serviceClient.GetMetadataByDay(_modelType, dt, idArea);
        }
    }
}
