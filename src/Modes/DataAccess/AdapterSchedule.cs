/*
 * Reads the gateway polling schedule and its version from the options manager, forwarding each
 * call unchanged and keeping no copy of the result.
 */
using System;
using System.Collections.Generic;

namespace Modes.DataAccess
{
    /// <summary>
    /// Расписание опроса шлюза.
    /// </summary>
    public class AdapterSchedule
    {
        private readonly IManagerOptions _managerOptions;

        public AdapterSchedule(IManagerOptions managerOptions)
        {
            _managerOptions = managerOptions;
        }

        public List<ScheduleItem> GetSchedule()
        {
            return _managerOptions.GetSchedule();
        }

        public DateTime GetScheduleVersion()
        {
            return _managerOptions.GetScheduleVersion();
        }
    }
}
