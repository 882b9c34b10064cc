using System;

namespace Modes.Common
{
    /// <summary>
    /// Запрос на применение плана установки мощности к модели.
    /// </summary>
    public class FillObjectsRequest
    {
        /// <summary>
        /// Момент, с которого применяется план.
        /// </summary>
        public DateTime DateTime { get; set; }

        public int IdPowerPlan { get; set; }

        public int SyncZone { get; set; }

        /// <summary>
        /// Слой для суток запроса.
        /// </summary>
        public int IdLayer { get; set; }

        /// <summary>
        /// Заполнять все сутки, которые охватывает план, а не только сутки запроса.
        /// </summary>
        public bool FillAllDates { get; set; }
    }
}
