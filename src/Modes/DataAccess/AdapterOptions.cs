using System.Collections.Generic;
using Modes.Common;

namespace Modes.DataAccess
{
    /// <summary>
    /// Доступ к настройкам системы: слои, задачи, центр управления.
    /// </summary>
    public class AdapterOptions
    {
        private readonly IManagerOptions _managerOptions;

        public AdapterOptions(IManagerOptions managerOptions)
        {
            _managerOptions = managerOptions;
        }

        public IList<ModesLayer> GetLayers()
        {
            return _managerOptions.GetLayers();
        }

        public List<ModesLayer> GetLayersByArea(int idArea)
        {
            return _managerOptions.GetLayersByArea(idArea);
        }

        public ModesLayer GetModesLayerById(int idLayer)
        {
            return _managerOptions.GetModesLayerById(idLayer);
        }

        public ModesTask GetModesTaskById(int idTask)
        {
            return _managerOptions.GetModesTaskById(idTask);
        }

        public LocalCCInfo GetLocalCCInfo(string login)
        {
            return _managerOptions.GetLocalCCInfo(login);
        }

        /// <summary>
        /// Сброс кэша настроек. Адаптер ничего не кэширует: каждый вызов идет к менеджеру.
        /// </summary>
        public void ResetCash()
        {
        }
    }
}
