namespace Modes.Common
{
    /// <summary>
    /// Роли пользователя.
    /// </summary>
    public enum AuthRoles
    {
        Acceptor,
        AdminUps,
        GDP,
        DNP,
        Maket53500
    }
}
