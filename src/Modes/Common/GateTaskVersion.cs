using System;

namespace Modes.Common
{
    /// <summary>
    /// Версия данных задачи шлюза для клиента.
    /// </summary>
    public class GateTaskVersion
    {
        public GateTasks GateTask { get; set; }

        public string ClientId { get; set; }

        public string Description { get; set; }

        public DateTime Version { get; set; }
    }

    /// <summary>
    /// Задача шлюза.
    /// </summary>
    public enum GateTasks
    {
        Em
    }
}
