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
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Macros { get; set; }
    }

    /// <summary>
    /// Элемент расписания опроса шлюза: шлюз и время опроса.
    /// </summary>
    public class ScheduleItem
    {
        public int IdGate { get; set; }

        public System.TimeSpan Time { get; set; }
    }
}
