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
        public int IdLayer { get; set; }

        /// <summary>Смещение закрытия по системному времени, мин</summary>
        public int OffsetSystem { get; set; }

        /// <summary>Смещение закрытия по местному времени, мин</summary>
        public int OffsetLocal { get; set; }
    }
}
