/*
 * Holds the managers of the current connection for gate interaction. SetManagers replaces every
 * reference at once, and any argument may be null.
 */
using Modes.DataAccess;
using Modes.DataAccess.GraphInitialization;
using Modes.DataAccess.News;
using Modes.DataAccess.Sdc;

namespace Modes.BusinessLogic.SOInteraction
{
    /// <summary>
    /// Взаимодействие со шлюзом СО: получает менеджеры текущего подключения.
    /// </summary>
    public class SOInteractionManager
    {
        private IManagerPlans _managerPlans;
        private IManagerBack _managerBack;
        private IManagerOptions _managerOptions;
        private ManagerNews _managerNews;
        private ManagerGI _managerGI;
        private IManagerEquipment _managerEquipment;
        private IManagerMetadata _managerMetadata;
        private IManagerModules _managerModules;
        private IManagerGate _managerGate;
        private ManagerSdcProxy _managerSdc;
        private IApiGateConnect _apiGateConnect;

        /// <summary>
        /// Менеджеры подключения (в работе через сервер часть из них null).
        /// </summary>
        public void SetManagers(IManagerPlans managerPlans, IManagerBack managerBack, IManagerOptions managerOptions, ManagerNews managerNews,
            ManagerGI managerGI, IManagerEquipment managerEquipment, IManagerMetadata managerMetadata, IManagerModules managerModules,
            IManagerGate managerGate, ManagerSdcProxy managerSdc, IApiGateConnect apiGateConnect)
        {
            // Every field is overwritten on each call without checks. Passing null drops the
            // manager set earlier, so callers must supply the full set each time.
            _managerPlans = managerPlans;
            _managerBack = managerBack;
            _managerOptions = managerOptions;
            _managerNews = managerNews;
            _managerGI = managerGI;
            _managerEquipment = managerEquipment;
            _managerMetadata = managerMetadata;
            _managerModules = managerModules;
            _managerGate = managerGate;
            _managerSdc = managerSdc;
            _apiGateConnect = apiGateConnect;
        }
    }
}
