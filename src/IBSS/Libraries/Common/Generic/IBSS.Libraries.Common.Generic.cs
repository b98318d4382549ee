using System;
using System.Collections.Generic;
using System.Globalization;

namespace IBSS.Libraries.Common.Generic
{
    public static class Strings
    {
        /// <summary>
        /// True when both strings are equal, ignoring case when asked; two nulls are equal.
        /// </summary>
        public static bool Compare(this string value, string other, bool ignoreCase)
        {
            return string.Equals(value, other, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// Time spans written as their largest unit followed by a given number of smaller units, for
    /// example "4 min 12 sec" or "365 days 21 hours".
    /// </summary>
    public static class TimeSpans
    {
        public enum DisplayFormat
        {
            Short
        }

        private static readonly long[] _unitTicks = { TimeSpan.TicksPerDay, TimeSpan.TicksPerHour, TimeSpan.TicksPerMinute, TimeSpan.TicksPerSecond };
        private static readonly string[] _shortUnits = { "days", "hours", "min", "sec" };

        /// <summary>
        /// Cuts off every unit below the largest one and the given number of units after it, so
        /// 4 min 12.7 sec with precision 1 gives 4 min 12 sec.
        /// </summary>
        public static TimeSpan Floor(TimeSpan value, int precision)
        {
            long unit = _unitTicks[Math.Min(LargestUnit(value) + precision, _unitTicks.Length - 1)];
            return new TimeSpan(value.Ticks - value.Ticks % unit);
        }

        /// <summary>
        /// Writes the largest unit and the given number of units after it, leaving out those that
        /// are zero; a span under one second is "0 sec".
        /// </summary>
        public static string ToReadableString(this TimeSpan value, int precision, DisplayFormat format)
        {
            int largest = LargestUnit(value);
            List<string> parts = new();
            for (int i = largest; i <= Math.Min(largest + precision, _unitTicks.Length - 1); i++)
            {
                long count = value.Ticks / _unitTicks[i] % (i == 0 ? long.MaxValue : _unitTicks[i - 1] / _unitTicks[i]);
                if (count > 0)
                {
                    parts.Add($"{count} {_shortUnits[i]}");
                }
            }

            return parts.Count > 0 ? string.Join(" ", parts) : $"0 {_shortUnits[_shortUnits.Length - 1]}";
        }

        private static int LargestUnit(TimeSpan value)
        {
            int index = 0;
            while (index < _unitTicks.Length - 1 && Math.Abs(value.Ticks) < _unitTicks[index])
            {
                index++;
            }
            return index;
        }
    }

    public static class DateTimes
    {
        /// <summary>
        /// Writes the date and time in the general format of the named culture, such as "en-US".
        /// </summary>
        public static string ToFormatedDateTime(this DateTime value, string cultureName)
        {
            return value.ToString(CultureInfo.GetCultureInfo(cultureName));
        }

        public static string ToFormatedDateTime(this DateTimeOffset value, string cultureName)
        {
            return value.ToString(CultureInfo.GetCultureInfo(cultureName));
        }
    }
}
