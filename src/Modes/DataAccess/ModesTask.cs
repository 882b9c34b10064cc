namespace Modes.DataAccess
{
    /// <summary>
    /// Задача планирования (справочник задач).
    /// </summary>
    public class ModesTask
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Изменение слоя данных, передаваемое на сервер.
    /// </summary>
    public class ModesLayerChange
    {
    }
}
