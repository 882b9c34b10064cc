using Modes.BusinessLogic;

namespace Modes.MdModules
{
    /// <summary>
    /// Результат проверки точки параметра объекта генерации.
    /// </summary>
    public class CheckResult
    {
        public CheckResult(string message, int code, int pointIndex, IGenObject genObj, IVarParam genObjParam, CheckResultType checkType, bool checkFlag = false)
        {
            Message = message;
            Code = code;
            PointIndex = pointIndex;
            GenObj = genObj;
            GenObjParam = genObjParam;
            CheckType = checkType;
            CheckFlag = checkFlag;
        }

        public string Message { get; private set; }

        public int Code { get; private set; }

        public int PointIndex { get; private set; }

        public IGenObject GenObj { get; private set; }

        public IVarParam GenObjParam { get; private set; }

        public CheckResultType CheckType { get; private set; }

        public bool CheckFlag { get; private set; }

        /// <summary>
        /// Вид проверки; по умолчанию (0) - основная проверка.
        /// </summary>
        public CheckResultExType ExCheckType { get; set; }
    }

    /// <summary>
    /// Тип результата проверки.
    /// </summary>
    public enum CheckResultType
    {
        Error
    }

    /// <summary>
    /// Вид проверки (0 - основная).
    /// </summary>
    public enum CheckResultExType
    {
        /// <summary>
        /// Проверка модулем локального КЦ.
        /// </summary>
        Local = 1
    }

    /// <summary>
    /// Коды ошибок проверки.
    /// </summary>
    public enum ProcCheckErrorCodes
    {
        /// <summary>
        /// Внутренняя ошибка внешнего модуля проверок.
        /// </summary>
        AutoCheckExternal = 100
    }
}
