/*
 * Fetches the full equipment dataset from the server through the service client, always for the
 * model type fixed at construction.
 */
using Modes.NetAccess;

namespace Modes.DataAccess
{
    /// <summary>
    /// Оборудование с сервера.
    /// </summary>
    public class ManagerEquipmentsProxy : IManagerEquipment
    {
        private readonly IServiceClient _serviceClient;
        private readonly ModelType _modelType;

        public ManagerEquipmentsProxy(IServiceClient serviceClient, ModelType modelType)
        {
            _serviceClient = serviceClient;
            _modelType = modelType;
        }

        public EquipmentsDataSet GetEquipments()
        {
            return _serviceClient.GetEquipments(_modelType);
        }
    }
}
