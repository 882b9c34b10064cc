namespace Modes
{
    /// <summary>
    /// Синхронная зона. Central и Inner - зоны 0 и 1; Site и Client - ключи настроек
    /// перевода времени, совпадающие с ними.
    /// </summary>
    public enum SyncZone
    {
        Central = 0,
        Inner = 1,
        Site = Central,
        Client = Inner
    }
}
