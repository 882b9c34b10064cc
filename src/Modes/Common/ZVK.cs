using System;

namespace Modes.Common
{
    /// <summary>
    /// Заголовок заявки на вывод из рабочего состояния (ЗВК).
    /// </summary>
    public interface IZVKHeader
    {
        /// <summary>
        /// Идентификатор заявки в базе данных.
        /// </summary>
        long Id { get; }

        /// <summary>
        /// Объект УСВБ: ЦП, УСЧ.
        /// </summary>
        int IdZVKEquipment { get; }

        int RepairType { get; }

        DateTime DtCreate { get; }

        int SelfNumber { get; }

        int AlienNumber { get; }

        string UserState { get; }

        string WorkState { get; }

        string DeviceState { get; }

        DateTime CreateDate { get; }

        /// <summary>
        /// Плановая дата останова. Начало.
        /// </summary>
        DateTime? PlanDateBegin { get; }

        /// <summary>
        /// Плановая дата останова. Конец.
        /// </summary>
        DateTime? PlanDateEnd { get; }

        int Category { get; }

        /// <summary>
        /// Мощность.
        /// </summary>
        double Power { get; }

        /// <summary>
        /// Снижение мощности.
        /// </summary>
        double PowerDown { get; }

        /// <summary>
        /// Ведущая двойка (ключ справочника ЦП/УСЧ).
        /// </summary>
        int IdZvkHost { get; }
    }

    /// <summary>
    /// Заявка на вывод из рабочего состояния (ЗВК).
    /// </summary>
    public interface IZVK : IZVKHeader
    {
        DateTime? NeedRepairDateBegin { get; }

        DateTime? NeedRepairDateEnd { get; }

        DateTime? PermitRepairDateBegin { get; }

        DateTime? PermitRepairDateEnd { get; }

        DateTime? FactRepairDateBegin { get; }

        DateTime? FactRepairDateEnd { get; }

        string EnterpriseName { get; }

        string CondConstruction { get; }

        int DeviceTypeId { get; }

        string ContentWorks { get; }

        string SecureInstructions { get; }

        string RelayInstructions { get; }

        string OperationalInstructions { get; }

        string RemainInWork { get; }

        string DerivedFromWork { get; }

        string GtpgValues { get; }

        int ChildDeviceId { get; }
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

        public int IdZVKEquipment { get; set; }

        public int RepairType { get; set; }

        public DateTime DtCreate { get; set; }

        public int SelfNumber { get; set; }

        public int AlienNumber { get; set; }

        public string UserState { get; set; }

        public string WorkState { get; set; }

        public string DeviceState { get; set; }

        public DateTime CreateDate { get; set; }

        public DateTime? PlanDateBegin { get; set; }

        public DateTime? PlanDateEnd { get; set; }

        public int Category { get; set; }

        public double Power { get; set; }

        public double PowerDown { get; set; }

        public int IdZvkHost { get; set; }
    }

    /// <summary>
    /// ЗВК.
    /// </summary>
    public class ZVK : ZVKHeader, IZVK
    {
        public DateTime? NeedRepairDateBegin { get; set; }

        public DateTime? NeedRepairDateEnd { get; set; }

        public DateTime? PermitRepairDateBegin { get; set; }

        public DateTime? PermitRepairDateEnd { get; set; }

        public DateTime? FactRepairDateBegin { get; set; }

        public DateTime? FactRepairDateEnd { get; set; }

        public string EnterpriseName { get; set; }

        public string CondConstruction { get; set; }

        public int DeviceTypeId { get; set; }

        public string ContentWorks { get; set; }

        public string SecureInstructions { get; set; }

        public string RelayInstructions { get; set; }

        public string OperationalInstructions { get; set; }

        public string RemainInWork { get; set; }

        public string DerivedFromWork { get; set; }

        public string GtpgValues { get; set; }

        public int ChildDeviceId { get; set; }
    }

    /// <summary>
    /// Элемент соответствия параметров ЗВК параметрам МОДЕС.
    /// </summary>
    public interface IZVKParamsMapItem
    {
        /// <summary>
        /// Имя тех. параметра АСУТП.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Электронный адрес доступа к технологическим настройкам.
        /// </summary>
        string Address { get; }

        /// <summary>
        /// Параметр МОДЕС.
        /// </summary>
        int IdParam { get; }
    }

    /// <summary>
    /// Соответствие параметра ЗВК параметру МОДЕС.
    /// </summary>
    public class ZVKParamsMapItem : IZVKParamsMapItem
    {
        public string Name { get; set; }

        public string Address { get; set; }

        public int IdParam { get; set; }
    }

    /// <summary>
    /// Соответствие объекта АСУТП объекту МОДЕС.
    /// </summary>
    public interface IZVKObjectMap
    {
        /// <summary>
        /// Ключ справочника ЦП/УСЧ.
        /// </summary>
        int Id { get; }

        string Name { get; }

        /// <summary>
        /// Объект МОДЕС.
        /// </summary>
        int IdInner { get; }
    }

    /// <summary>
    /// Справочный ЦП/УСЧ.
    /// </summary>
    public class ZVKObjectMap : IZVKObjectMap
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int IdInner { get; set; }
    }

    /// <summary>
    /// Оборудование ЗВК.
    /// </summary>
    public interface IZVKEquipment
    {
        int Id { get; }

        string Name { get; }

        /// <summary>
        /// Объект МОДЕС.
        /// </summary>
        int IdInner { get; }
    }

    /// <summary>
    /// Оборудование ЗВК.
    /// </summary>
    public class ZVKEquipment : IZVKEquipment
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int IdInner { get; set; }
    }

    /// <summary>
    /// Запись истории передачи ЗВК.
    /// </summary>
    public interface IZVKTransferItem
    {
        /// <summary>
        /// Id заявки ЗВК.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Ключ справочника ЦП/УСЧ.
        /// </summary>
        int IdZvkHost { get; }

        DateTime Dt { get; }

        /// <summary>
        /// Статус выполнения запроса (0 - не выполнен).
        /// </summary>
        int Status { get; }
    }

    /// <summary>
    /// REST запрос на ЦП/УСЧ.
    /// </summary>
    public class ZVKTransferItem : IZVKTransferItem
    {
        public int Id { get; set; }

        public int IdZvkHost { get; set; }

        public DateTime Dt { get; set; }

        public int Status { get; set; }
    }

    /// <summary>
    /// Соответствие объекта мапинга объекту МОДЕС.
    /// </summary>
    public class ZVKMapping : DataModel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int IdInner { get; set; }
    }

    /// <summary>
    /// Элемент справочника ЗВК.
    /// </summary>
    public abstract class ZVKDictionaryItem
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Вид проведения работ ЗВК.
    /// </summary>
    public class ZVKRepairType : ZVKDictionaryItem
    {
    }

    /// <summary>
    /// Категория ЗВК.
    /// </summary>
    public class ZVKCategory : ZVKDictionaryItem
    {
    }

    /// <summary>
    /// Состояние ЗВК для пользователя.
    /// </summary>
    public class ZVKUserState : ZVKDictionaryItem
    {
    }

    /// <summary>
    /// Рабочее состояние (АСУТП) ЗВК.
    /// </summary>
    public class ZVKWorkState : ZVKDictionaryItem
    {
    }

    /// <summary>
    /// Тип устройства ЗВК.
    /// </summary>
    public class ZVKDeviceType : ZVKDictionaryItem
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
