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

        private EventHandler<EventRefreshData53500> onData53500Modified;
        private EventHandler<EventPlanDataChanged> onPlanListDataChanged;
        private EventHandler<EventRefreshJournalMaket53500> onMaketJournal53500Modified;
        private EventHandler<EventUpdateNsi> onUpdateNsi;
        private EventHandler<EventUpdateLayers> onUpdateLayers;
        private EventHandler<EventConnection> onConnectionChange;
        private EventHandler<EventUserRigthChange> onUserRightChange;
        private EventHandler<EventNotifyGateClosing> onLayerNotify;
        private EventHandler<EventRefreshJournalMaketOffLine> onMaketJournalOffLineModified;
    }
}
