using System;

namespace Modes.DataAccess
{
    /// <summary>
    /// Подключаемый модуль.
    /// </summary>
    public enum ModesModule
    {
        CalcDll,
        AutoFillDll,
        CheckDll,
        UneditableAutoFillDll
    }

    /// <summary>
    /// Версия модуля, действующая с даты.
    /// </summary>
    public class ModuleDate
    {
        /// <summary>
        /// Идентификатор строки модуля (MODES_Modules.id).
        /// </summary>
        public int Id { get; set; }

        public ModesModule Module { get; set; }

        /// <summary>
        /// Дата начала действия версии.
        /// </summary>
        public DateTime DtBegin { get; set; }
    }
}
