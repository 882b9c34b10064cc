using System.Collections.Generic;
using Modes.MdModules;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Объект генерации (оборудование) во временном срезе модели.
    /// </summary>
    public interface IGenObject
    {
        int IdInner { get; }

        string Name { get; }

        string Description { get; }

        int Order { get; }

        /// <summary>
        /// Наибольшее число точек среди параметров объекта.
        /// </summary>
        int MaxPointCount { get; }

        IGenObject Owner { get; }

        IList<IGenObject> Children { get; }

        GenObjType GenObjType { get; }

        IModesTimeSlice TimeSlice { get; }

        IList<IVarParam> VarParams { get; }

        /// <summary>
        /// Результаты проверок объекта (снимок: удалять из него можно во время перебора).
        /// </summary>
        IEnumerable<CheckResult> CheckResults { get; }

        /// <summary>
        /// Объект и все его потомки.
        /// </summary>
        IEnumerable<IGenObject> GetFlatList();

        /// <summary>
        /// Неделимый объект, к которому относится данный (он сам или ближайший предок); null - нет такого.
        /// </summary>
        IGenObject GetInfrForObj();

        /// <summary>
        /// Переменный параметр по имени; null - нет такого.
        /// </summary>
        IVarParam GetVarParam(string name);

        /// <summary>
        /// Постоянный параметр по имени; null - нет такого.
        /// </summary>
        ConstParam GetConstParam(string name);

        void SetCheckResult(IVarParam varParam, int pointIndex, string message, CheckResultType checkType, int code);

        void ExcludeCheckResult(CheckResult checkResult);

        /// <summary>
        /// Привести значения к слою с указанным смещением.
        /// </summary>
        void ResetValuesToLayer(int offset, ValueSource source);
    }

    /// <summary>
    /// Постоянный параметр объекта генерации.
    /// </summary>
    public class ConstParam
    {
        private readonly object _value;

        public ConstParam(object value)
        {
            _value = value;
        }

        public object GetValue()
        {
            return _value;
        }
    }
}
