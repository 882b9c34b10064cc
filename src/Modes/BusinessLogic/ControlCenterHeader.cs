using System.Collections.Generic;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Заголовок локального диспетчерского центра: его синхронные зоны.
    /// </summary>
    public class ControlCenterHeader
    {
        public List<SyncZoneInfo> SyncZone { get; set; }
    }

    /// <summary>
    /// Синхронная зона диспетчерского центра.
    /// </summary>
    public class SyncZoneInfo
    {
        public int Id { get; set; }
    }
}
