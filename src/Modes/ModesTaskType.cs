namespace Modes
{
    /// <summary>
    /// Задача (этап) планирования; код задачи слоя и макета (2 - ОУ).
    /// </summary>
    public enum ModesTaskType
    {
        GDP = 1,
        DNP = 3
    }

    /// <summary>
    /// Тип значения параметра; коды больше String - пользовательские перечисления.
    /// </summary>
    public enum ModesValueType
    {
        Analog = 1,
        Boolean = 2,
        Enum = 3,
        RelatedTable = 4,
        String = 5
    }

    /// <summary>
    /// Виды дерева оборудования (treeKind).
    /// </summary>
    public static class WorkModes
    {
        public const int Plan = 1;
        public const int AutoGraph = 2;
    }

    /// <summary>
    /// Описание отчета.
    /// </summary>
    public class ReportDef
    {
    }

    /// <summary>
    /// Элемент расписания опроса шлюза.
    /// </summary>
    public class ScheduleItem
    {
    }
}
