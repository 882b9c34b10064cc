using System.Collections.ObjectModel;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Переменный параметр объекта генерации: значения по точкам суток.
    /// </summary>
    public interface IVarParam
    {
        int Id { get; }

        string Name { get; }

        ModesValueType ValueType { get; }

        /// <summary>
        /// Параметр локального КЦ.
        /// </summary>
        bool IsLocal { get; }

        int PointCount { get; }

        object GetValue(int index);

        /// <param name="isLoad">true - значение загружается; false - точка очищается вручную</param>
        void SetValue(int index, object value, bool isLoad);

        bool IsManualyEdited(int index);

        PointInfo GetPointInfo(int index);
    }

    /// <summary>
    /// Переменный параметр перечислимого типа.
    /// </summary>
    public interface IVarParamEnum : IVarParam
    {
        /// <summary>
        /// Значения перечисления: [int] - по порядку, [string] - по имени.
        /// </summary>
        EnumValueCollection EnumValues { get; }
    }

    /// <summary>
    /// Значения перечисления параметра, с доступом по имени.
    /// </summary>
    public class EnumValueCollection : KeyedCollection<string, EnumTypeItem>
    {
        protected override string GetKeyForItem(EnumTypeItem item)
        {
            return item.Name;
        }
    }

    /// <summary>
    /// Сведения о точке параметра.
    /// </summary>
    public class PointInfo
    {
        public PointInfo(bool isRealPoint, ValueSource? pointSource)
        {
            IsRealPoint = isRealPoint;
            PointSource = pointSource;
        }

        /// <summary>
        /// В точке есть значение, записанное источником (загруженное из базы или заданное после).
        /// </summary>
        public bool IsRealPoint { get; private set; }

        /// <summary>
        /// Источник значения точки.
        /// </summary>
        public ValueSource? PointSource { get; private set; }
    }
}
