namespace Modes.BusinessLogic
{
    /// <summary>
    /// Переменный параметр объекта генерации модели: значение, источник и признаки каждой точки.
    /// </summary>
    public class VarParam : IVarParam
    {
        private readonly object[] _values;
        private readonly bool[] _manualyEdited;
        private readonly PointInfo[] _pointInfos;

        public VarParam(int id, string name, ModesValueType valueType, bool isLocal, int pointCount)
        {
            Id = id;
            Name = name;
            ValueType = valueType;
            IsLocal = isLocal;
            PointCount = pointCount;
            _values = new object[pointCount];
            _manualyEdited = new bool[pointCount];
            _pointInfos = new PointInfo[pointCount];
            for (int i = 0; i < pointCount; i++)
            {
                _pointInfos[i] = new PointInfo(true, null);
            }
        }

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
        }

        public bool IsManualyEdited(int index)
        {
            return _manualyEdited[index];
        }

        public PointInfo GetPointInfo(int index)
        {
            return _pointInfos[index];
        }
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
