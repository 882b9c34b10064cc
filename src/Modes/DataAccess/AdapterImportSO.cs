using System;
using Modes.Common;
using Modes.DataAccess.OriginalsArchive;
using Modes.NetAccess;

namespace Modes.DataAccess
{
    /// <summary>
    /// Прием данных шлюза (плановых графиков и макетов обратного хода) в автономной работе.
    /// </summary>
    public class AdapterImportSO
    {
        private readonly IServiceClient _serviceClient;
        private readonly IManagerMaketList _managerMaketList;
        private readonly IManagerOptions _managerOptions;
        private readonly AdapterModules _adapterModules;
        private readonly ManagerOriginalsArchiveCE _managerOriginals;
        private readonly AdapterEvents _adapterEvents;
        private readonly IManagerEquipment _managerEquipment;
        private readonly IManagerMetadata _managerMetadata;
        private readonly IManagerPlans _managerPlans;
        private readonly AdapterSdc _adapterSdc;

        public AdapterImportSO(IServiceClient serviceClient, IManagerMaketList managerMaketList, IManagerOptions managerOptions, AdapterModules adapterModules,
            ManagerOriginalsArchiveCE managerOriginals, AdapterEvents adapterEvents, IManagerEquipment managerEquipment, IManagerMetadata managerMetadata,
            IManagerPlans managerPlans, AdapterSdc adapterSdc)
        {
            _serviceClient = serviceClient;
            _managerMaketList = managerMaketList;
            _managerOptions = managerOptions;
            _adapterModules = adapterModules;
            _managerOriginals = managerOriginals;
            _adapterEvents = adapterEvents;
            _managerEquipment = managerEquipment;
            _managerMetadata = managerMetadata;
            _managerPlans = managerPlans;
            _adapterSdc = adapterSdc;
        }

        /// <summary>
        /// Прием планового графика; тип графика возвращается в planType.
        /// Результат удачного приема - ResultOperationSaveOriginal.
        /// </summary>
        public ResultOperation importPBR(DateTime dtTarget, OriginalStorageType type, int idGate, DateTime dt, byte[] data, byte[] soResponse,
            Guid? importer, Guid? author, ref PlanType planType, bool isLocal)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Прием макета обратного хода; идентификатор, задача и слой макета возвращаются в mrid, task, layer.
        /// Результат удачного приема - ResultOperationSaveOriginal.
        /// </summary>
        public ResultOperation importMaket(DateTime dtTarget, OriginalStorageType type, int idGate, DateTime dt, byte[] data, byte[] soResponse,
            Guid? importer, Guid? author, string sender, ref Guid mrid, ref ModesTaskType task, ref int layer, bool isLocal)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Сохранение оригинала в архив без разбора.
        /// </summary>
        public ResultOperation SaveOriginal(DateTime dtTarget, int type, int idGate, DateTime dt, byte[] data, byte[] soResponse)
        {
            throw new NotImplementedException();
        }

        public void ResetCash()
        {
            throw new NotImplementedException();
        }
    }
}
