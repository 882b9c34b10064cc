using System;
using System.Collections.Generic;
using Modes.BusinessLogic;

namespace Modes.DataAccess
{
    /// <summary>
    /// Запрос на сохранение значений объектов генерации.
    /// </summary>
    public class QuerySaveData
    {
        public IEnumerable<IGenObject> objList { get; set; }

        /// <summary>
        /// Дата (системное время).
        /// </summary>
        public DateTime date { get; set; }

        /// <summary>
        /// Смещение слоя.
        /// </summary>
        public int LayerOffset { get; set; }

        public ValueSource modesSource { get; set; }
    }

    /// <summary>
    /// Запрос на сохранение макета 53500.
    /// </summary>
    public class QuerySaveMaket
    {
        /// <summary>
        /// Объекты макета (с потомками).
        /// </summary>
        public IEnumerable<IGenObject> objList { get; set; }

        /// <summary>
        /// Целевая дата (системное время).
        /// </summary>
        public DateTime date { get; set; }

        /// <summary>
        /// Слой макета.
        /// </summary>
        public int idLayer { get; set; }

        public string comment { get; set; }
    }

    /// <summary>
    /// Станция, которую надо заблокировать на сутки.
    /// </summary>
    public class TaskToLock
    {
        public int IdInnerObject { get; set; }

        /// <summary>
        /// Начало суток, UTC.
        /// </summary>
        public DateTime DT { get; set; }
    }

    /// <summary>
    /// Отказ в блокировке станции.
    /// </summary>
    public class InfoLock
    {
        public string ObjectName { get; set; }

        public int IdInner { get; set; }

        public DateTime DT { get; set; }

        public DateTime LockTime { get; set; }

        public string User { get; set; }

        public string Message { get; set; }
    }
}
