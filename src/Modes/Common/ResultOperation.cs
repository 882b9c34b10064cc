using System.Collections.Generic;

namespace Modes.Common
{
    /// <summary>
    /// Результат операции: признак успеха и сообщение.
    /// </summary>
    public class ResultOperation
    {
        public bool Completed { get; set; }

        public string CompletedMessage { get; set; }
    }

    /// <summary>
    /// Результат сохранения оригинала: станции, к которым он относится, и версия.
    /// </summary>
    public class ResultOperationSaveOriginal : ResultOperation
    {
        public IEnumerable<string> Statinos { get; set; }

        public int Version { get; set; }
    }

    /// <summary>
    /// Ошибка клиентской библиотеки Modes.
    /// </summary>
    public class ModesCommonExeption : System.Exception
    {
        public ModesCommonExeption(string message)
            : base(message)
        {
        }
    }
}
