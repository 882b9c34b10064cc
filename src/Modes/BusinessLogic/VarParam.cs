using System.Collections.Generic;
using System.Linq;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Переменный параметр объекта генерации модели: значение, источник и признаки каждой точки.
    /// Хранит загруженные значения всех слоев суток; текущие значения - значения одного слоя
    /// (ResetToLayer), а изменения считаются от них (для сохранения).
    /// </summary>
    public class VarParam : IVarParam
    {
        private readonly object[] _values;
        private readonly object[] _baseValues;
        private readonly bool[] _manualyEdited;
        private readonly PointInfo[] _pointInfos;
        private readonly List<LayerValue>[] _layerValues;

        public VarParam(int id, string name, ModesValueType valueType, bool isLocal, int pointCount)
        {
            Id = id;
            Name = name;
            ValueType = valueType;
            IsLocal = isLocal;
            PointCount = pointCount;
            _values = new object[pointCount];
            _baseValues = new object[pointCount];
            _manualyEdited = new bool[pointCount];
            _pointInfos = new PointInfo[pointCount];
            _layerValues = new List<LayerValue>[pointCount];
            for (int i = 0; i < pointCount; i++)
            {
                _pointInfos[i] = new PointInfo(false, null);
                _layerValues[i] = new List<LayerValue>();
            }
        }

        /// <summary>
        /// Идентификатор параметра (MODES_Params.id).
        /// </summary>
        public int Id { get; private set; }

        public string Name { get; private set; }

        public ModesValueType ValueType { get; private set; }

        public bool IsLocal { get; private set; }

        public int PointCount { get; private set; }

        public object GetValue(int index)
        {
            return _values[index];
        }

        public void SetValue(int index, object value, bool isLoad)
        {
            _values[index] = value;
            _manualyEdited[index] = !isLoad;
            // точка реальна, пока в ней есть значение
            _pointInfos[index] = new PointInfo(value != null, _pointInfos[index].PointSource);
        }

        public bool IsManualyEdited(int index)
        {
            return _manualyEdited[index];
        }

        public PointInfo GetPointInfo(int index)
        {
            return _pointInfos[index];
        }

        /// <summary>
        /// Значение точки изменено после загрузки (или после последнего сохранения).
        /// </summary>
        internal bool IsChanged(int index)
        {
            return !Equals(_values[index], _baseValues[index]);
        }

        /// <summary>
        /// Загрузить значения слоев суток (прежние отбрасываются).
        /// </summary>
        internal void LoadLayerValues(IEnumerable<LayerValue> values)
        {
            foreach (List<LayerValue> list in _layerValues)
            {
                list.Clear();
            }
            foreach (LayerValue value in values)
            {
                if (value.Point >= 0 && value.Point < PointCount)
                {
                    _layerValues[value.Point].Add(value);
                }
            }
        }

        /// <summary>
        /// Текущие значения - значения слоя со смещением offset: по каждой точке значение слоя с
        /// наибольшим смещением, не большим offset (null - из всех слоев). source - источник точек
        /// (null - источник записанного значения).
        /// </summary>
        internal void ResetToLayer(int? offset, ValueSource? source)
        {
            for (int i = 0; i < PointCount; i++)
            {
                LayerValue value = _layerValues[i].Where(n => offset == null || n.Offset <= offset.Value)
                    .OrderByDescending(n => n.Offset).FirstOrDefault();
                _values[i] = _baseValues[i] = value == null ? null : value.Value;
                _manualyEdited[i] = false;
                _pointInfos[i] = new PointInfo(_values[i] != null, value == null ? null : (source ?? value.Source));
            }
        }

        /// <summary>
        /// Текущие значения становятся исходными (изменения приняты).
        /// </summary>
        internal void AcceptValues()
        {
            for (int i = 0; i < PointCount; i++)
            {
                _baseValues[i] = _values[i];
                _manualyEdited[i] = false;
            }
        }
    }

    /// <summary>
    /// Значение точки, записанное в слое.
    /// </summary>
    internal class LayerValue
    {
        public int Point { get; set; }

        public int Offset { get; set; }

        public ValueSource Source { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// Переменный параметр перечислимого типа.
    /// </summary>
    public class VarParamEnum : VarParam, IVarParamEnum
    {
        public VarParamEnum(int id, string name, bool isLocal, int pointCount)
            : base(id, name, ModesValueType.Enum, isLocal, pointCount)
        {
            EnumValues = new EnumValueCollection();
        }

        public EnumValueCollection EnumValues { get; private set; }
    }
}
