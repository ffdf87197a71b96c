using System;
using System.Globalization;

namespace sellenor.Utilities
{
    public static class CalenderUtility
    {
        /// <summary>
        /// Day 1 is 1 January. For example, day 32 of 2025 gives "2025-02-01".
        /// </summary>
        public static string GetDateFromYearAndDay(int year, int day)
        {
            return new DateTime(year, 1, 1).AddDays(day - 1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The Swedish name of the month that the day falls in, "mars", or "mars 2025" with the
        /// year added.
        /// </summary>
        public static string GetMonthFromDayInYear(int year, int day, bool withYear)
        {
            DateTime date = new DateTime(year, 1, 1).AddDays(day - 1);
            return date.ToString(withYear ? "MMMM yyyy" : "MMMM", new CultureInfo("sv-SE"));
        }
    }
}
