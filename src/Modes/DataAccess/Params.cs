using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;

namespace Modes.DataAccess
{
    #region Presentation
    /// <summary>
    /// One generator schedule row for the CSV export.
    /// </summary>
    internal class GraphicGenItem
    {
        public string NameRGE { get; set; }

        public int InternalNumber { get; set; }

        /// <summary>
        /// Both values are nullable, so a missing value stays null and is not turned into zero.
        /// </summary>
        public int? Pдг_const { get; set; }
        public double? Pдг_заяв { get; set; }
    }

    /// <summary>
    /// One row of unit limits for the CSV export; nullable values let a missing limit stay separate
    /// from zero.
    /// </summary>
    internal class OgranOgrItem
    {
        /// <summary>
        /// Наименование РГЕ/РГЕЭБ
        /// </summary>
        public string NameRGE { get; set; }
        /// <summary>
        /// Внутренний номер
        /// </summary>
        public int InternalNumber { get; set; }
        /// <summary>
        /// Максимум общий
        /// </summary>
        public double? Pмакс_общ { get; set; }
        /// <summary>
        /// Минимум общий
        /// </summary>
        public double? Pмин_общ { get; set; }
        /// <summary>
        /// Максимум тепловой
        /// </summary>
        public double? Pмакс_тепл { get; set; }
        /// <summary>
        /// Минимум тепловой
        /// </summary>
        public double? Pмин_тепл { get; set; }
        /// <summary>
        /// Максимум собственных нужд
        /// </summary>
        public double? Pмакс_СО { get; set; }
        /// <summary>
        /// Минимум собственных нужд
        /// </summary>
        public double? Pмин_СО { get; set; }
        /// <summary>
        /// Разгрузка
        /// </summary>
        public double? Vвниз_заяв { get; set; }
        /// <summary>
        /// Нагрузка
        /// </summary>
        public double? Vвверх_заяв { get; set; }
    }

    /// <summary>
    /// One row of block limits; state, stateBlok and Remont are nullable ints, so an unknown state
    /// stays null.
    /// </summary>
    internal class OgranBlockItem
    {
        public string NameEGO { get; set; }

        public int InternalNumber { get; set; }

        public double? Pмакс { get; set; }
        public double? Pмин { get; set; }

        public int? state { get; set; }
        public double? Vвниз_заяв { get; set; }
        public double? Vвверх_заяв { get; set; }
        public int? stateBlok { get; set; }
        public int? Remont { get; set; }
    }
    /// <summary>
    /// One row of boiler limits, with nullable maximum and minimum.
    /// </summary>
    internal class OgranCotloagregatItem
    {
        public string NameEKO { get; set; }

        public int InternalNumber { get; set; }

        public double? Pмакс { get; set; }
        public double? Pмин { get; set; }

    }

    /// <summary>
    /// One row of daily integral limits; the start and finish numbers are nullable and set only
    /// when joining applies.
    /// </summary>
    internal class IntegralOgranItem
    {
        public string Name { get; set; }
        /// <summary>
        /// Внутренний номер Стартовый, если склеивание есть
        /// </summary>
        public int? InternalNumberStart { get; set; }
        /// <summary>
        /// Внутренний номер Фиалньный, если склеивание есть
        /// </summary>
        public int? InternalNumberFinish { get; set; }
        /// <summary>
        /// Номер ограничения (ссылка на Stype)
        /// </summary>
        public int? OgrType { get; set; }
        /// <summary>
        /// Минимум
        /// </summary>
        public double? Pогр_сут_мин { get; set; }
        /// <summary>
        /// Максимум
        /// </summary>
        public double? Pогр_сут_макс { get; set; }
        /// <summary>
        /// Вкл/Выкл
        /// </summary>
        public int? state { get; set; }
    }
    #endregion

}
