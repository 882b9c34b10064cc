using Modes.Common;

namespace Modes.CSV
{
    /// <summary>
    /// Шаблон экспорта CSV, хранимый на сервере.
    /// </summary>
    public class CSVTemplate : DataModel
    {
        public int Id { get; set; }
    }
}
