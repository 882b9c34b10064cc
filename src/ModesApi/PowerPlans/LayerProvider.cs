using Modes;
using static Modes.BusinessLogic.ModesAggregateApi;
using System;
using System.Linq;

namespace ModesApi.PowerPlans
{
    /// <summary>
    /// Holds one process-wide layer provider that callers reach through Current; nothing in this
    /// file assigns it, so Current stays null until set.
    /// </summary>
    public abstract class LayerProvider
    {
        /// <summary>
        /// Объект <see cref="LayerProvider"/>
        /// </summary>
        private static LayerProvider s_current;

        /// <summary>
        /// Реализация <see cref="LayerProvider"/>
        /// </summary>
        public static LayerProvider Current
        {
            get
            {
                return s_current;
            }
            set
            {
                // Null is refused here, but the getter can still return null if nothing was ever
                // assigned.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                s_current = value;
            }
        }

        /// <summary>
        /// Возвращает слой по МТП и СЗ
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="syncZone"></param>
        /// <returns></returns>
        public abstract ModesLayer GetCurrentLayer(DateTime dt, int syncZone);

        /// <summary>
        /// Возвращает слой по идентификатору
        /// </summary>
        /// <param name="idLayer"></param>
        /// <returns></returns>
        public abstract ModesLayer GetLayer(int idLayer);

        /// <summary>
        /// Возвращает текущий либо последний слой, если у МТП в текущем времени нет слоя 
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="syncZone"></param>
        /// <returns></returns>
        public abstract ModesLayer GetCurrentLayerOrLast(DateTime dt, int syncZone);
    }

    /// <summary>
    /// Дефолтная реализация, отчасти костыльная, т.к. тащит за собой ссылку на старый сервис
    /// </summary>
    internal sealed class DefaultLayerProvider : LayerProvider
    {
        private LayerService m_layerService;

        /// <summary>
        /// A null service is accepted here and only reported as InvalidOperationException on the
        /// first call.
        /// </summary>
        public DefaultLayerProvider(LayerService layerService)
        {
            m_layerService = layerService;
        }

        /// <summary>
        /// Костыль
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="syncZone"></param>
        /// <returns></returns>
        public override ModesLayer GetCurrentLayer(DateTime dt, int syncZone)
        {
            if (m_layerService == null)
            {
                throw new InvalidOperationException("Сервис не инициализирован");
            }
            return m_layerService.GetCurrentLayer(dt, syncZone);
        }

        public override ModesLayer GetLayer(int idLayer)
        {
            if (m_layerService == null)
            {
                throw new InvalidOperationException("Сервис не инициализирован");
            }
            return m_layerService.GetLayer(idLayer);
        }

        /// <summary>
        /// Falls back to the first layer the service lists for the zone when no layer is current at
        /// dt.
        /// </summary>
        public override ModesLayer GetCurrentLayerOrLast(DateTime dt, int syncZone)
        {
            if (m_layerService == null)
            {
                throw new InvalidOperationException("Сервис не инициализирован");
            }

            var layer = m_layerService.GetCurrentLayer(dt, syncZone);
            if (layer != null)
            {
                return layer;
            }

            // First() throws InvalidOperationException when the zone has no layers at all.
            return m_layerService.GetLayers(syncZone).First();
        }
    }
}
