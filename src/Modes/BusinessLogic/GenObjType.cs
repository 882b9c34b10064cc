using System;
using System.Collections.Generic;

namespace Modes.BusinessLogic
{
    /// <summary>
    /// Тип объекта генерации (метаданные).
    /// </summary>
    public class GenObjType
    {
        public GenObjType()
        {
            VarParams = new List<GenObjTypeParam>();
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Неделимый объект (станция): блокируется, рассчитывается и сохраняется целиком.
        /// </summary>
        public bool IsInfrangible { get; set; }

        /// <summary>
        /// Переменные параметры типа в порядке хранения.
        /// </summary>
        public IList<GenObjTypeParam> VarParams { get; set; }
    }

    /// <summary>
    /// Переменный параметр типа объекта генерации (метаданные).
    /// </summary>
    public class GenObjTypeParam
    {
        public int Id { get; set; }

        public int Order { get; set; }

        public ModesValueType ValueType { get; set; }

        public string Name { get; set; }

        public int IdValueType { get; set; }

        /// <summary>
        /// Шаг значений, секунды.
        /// </summary>
        public int Step { get; set; }
    }

    /// <summary>
    /// Набор типов объектов генерации на дату.
    /// </summary>
    public interface IGenObjectTypeCollection : IEnumerable<GenObjType>
    {
    }

    /// <summary>
    /// Набор типов объектов генерации на дату.
    /// </summary>
    public class GenObjTypeCollection : List<GenObjType>, IGenObjectTypeCollection
    {
    }

    /// <summary>
    /// Описание параметра.
    /// </summary>
    public interface IParamDefinition
    {
        int Id { get; }

        string Name { get; }

        /// <summary>
        /// Тип значения (MODES_ValueTypes.id).
        /// </summary>
        int IdValueType { get; }

        string XmlTag { get; }
    }

    /// <summary>
    /// Описание параметра (MODES_Params).
    /// </summary>
    public class ParamDefinition : IParamDefinition
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int IdValueType { get; set; }

        public string XmlTag { get; set; }
    }

    /// <summary>
    /// Свойства воплощения параметра в типе объекта (MODES_ObjectTypeParams): действует с Dt1 по Dt2 (исключительно).
    /// </summary>
    public class VarParamPropertyes
    {
        public VarParamPropertyes()
        {
            IdAreas = new List<int>();
            IdTasks = new List<int>();
        }

        /// <summary>
        /// Идентификатор воплощения.
        /// </summary>
        public int Id { get; set; }

        public int IdObjectType { get; set; }

        public int IdParam { get; set; }

        public string ParamName { get; set; }

        /// <summary>
        /// Постоянный параметр.
        /// </summary>
        public bool Const { get; set; }

        public DateTime Dt1 { get; set; }

        public DateTime? Dt2 { get; set; }

        public bool Input { get; set; }

        public bool Required { get; set; }

        public int? DefSource { get; set; }

        public string DefVal { get; set; }

        public int IdSource { get; set; }

        public int Order { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Шаг значений, секунды (0 - шаг сетки).
        /// </summary>
        public int Step { get; set; }

        public List<int> IdAreas { get; set; }

        public List<int> IdTasks { get; set; }
    }

    /// <summary>
    /// Источник значений параметра для формирования макета.
    /// </summary>
    public class ParamSource
    {
    }

    /// <summary>
    /// Локальный тип перечисления.
    /// </summary>
    public class EnumValueType
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public EnumTypeItem[] Values { get; set; }
    }
}
