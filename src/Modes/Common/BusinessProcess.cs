using System;
using System.Collections.Generic;

namespace Modes.Common
{
    /// <summary>
    /// Бизнес-процесс: задача планирования и станции, которые в нем участвуют.
    /// </summary>
    public class BusinessProcess
    {
        public BusinessProcess()
        {
            Stations = new List<int>();
        }

        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Задача планирования процесса.
        /// </summary>
        public ModesTaskType Task { get; set; }

        /// <summary>
        /// Внутренние коды станций процесса.
        /// </summary>
        public List<int> Stations { get; set; }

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

        /// <summary>
        /// Идентификатор запущенного процесса станции (0 - не запущен).
        /// </summary>
        public int IdBP { get; set; }

        /// <summary>
        /// Макет этапа.
        /// </summary>
        public Guid? Mrid { get; set; }

        public string Comment { get; set; }

        public int IdPH { get; set; }

        /// <summary>
        /// Логин пользователя, заблокировавшего процесс; null - не заблокирован.
        /// </summary>
        public string BlockedBy { get; set; }
    }

    /// <summary>
    /// Результат уточнения содержимого бизнес-процесса: станция включается в процесс или исключается из него.
    /// </summary>
    public class BPRefine
    {
        public int IdBP { get; set; }

        public int IdInner { get; set; }

        public bool Include { get; set; }
    }
}
