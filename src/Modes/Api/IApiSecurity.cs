using Modes.Common;

namespace Modes.Api
{
    /// <summary>
    /// Безопасность: фильтры событий.
    /// </summary>
    public interface IApiSecurity
    {
        EventFilter[] GetEventFilters();

        ResultOperation SetEventFilters(EventFilter[] filters);
    }
}
