namespace Modes.BusinessLogic
{
    /// <summary>
    /// Источник значения (хранится числом, MODES_VarVal.idSource).
    /// </summary>
    public enum ValueSource
    {
        Original = 0,
        Manual = 1,
        Calculated = 2,
        OperativeModel = 3,
        Additional = 4,
        AllWithoutAdditional = 5
    }

    /// <summary>
    /// Система отсчета времени.
    /// </summary>
    public enum TimeReference
    {
        System = 0
    }
}
