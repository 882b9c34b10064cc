/*
 * Wraps the event manager proxy for reading the event journal. The category collection is passed
 * straight through from the proxy. GetEventsByFilter turns each journal row of the returned
 * dataset into an MEvent that carries its id, message and host.
 */
using System;
using System.Collections.Generic;
using Modes.NetAccess;
using Renteza.Modes.Event.Filtration;

namespace Modes.DataAccess
{
    /// <summary>
    /// Доступ к журналу событий.
    /// </summary>
    public class AdapterEvents
    {
        private readonly ManagerEventProxy _managerEvents;

        public AdapterEvents(ManagerEventProxy managerEvents)
        {
            _managerEvents = managerEvents;
        }

        public IEventCategoryCollecton EventCategoryCollection
        {
            get { return _managerEvents.EventCategoryCollection; }
        }

        /// <summary>
        /// События журнала по фильтру (строки журнала, собранные в события).
        /// </summary>
        public List<MEvent> GetEventsByFilter(int[] idsEvent, EventRequestType requestType, DateTime dtFrom, DateTime dtTo)
        {
            var result = new List<MEvent>();
            EventsDataSet data = _managerEvents.GetEventsByFilter(idsEvent, requestType, dtFrom, dtTo);
            // When the proxy returns no dataset, the caller gets an empty list rather than null.
            if (data != null)
            {
                foreach (EventsDataSet.MODES_EventRow row in data.MODES_Event)
                {
                    result.Add(new MEvent(row.evId) { Message = row.message, Host = row.host });
                }
            }
            return result;
        }
    }
}
