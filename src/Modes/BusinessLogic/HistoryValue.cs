/*
 * Plain data holders for one history record of a parameter value and for the comment attached to a
 * value. Both carry the write time and the user's id and name.
 */
using System;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Запись истории значения параметра.
    /// </summary>
    public class HistoryValue
    {
        public string Comment { get; set; }

        public int LayerId { get; set; }

        public ValueSource Source { get; set; }

        public int UserId { get; set; }

        public string UserName { get; set; }

        public DateTime DtWrite { get; set; }

        public int Action { get; set; }

        /// <summary>
        /// The value as stored in the history record, kept as a double.
        /// </summary>
        public double Value { get; set; }
    }

    /// <summary>
    /// Комментарий к значению параметра.
    /// </summary>
    public class CommentInfo
    {
        public string Comment { get; set; }

        public DateTime DtWrite { get; set; }

        public int UserId { get; set; }

        public string UserName { get; set; }
    }
}
