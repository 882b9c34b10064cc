namespace Modes.DataAccess
{
    /// <summary>
    /// Подключение шлюза (передаётся менеджеру взаимодействия с СО).
    /// </summary>
    public interface IApiGateConnect
    {
    }
}
