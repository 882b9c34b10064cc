namespace Modes
{
    /// <summary>
    /// Слой данных: смещения (в минутах от начала суток планирования) момента его закрытия
    /// по местному и по системному времени.
    /// </summary>
    public class ModesLayer
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int IdTask { get; set; }

        public int OffsetLocal { get; set; }

        public int OffsetSystem { get; set; }

        public override string ToString()
        {
            return Name ?? Id.ToString();
        }
    }

    /// <summary>
    /// Шкала и выбор слоя при поиске действующего слоя.
    /// </summary>
    public enum LayerOffset
    {
        None,
        Current,
        Next,
        Local,
        localTime
    }
}
