/*
 * Event argument types for connection, data, plan, journal, reference-data, layer, user-rights and
 * gate notifications. Each constructor copies its arguments into properties with private setters,
 * so a payload cannot be reassigned after it is raised. Collections are stored by reference, not
 * copied.
 */
using System;
using System.Collections.Generic;
using Modes.Common;
using Modes.DataAccess;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Изменение состояния подключения.
    /// </summary>
    public class EventConnection : EventArgs
    {
        public EventConnection(bool connected)
        {
            Connected = connected;
        }

        public bool Connected { get; private set; }
    }

    /// <summary>
    /// Обновились данные 53500: по дате - список оборудования.
    /// </summary>
    public class EventRefreshData53500 : EventArgs
    {
        public EventRefreshData53500(Dictionary<DateTime, List<int>> equipments, string user)
        {
            // The sender's dictionary is kept as is, so later changes to it show through this
            // event.
            Equipments = equipments;
            User = user;
        }

        public Dictionary<DateTime, List<int>> Equipments { get; private set; }

        public string User { get; private set; }
    }

    /// <summary>
    /// Получен плановый график.
    /// </summary>
    public class EventPlanDataChanged : EventArgs
    {
        /// <summary>
        /// clientId is the last argument and is stored without checks.
        /// </summary>
        public EventPlanDataChanged(PlanType type, DateTime day, int version, int idGate, string clientId)
        {
            Type = type;
            Day = day;
            Version = version;
            IdGate = idGate;
            ClientId = clientId;
        }

        public PlanType Type { get; private set; }

        public DateTime Day { get; private set; }

        public int Version { get; private set; }

        public int IdGate { get; private set; }

        public string ClientId { get; private set; }
    }

    /// <summary>
    /// Обновился журнал макетов 53500.
    /// </summary>
    public class EventRefreshJournalMaket53500 : EventArgs
    {
        public EventRefreshJournalMaket53500(Guid maket, DateTime dtTarget, ModesTaskType task, int idEvent)
        {
            // A single maket Guid is wrapped in a new one-element list, so makets from this
            // constructor always holds exactly one item.
            makets = new List<Guid> { maket };
            DTTarget = dtTarget;
            Task = task;
            IdEvent = idEvent;
        }

        /// <summary>
        /// Exposed as IEnumerable, so callers cannot add items through the property type.
        /// </summary>
        public IEnumerable<Guid> makets { get; private set; }

        public DateTime DTTarget { get; private set; }

        public ModesTaskType Task { get; private set; }

        public int IdEvent { get; private set; }
    }

    /// <summary>
    /// Обновился журнал макетов автономной работы.
    /// </summary>
    public class EventRefreshJournalMaketOffLine : EventArgs
    {
        public EventRefreshJournalMaketOffLine(Guid[] makets)
        {
            // The array is kept by reference; a null argument stays null.
            this.makets = makets;
        }

        public IEnumerable<Guid> makets { get; private set; }
    }

    /// <summary>
    /// Обновилась НСИ.
    /// </summary>
    public class EventUpdateNsi : EventArgs
    {
        public EventUpdateNsi(DateTime dtTarget, ModelType modelType)
        {
            DTTarget = dtTarget;
            ModelType = modelType;
        }

        public DateTime DTTarget { get; private set; }

        public ModelType ModelType { get; private set; }
    }

    /// <summary>
    /// Обновились слои данных.
    /// </summary>
    public class EventUpdateLayers : EventArgs
    {
    }

    /// <summary>
    /// Изменились права пользователя.
    /// </summary>
    public class EventUserRigthChange : EventArgs
    {
        public EventUserRigthChange(ModesUserInfo userInfo)
        {
            UserInfo = userInfo;
        }

        public ModesUserInfo UserInfo { get; private set; }
    }

    /// <summary>
    /// Скоро закроется слой (шлюз).
    /// </summary>
    public class EventNotifyGateClosing : EventArgs
    {
        /// <summary>
        /// dtTarget and date are both DateTime and sit at opposite ends of the argument list.
        /// Swapping them compiles.
        /// </summary>
        public EventNotifyGateClosing(DateTime dtTarget, int task, int area, int minutesRemain, DateTime date)
        {
            DTTarget = dtTarget;
            Task = task;
            Area = area;
            MinutesRemain = minutesRemain;
            Date = date;
        }

        public DateTime DTTarget { get; private set; }

        public int Task { get; private set; }

        public int Area { get; private set; }

        public int MinutesRemain { get; private set; }

        public DateTime Date { get; private set; }
    }
}
