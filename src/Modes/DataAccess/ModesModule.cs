namespace Modes.DataAccess
{
    /// <summary>
    /// Подключаемый модуль.
    /// </summary>
    public enum ModesModule
    {
        CalcDll,
        AutoFillDll,
        CheckDll
    }

    /// <summary>
    /// Версия модуля, действующая с даты.
    /// </summary>
    public class ModuleDate
    {
    }
}
