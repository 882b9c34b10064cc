/*
 * Passes event-journal requests to the server through the service client: the list of event
 * categories, and events filtered by ids, request type and a time range. It keeps no state except
 * the client.
 */
using System;
using Modes.NetAccess;
using Renteza.Modes.Event.Filtration;

namespace Modes.DataAccess
{
    /// <summary>
    /// Журнал событий на сервере.
    /// </summary>
    public class ManagerEventProxy
    {
        private readonly IServiceClient _serviceClient;

        public ManagerEventProxy(IServiceClient serviceClient)
        {
            _serviceClient = serviceClient;
        }

        public IEventCategoryCollecton EventCategoryCollection
        {
            // The category list is read from the client on every access; nothing is stored here.
            get { return _serviceClient.EventCategoryCollection; }
        }

        public EventsDataSet GetEventsByFilter(int[] idsEvent, EventRequestType requestType, DateTime dtFrom, DateTime dtTo)
        {
            return _serviceClient.GetEventsByFilter(idsEvent, requestType, dtFrom, dtTo);
        }
    }
}
