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
    }

    /// <summary>
    /// Свойства воплощения переменного параметра в типе объекта.
    /// </summary>
    public class VarParamPropertyes
    {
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
    }
}
