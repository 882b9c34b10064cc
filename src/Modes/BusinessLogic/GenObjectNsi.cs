using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Объект генерации в дереве диспетчерских наименований (NSI).
    /// </summary>
    public class GenObjectNsi
    {
        private IList<GenObjectNsi> _children = new List<GenObjectNsi>();

        public GenObjectNsi(int idInner, string description, int order, GenObjectNsi owner, EquipmentTypeNsi genObjType, TimeSliceNsi timeSlice, IList<VarParamNsi> varParams)
        {
            IdInner = idInner;
            Description = description;
            Order = order;
            Owner = owner;
            GenObjType = genObjType;
            TimeSlice = timeSlice;
            AllVarParams = varParams;
        }

        public int IdInner { get; private set; }

        public string Description { get; private set; }

        public int Order { get; private set; }

        public GenObjectNsi Owner { get; private set; }

        public EquipmentTypeNsi GenObjType { get; private set; }

        public TimeSliceNsi TimeSlice { get; private set; }

        public IEnumerable<VarParamNsi> AllVarParams { get; private set; }

        public void SetChildren(IList<GenObjectNsi> children)
        {
            _children = children;
        }

        /// <summary>
        /// Объект и все его потомки.
        /// </summary>
        public IEnumerable<GenObjectNsi> GetFlatList()
        {
            return new[] { this }.Concat(_children.SelectMany(n => n.GetFlatList()));
        }
    }

    /// <summary>
    /// Дерево диспетчерских наименований синхронной зоны (NSI).
    /// </summary>
    public class TimeSliceNsi
    {
        public TimeSliceNsi(SyncZone syncZone, int gridStep)
        {
            SyncZone = syncZone;
            GridStep = gridStep;
            GenTree = new List<GenObjectNsi>();
        }

        public SyncZone SyncZone { get; private set; }

        /// <summary>
        /// Шаг сетки, секунды.
        /// </summary>
        public int GridStep { get; private set; }

        /// <summary>
        /// Корневые объекты.
        /// </summary>
        public IEnumerable<GenObjectNsi> GenTree { get; private set; }

        public void SetObjs(IList<GenObjectNsi> objs)
        {
            GenTree = objs;
        }
    }

    /// <summary>
    /// Метаданные оборудования (NSI): типы оборудования и перечисления.
    /// </summary>
    public class EquipmentMetadataNsi
    {
        public EquipmentMetadataNsi(IEnumerable<EquipmentTypeNsi> equipmentTypes)
        {
            EquipmentTypes = new EquipmentTypeNsiCollection();
            foreach (EquipmentTypeNsi type in equipmentTypes)
            {
                EquipmentTypes.Add(type);
            }
        }

        /// <summary>
        /// Типы оборудования; индексатор [int] ищет по Id типа.
        /// </summary>
        public EquipmentTypeNsiCollection EquipmentTypes { get; private set; }

        /// <summary>
        /// Типы перечислений по Id.
        /// </summary>
        public Dictionary<int, EnumType> EnumTypes { get; set; }
    }

    /// <summary>
    /// Типы оборудования с доступом по Id.
    /// </summary>
    public class EquipmentTypeNsiCollection : KeyedCollection<int, EquipmentTypeNsi>
    {
        protected override int GetKeyForItem(EquipmentTypeNsi item)
        {
            return item.Id;
        }
    }

    /// <summary>
    /// Тип оборудования (NSI).
    /// </summary>
    public class EquipmentTypeNsi
    {
        public EquipmentTypeNsi(int id, bool isInfrangible, IList<VarParamNsi> varParams)
        {
            Id = id;
            IsInfrangible = isInfrangible;
            VarParams = varParams;
        }

        public int Id { get; private set; }

        public bool IsInfrangible { get; private set; }

        public IList<VarParamNsi> VarParams { get; private set; }
    }

    /// <summary>
    /// Переменный параметр типа оборудования (NSI).
    /// </summary>
    public class VarParamNsi
    {
        public VarParamNsi(int id, int order, ModesValueType valueType, string name, int idValueType, int step)
        {
            Id = id;
            Order = order;
            ValueType = valueType;
            Name = name;
            IdValueType = idValueType;
            Step = step;
        }

        public int Id { get; private set; }

        public int Order { get; private set; }

        public ModesValueType ValueType { get; private set; }

        public string Name { get; private set; }

        public int IdValueType { get; private set; }

        /// <summary>
        /// Шаг значений, секунды.
        /// </summary>
        public int Step { get; private set; }
    }

    /// <summary>
    /// Тип перечисления.
    /// </summary>
    public class EnumType
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Значения по Id.
        /// </summary>
        public Dictionary<int, EnumTypeItem> EnumValues { get; set; }
    }

    /// <summary>
    /// Значение перечисления.
    /// </summary>
    public class EnumTypeItem
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }
}
