namespace Modes.NetAccess
{
    /// <summary>
    /// Вид клиента при подключении.
    /// </summary>
    public enum ClientType
    {
        Full
    }

    /// <summary>
    /// Способ проверки пользователя при подключении.
    /// </summary>
    public enum CommunicationType
    {
        ActiveDirectory,
        MODES
    }

    /// <summary>
    /// Синхронизация локального кэша с сервером.
    /// </summary>
    public interface IApiSynchronize
    {
        void ReloadLocalCash();
    }
}
