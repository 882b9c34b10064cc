/*
 * Declares the one event through which subscribers learn that the offline maket journal has
 * changed.
 */
using System;
using Modes.BusinessLogic;

namespace Modes.Api
{
    /// <summary>
    /// Макеты автономной работы.
    /// </summary>
    public interface IApiMaketOffLine
    {
        /// <summary>
        /// ModesAggregateApi raises this event without logging, and nothing is raised while no
        /// handler is subscribed.
        /// </summary>
        event EventHandler<EventRefreshJournalMaketOffLine> OnMaketJournalOffLineModified;
    }
}
