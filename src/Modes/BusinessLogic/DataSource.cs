namespace Modes.BusinessLogic
{
    /// <summary>
    /// Источник данных фасада: сервер или локальный кэш (local и LocalOflline - одно и то же).
    /// </summary>
    public enum DataSource
    {
        Service,
        all,
        local,
        LocalOflline = local
    }
}
