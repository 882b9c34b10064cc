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

        /// <summary>
        /// Строки таблиц сервера для локального кэша: по таблице набора на каждое имя (имена как в схеме).
        /// </summary>
        System.Data.DataSet GetLocalCashTables(string[] tables);

        /// <summary>
        /// Пользователи с указанными логинами, с хэшами паролей, ролями и станциями.
        /// </summary>
        System.Data.DataSet GetLocalCashUsers(string[] logins);
    }
}
