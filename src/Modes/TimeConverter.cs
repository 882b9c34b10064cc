/*
 * Keeps one parsed time zone per SyncZone in a shared dictionary. InitializeTimeConv parses a
 * setting and stores it under a lock, and both conversions read only the entry under Site, which
 * is the same key as Central.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Modes
{
    /// <summary>
    /// Перевод между системным временем (UTC) и местным временем центра (HQ).
    /// Настройка зоны - текст: идентификатор часового пояса системы или строка
    /// TimeZoneInfo.ToSerializedString(). Без настройки используется пояс компьютера.
    /// </summary>
    public static class TimeConverter
    {
        private static readonly object locker = new object();
        private static readonly Dictionary<SyncZone, TimeZoneInfo> zones = new Dictionary<SyncZone, TimeZoneInfo>();

        /// <summary>
        /// Reads the zone setting from the stream (from its start, whatever its position).
        /// </summary>
        public static void InitializeTimeConv(SyncZone zone, Stream config)
        {
            if (config == null)
                throw new ArgumentNullException("config");
            if (config.CanSeek)
                config.Position = 0;
            string text;
            // The last argument leaves the caller's stream open, and a byte order mark, if
            // present, overrides UTF-8.
            using (var reader = new StreamReader(config, System.Text.Encoding.UTF8, true, 1024, true))
            {
                text = reader.ReadToEnd().Trim();
            }
            // Parsing happens before the lock, so a bad setting throws and leaves any earlier zone
            // in place.
            TimeZoneInfo info = Parse(text);
            lock (locker)
            {
                zones[zone] = info;
            }
        }

        public static DateTime SystemToLocalHqEx(DateTime dt)
        {
            // The Kind of dt is ignored and the value is read as UTC; with a zone at UTC+3 and no
            // daylight saving, 09:00 becomes 12:00, marked Unspecified.
            return DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(dt, DateTimeKind.Utc), HqZone()), DateTimeKind.Unspecified);
        }

        public static DateTime LocalHqToSystemEx(DateTime dt)
        {
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), HqZone());
        }

        private static TimeZoneInfo HqZone()
        {
            lock (locker)
            {
                TimeZoneInfo info;
                if (zones.TryGetValue(SyncZone.Site, out info))
                    return info;
            }
            return TimeZoneInfo.Local;
        }

        private static TimeZoneInfo Parse(string text)
        {
            if (string.IsNullOrEmpty(text))
                throw new FormatException("Пустая настройка перевода поясного времени");
            // TimeZoneInfo.ToSerializedString output contains ';' separators, so such text is
            // parsed as a serialized zone and any other text as a system zone id.
            if (text.IndexOf(';') >= 0)
                return TimeZoneInfo.FromSerializedString(text);
            return TimeZoneInfo.FindSystemTimeZoneById(text);
        }
    }
}
