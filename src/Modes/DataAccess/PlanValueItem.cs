using System;

namespace Modes.DataAccess
{
    /// <summary>
    /// Параметр плана.
    /// </summary>
    public class PlanFactorItem
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Версия плана по станции.
    /// </summary>
    public class PlanInfoItem
    {
        public int IdInner { get; set; }

        public PlanType Type { get; set; }

        /// <summary>
        /// Сутки плана (системное время начала суток).
        /// </summary>
        public DateTime Day { get; set; }

        /// <summary>
        /// Время получения версии.
        /// </summary>
        public DateTime Version { get; set; }

        public string ClientId { get; set; }
    }

    /// <summary>
    /// Значение плана.
    /// </summary>
    public class PlanValueItem
    {
        public int IdInner { get; set; }

        public int IdFactor { get; set; }

        public PlanType Type { get; set; }

        public DateTime Day { get; set; }

        public DateTime Version { get; set; }

        /// <summary>
        /// Номер интервала суток.
        /// </summary>
        public int Point { get; set; }

        public double? Value { get; set; }
    }
}
