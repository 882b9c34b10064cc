namespace Renteza.Modes.Event.Filtration
{
    /// <summary>
    /// Вид запроса событий журнала.
    /// </summary>
    public enum EventRequestType
    {
        FromTo
    }
}
