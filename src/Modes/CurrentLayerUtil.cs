using System;
using System.Collections.Generic;
using System.Linq;

namespace Modes
{
    /// <summary>
    /// Поиск действующего слоя. Слой закрывается в момент "сутки планирования + смещение (мин)";
    /// действующий - первый по смещению слой, еще не закрытый к моменту проверки.
    /// Local/localTime считают по местному времени центра и OffsetLocal, остальные - по UTC и OffsetSystem.
    /// Next дает слой, следующий за действующим.
    /// </summary>
    public static class CurrentLayerUtil
    {
        public static ModesLayer GetCurrentLayer(DateTime dayPlanning, IList<ModesLayer> layers, LayerOffset layerOffsetType)
        {
            DateTime now = IsLocal(layerOffsetType) ? TimeConverter.SystemToLocalHqEx(DateTime.UtcNow) : DateTime.UtcNow;
            return GetCurrentLayer(now, dayPlanning, layers, layerOffsetType);
        }

        public static ModesLayer GetCurrentLayer(DateTime verifyDate, DateTime dayPlanning, IList<ModesLayer> layers, LayerOffset layerOffsetType)
        {
            if (layers == null || layers.Count == 0)
                return null;
            bool local = IsLocal(layerOffsetType);
            List<ModesLayer> ordered = layers.Where(n => n != null).OrderBy(n => local ? n.OffsetLocal : n.OffsetSystem).ToList();
            DateTime verify = DateTime.SpecifyKind(verifyDate, DateTimeKind.Unspecified);
            DateTime day = DateTime.SpecifyKind(dayPlanning, DateTimeKind.Unspecified);
            for (int i = 0; i < ordered.Count; i++)
            {
                DateTime closing = day.AddMinutes(local ? ordered[i].OffsetLocal : ordered[i].OffsetSystem);
                if (closing > verify)
                {
                    if (layerOffsetType == LayerOffset.Next)
                        return i + 1 < ordered.Count ? ordered[i + 1] : null;
                    return ordered[i];
                }
            }
            return null;
        }

        private static bool IsLocal(LayerOffset layerOffsetType)
        {
            return layerOffsetType == LayerOffset.Local || layerOffsetType == LayerOffset.localTime;
        }
    }
}
