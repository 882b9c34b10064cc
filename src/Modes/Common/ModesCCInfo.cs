using System.Collections.Generic;

namespace Modes.Common
{
    /// <summary>
    /// Диспетчерский центр и его синхронные зоны.
    /// </summary>
    public class ModesCCInfo
    {
        public ModesCCInfo()
        {
            Areas = new List<ModesCCArea>();
        }

        public List<ModesCCArea> Areas { get; set; }
    }

    /// <summary>
    /// Синхронная зона диспетчерского центра.
    /// </summary>
    public class ModesCCArea
    {
        public SyncZone Id { get; set; }
    }

    /// <summary>
    /// Диспетчерский центр, в котором работает клиент.
    /// </summary>
    public class LocalCCInfo : ModesCCInfo
    {
    }
}
