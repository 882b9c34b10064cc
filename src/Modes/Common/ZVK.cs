namespace Modes.Common
{
    /// <summary>
    /// Заголовок заявки на вывод из рабочего состояния (ЗВК).
    /// </summary>
    public interface IZVKHeader
    {
    }

    /// <summary>
    /// Заявка на вывод из рабочего состояния (ЗВК).
    /// </summary>
    public interface IZVK : IZVKHeader
    {
    }

    /// <summary>
    /// Заголовок ЗВК.
    /// </summary>
    public class ZVKHeader : IZVKHeader
    {
        /// <summary>
        /// Идентификатор заявки в базе данных.
        /// </summary>
        public long Id { get; set; }
    }

    /// <summary>
    /// ЗВК.
    /// </summary>
    public class ZVK : ZVKHeader, IZVK
    {
    }

    /// <summary>
    /// Элемент соответствия параметров ЗВК параметрам МОДЕС.
    /// </summary>
    public interface IZVKParamsMapItem
    {
    }

    /// <summary>
    /// Соответствие объекта АСУТП объекту МОДЕС.
    /// </summary>
    public interface IZVKObjectMap
    {
    }

    /// <summary>
    /// Оборудование ЗВК.
    /// </summary>
    public interface IZVKEquipment
    {
    }

    /// <summary>
    /// Запись истории передачи ЗВК.
    /// </summary>
    public interface IZVKTransferItem
    {
    }

    /// <summary>
    /// Соответствие объекта мапинга объекту МОДЕС.
    /// </summary>
    public class ZVKMapping : DataModel
    {
    }

    /// <summary>
    /// Вид проведения работ ЗВК.
    /// </summary>
    public class ZVKRepairType
    {
    }

    /// <summary>
    /// Категория ЗВК.
    /// </summary>
    public class ZVKCategory
    {
    }

    /// <summary>
    /// Состояние ЗВК для пользователя.
    /// </summary>
    public class ZVKUserState
    {
    }

    /// <summary>
    /// Рабочее состояние (АСУТП) ЗВК.
    /// </summary>
    public class ZVKWorkState
    {
    }

    /// <summary>
    /// Тип устройства ЗВК.
    /// </summary>
    public class ZVKDeviceType
    {
    }

    /// <summary>
    /// Метаданные для работы со ЗВК.
    /// </summary>
    public class ZVKMetaData : DataModel
    {
        public ZVKMetaData(ZVKRepairType[] repairTypes, ZVKCategory[] categories, ZVKUserState[] userStates,
            ZVKWorkState[] workStates, ZVKDeviceType[] deviceTypes)
        {
            RepairTypes = repairTypes;
            Categories = categories;
            UserStates = userStates;
            WorkStates = workStates;
            DeviceTypes = deviceTypes;
        }

        public ZVKRepairType[] RepairTypes { get; private set; }

        public ZVKCategory[] Categories { get; private set; }

        public ZVKUserState[] UserStates { get; private set; }

        public ZVKWorkState[] WorkStates { get; private set; }

        public ZVKDeviceType[] DeviceTypes { get; private set; }
    }
}
