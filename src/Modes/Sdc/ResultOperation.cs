namespace Modes.Sdc
{
    /// <summary>
    /// Результат операции с СДК.
    /// </summary>
    public class ResultOperation
    {
        public bool Completed { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// Результат операции с СДК, возвращающей данные.
    /// </summary>
    public class ResultOperation<T> : ResultOperation
    {
        public T Result { get; set; }
    }
}
