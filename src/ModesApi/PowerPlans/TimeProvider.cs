using System;
using Modes;

namespace ModesApi.PowerPlans
{
    /// <summary>
    /// Process-wide time source, so tests or hosts can swap in their own clock through Current.
    /// </summary>
    public abstract class TimeProvider
    {
        /// <summary>
        /// Объект <see cref="TimeProvider"/>
        /// </summary>
        private static TimeProvider current = DefaultTimeProvider.Instance;

        /// <summary>
        /// Время по Гринвичу
        /// </summary>
        public abstract DateTime UtcNow { get; }

        /// <summary>
        /// Дата сегодня по Гринвичу
        /// </summary>
        public abstract DateTime UtcNowDate { get; }

        /// <summary>
        /// Реализация <see cref="TimeProvider"/>
        /// </summary>
        public static TimeProvider Current
        {
            get
            {
                return current;
            }
            set
            {
                // Null is refused so every caller of Current can use it without a null check.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                current = value;
            }
        }

        /// <summary>
        ///  Сбрасывает текущий инстанс <see cref="TimeProvider"/> в дефолтный
        /// </summary>
        public static void ResetToDefault()
        {
            current = DefaultTimeProvider.Instance;
        }

        /// <summary>
        /// Перевод в UTC
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public abstract DateTime GetUtcDate(DateTime dt);

        /// <summary>
        /// Перевод в системное
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public abstract DateTime GetSystemDate(DateTime dt);

        /// <summary>
        /// Перевод в локальное время в ХС
        /// </summary>
        /// <param name="utcDt"></param>
        /// <returns></returns>
        public abstract DateTime GetLocalDate(DateTime utcDt);
    }

    /// <summary>
    /// Дефолтовая, реализация работает с системным временем
    /// </summary>
    internal sealed class DefaultTimeProvider : TimeProvider
    {
        /// <summary>
        /// Объект универсальной работы со временем
        /// </summary>
        private static DefaultTimeProvider s_instance;

        /// <summary>
        /// .ctor
        /// </summary>
        static DefaultTimeProvider()
        {
            s_instance = new DefaultTimeProvider();
        }

        public static TimeProvider Instance
        {
            get
            {
                return s_instance;
            }
        }

        /// <summary>
        /// Блочим создание счастья
        /// </summary>
        private DefaultTimeProvider ()
        {
        }

        public override DateTime UtcNow
        {
            get
            {
                return DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Takes today's headquarters date, as GetSystemDate does, and converts that midnight to
        /// system time, so it changes once per headquarters day.
        /// </summary>
        public override DateTime UtcNowDate
        {
            get
            {
                return GetSystemDate(DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Drops the time of day before converting, so all moments of one day map to the same
        /// system-time day start.
        /// </summary>
        public override DateTime GetUtcDate(DateTime dt)
        {
            return TimeConverter.LocalHqToSystemEx(dt.Date);
        }

        public override DateTime GetLocalDate(DateTime utcDt)
        {
            return TimeConverter.SystemToLocalHqEx(utcDt).Date;
        }

        /// <summary>
        /// Converts to local first, then truncates, so the day boundary follows local time rather
        /// than the UTC calendar.
        /// </summary>
        public override DateTime GetSystemDate(DateTime dt)
        {
            return TimeConverter.LocalHqToSystemEx(TimeConverter.SystemToLocalHqEx(dt).Date);
        }
    }
}
