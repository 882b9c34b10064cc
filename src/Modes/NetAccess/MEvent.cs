/*
 * Defines the argument types of server events: MEvent holds the event code in Id with message,
 * user and host text, and each subclass adds the fields for one kind of change. Five of the seven
 * classes take the code as an int, while MEventPG and MEventNSIInfo take an EventType and store
 * its numeric value. The enums and constants after them name NSI kinds and journal codes.
 */
using System;
using System.Collections.Generic;

namespace Modes.NetAccess
{
    /// <summary>
    /// Событие сервера (журнала); Id - код события.
    /// </summary>
    public class MEvent : EventArgs
    {
        /// <summary>
        /// Leaves Id at 0 and every other property at its default until set, for example through an
        /// object initializer.
        /// </summary>
        public MEvent()
        {
        }

        public MEvent(int id)
        {
            Id = id;
        }

        public int Id { get; set; }

        public string Message { get; set; }

        public string User { get; set; }

        public string Host { get; set; }
    }

    /// <summary>
    /// Изменение данных 53500 по оборудованию.
    /// </summary>
    public class MEventDataInfo : MEvent
    {
        public MEventDataInfo()
        {
        }

        public MEventDataInfo(int id)
            : base(id)
        {
        }

        /// <summary>
        /// This is null until assigned, because neither constructor fills it.
        /// </summary>
        public int[] Equipments { get; set; }

        public DateTime DTTarget { get; set; }

        public int Layer { get; set; }

        public int Task { get; set; }
    }

    /// <summary>
    /// Событие по макету.
    /// </summary>
    public class MEventMaket : MEvent
    {
        public MEventMaket()
        {
        }

        public MEventMaket(int id)
            : base(id)
        {
        }

        public Guid Mrid { get; set; }

        public DateTime DTTarget { get; set; }

        public int Task { get; set; }

        public int Layer { get; set; }

        public string Sender { get; set; }
    }

    /// <summary>
    /// Получен плановый график.
    /// </summary>
    public class MEventPG : MEvent
    {
        public MEventPG()
        {
        }

        /// <summary>
        /// Id becomes the numeric value of type; the Type property below is a separate PlanType and
        /// stays at its default until set.
        /// </summary>
        public MEventPG(EventType type)
            : base((int)type)
        {
        }

        public PlanType Type { get; set; }

        public DateTime Day { get; set; }

        public int Version { get; set; }

        public int idGate { get; set; }

        public string clientId { get; set; }
    }

    /// <summary>
    /// Изменение НСИ.
    /// </summary>
    public class MEventNSIInfo : MEvent
    {
        public MEventNSIInfo()
        {
        }

        /// <summary>
        /// As in MEventPG, the EventType only sets Id, and Type is an NSIType that is set
        /// separately.
        /// </summary>
        public MEventNSIInfo(EventType type)
            : base((int)type)
        {
        }

        public NSIType Type { get; set; }

        public DateTime Date { get; set; }

        public DateTime DTTarget { get; set; }
    }

    /// <summary>
    /// Предупреждение о закрытии слоя (шлюза).
    /// </summary>
    public class MEventLayerNotify : MEvent
    {
        public MEventLayerNotify()
        {
        }

        public MEventLayerNotify(int id)
            : base(id)
        {
        }

        /// <summary>
        /// This is spelled dtTarget here, unlike DTTarget in the other event classes, so code that
        /// reads it by name must match this case.
        /// </summary>
        public DateTime dtTarget { get; set; }

        public int Task { get; set; }

        public int Area { get; set; }

        public int MinutesRemain { get; set; }

        public DateTime Date { get; set; }
    }

    /// <summary>
    /// Изменение прав пользователя.
    /// </summary>
    public class MEventUserAccess : MEvent
    {
        public MEventUserAccess()
        {
        }

        public MEventUserAccess(int id)
            : base(id)
        {
        }

        public string UserAffected { get; set; }
    }

    /// <summary>
    /// Вид изменившейся НСИ.
    /// </summary>
    public enum NSIType
    {
        /// <summary>
        /// No member has an explicit value, so they count up from 0 in order: modUnit is 0 and
        /// GateWay is 12, and inserting a member shifts every later value.
        /// </summary>
        modUnit,
        modUnitCalc,
        modesLayer,
        md,
        constructionRgen,
        equipment,
        analitprm,
        planningSource,
        stationKoef,
        owner,
        organization,
        GateConnectionParam,
        GateWay
    }

    /// <summary>
    /// Коды событий журнала, которые клиент создает сам.
    /// </summary>
    public static class Subject
    {
        /// <summary>Акцепт макета (автоматический)</summary>
        public const int MAKET_ACCEPT = 202;
    }

    /// <summary>
    /// Коды событий журнала автономной работы.
    /// </summary>
    public enum EEventGenerationServiceMessage
    {
        /// <summary>
        /// The values are fixed at 251 to 253, so reordering these members does not change their
        /// codes.
        /// </summary>
        egsmOffIlmmediatelyStart = 251,
        egsmOffLineMaketAccepted = 252,
        egsmOffLineMaketRemoved = 253
    }
}
