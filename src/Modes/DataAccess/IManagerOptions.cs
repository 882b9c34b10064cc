using System;
using System.Collections.Generic;
using Modes.Common;

namespace Modes.DataAccess
{
    /// <summary>
    /// Настройки системы: слои, задачи, центр управления, расписание опроса шлюза.
    /// </summary>
    public interface IManagerOptions
    {
        IList<ModesLayer> GetLayers();

        List<ModesLayer> GetLayersByArea(int idArea);

        ModesLayer GetModesLayerById(int idLayer);

        ModesTask GetModesTaskById(int idTask);

        LocalCCInfo GetLocalCCInfo(string login);

        List<ScheduleItem> GetSchedule();

        DateTime GetScheduleVersion();
    }
}
