/*
 * Reads the reminder schedule: a session begins on each selected day at Start and ends at End, an
 * End not after Start runs overnight into the next day, and AllDay makes it the whole day. A
 * session belongs to the day it begins. Times are wall-clock times in the zone given.
 */
using System;

namespace WaterBreak {
    internal static class Schedule {
        /// <summary>
        /// The start of the session that contains now, or null in quiet hours. Yesterday is looked
        /// at too, since its session may still run overnight.
        /// </summary>
        internal static DateTimeOffset? Current(Preferences p, DateTimeOffset now, TimeZoneInfo zone) {
            DateTime today = TimeZoneInfo.ConvertTime(now, zone).Date; DateTimeOffset begin, end;
            for (int i = -1; i <= 0; i++) if (Session(p, today.AddDays(i), zone, out begin, out end) && begin <= now && now < end) return begin;
            return null;
        }
        /// <summary>
        /// When the next session begins; eight days reach the same weekday again, so any selected
        /// day is found, and with no day selected now comes back.
        /// </summary>
        internal static DateTimeOffset NextStart(Preferences p, DateTimeOffset now, TimeZoneInfo zone) {
            DateTime today = TimeZoneInfo.ConvertTime(now, zone).Date; DateTimeOffset begin, end;
            for (int i = 0; i <= 7; i++) if (Session(p, today.AddDays(i), zone, out begin, out end) && begin > now) return begin;
            return now;
        }
        /// <summary>
        /// The bounds of the session that begins on day, and whether day is selected at all.
        /// </summary>
        static bool Session(Preferences p, DateTime day, TimeZoneInfo zone, out DateTimeOffset begin, out DateTimeOffset end) {
            begin = ToUtc(day.AddMinutes(p.AllDay ? 0 : p.Start), zone); end = ToUtc(day.AddMinutes(p.AllDay ? 1440 : p.End > p.Start ? p.End : p.End + 1440), zone);
            return (p.Days & (1 << (int)day.DayOfWeek)) != 0;
        }
        /// <summary>
        /// A wall-clock time in zone as an instant. GetUtcOffset gives the standard offset for a
        /// time the zone skips at a daylight-saving change, so 2:30 lands at 3:30, and for a
        /// repeated time, which takes its second occurrence; neither throws.
        /// </summary>
        internal static DateTimeOffset ToUtc(DateTime local, TimeZoneInfo zone) {
            local = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
            return new DateTimeOffset(local, zone.GetUtcOffset(local)).ToUniversalTime();
        }
    }
}
