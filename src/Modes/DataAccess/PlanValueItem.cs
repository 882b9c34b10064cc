namespace Modes.DataAccess
{
    /// <summary>
    /// Параметр плана.
    /// </summary>
    public class PlanFactorItem
    {
    }

    /// <summary>
    /// Версия плана по станции.
    /// </summary>
    public class PlanInfoItem
    {
    }

    /// <summary>
    /// Значение плана.
    /// </summary>
    public class PlanValueItem
    {
    }
}
