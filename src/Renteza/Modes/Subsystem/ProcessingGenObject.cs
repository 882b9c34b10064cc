using Modes.BusinessLogic;
using Modes.Common;

namespace Renteza.Modes.Subsystem
{
    /// <summary>
    /// Вход для обработчика
    /// </summary>
    internal sealed class ProcessingGenObject
    {
        /// <summary>
        /// Нсишный атом
        /// </summary>
        public GenObjectNsi Equipment { get; set; }

        /// <summary>
        /// Тип шаблона (задание/графа)
        /// </summary>
        public int PowerPlanType { get; set; }

        /// <summary>
        /// ПФ по атому
        /// </summary>
        public PowerPlanObj PowerPlanObj { get; set; }
    }
}
