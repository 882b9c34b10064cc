using System;
using Modes.Common;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Event codes the service-event handler switches on, and the backing fields of the facade's events.
    /// </summary>
    public partial class ModesAggregateApi
    {
        /// <summary>Обновились данные 53500</summary>
        private const int EventMaket53500Update = (int)EventType.LockEquipments;
        /// <summary>Изменилась НСИ</summary>
        private const int EventNSI = (int)EventType.NSIAction;
        /// <summary>Скоро закроется слой</summary>
        private const int EventNotifyGateClosing = 401;
        /// <summary>Получен плановый график</summary>
        private const int ModesPlanListDataChanged = 851;
        /// <summary>Изменились права пользователя</summary>
        private const int EventEquipmentPrmChanged = 501;

        private EventHandler<EventRefreshData53500> ad;
        private EventHandler<EventPlanDataChanged> ae;
        private EventHandler<EventRefreshJournalMaket53500> af;
        private EventHandler<EventUpdateNsi> ag;
        private EventHandler<EventUpdateLayers> ah;
        private EventHandler<EventConnection> ai;
        private EventHandler<EventUserRigthChange> aj;
        private EventHandler<EventNotifyGateClosing> ak;
        private EventHandler<EventRefreshJournalMaketOffLine> al;
    }
}
