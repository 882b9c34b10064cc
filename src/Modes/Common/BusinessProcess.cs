using System;

namespace Modes.Common
{
    /// <summary>
    /// Бизнес-процесс.
    /// </summary>
    public class BusinessProcess
    {
        /// <summary>
        /// Признак изменения процесса после загрузки.
        /// </summary>
        public bool Changed { get; set; }

        public bool IsChanged()
        {
            return Changed;
        }
    }

    /// <summary>
    /// Этап бизнес-процесса станции на дату.
    /// </summary>
    public class BPStationState
    {
        public BPStationState(int idInner, int stage, DateTime dt)
        {
            IdInner = idInner;
            Stage = stage;
            Dt = dt;
        }

        public int IdInner { get; set; }

        public int Stage { get; set; }

        public DateTime Dt { get; set; }
    }

    /// <summary>
    /// Результат уточнения содержимого бизнес-процесса.
    /// </summary>
    public class BPRefine
    {
    }
}
