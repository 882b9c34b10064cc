using System;
using Modes.Common;

namespace Modes.MaintainDB
{
    /// <summary>
    /// Состояние обслуживания базы данных сервера.
    /// </summary>
    public class MaintainDB : DataModel
    {
        /// <summary>Обслуживание разрешено</summary>
        public bool Enabled { get; set; }

        /// <summary>Время последнего выполнения (UTC)</summary>
        public DateTime? LastExecuted { get; set; }
    }
}
