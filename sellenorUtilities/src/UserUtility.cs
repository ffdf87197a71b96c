using System;
using System.Globalization;

namespace sellenor.Utilities
{
    public static class UserUtility
    {
        public static string GetPresentationStringValue(string name, object value, long year)
        {
            return GetPresentationStringValue(name, value, year, 1);
        }

        /// <summary>
        /// Amounts are whole kronor times the sign, with Swedish digit grouping. A balance change
        /// above zero gets a "+" first; a day of the year is shown as its date in that year.
        /// </summary>
        public static string GetPresentationStringValue(string name, object value, long year, long sign)
        {
            if (value == null || value is DBNull)
                return "";

            switch (name)
            {
                case "amount":
                case "startingbalance":
                case "endingbalance":
                    return (Convert.ToInt64(value) * sign).ToString("N0", new CultureInfo("sv-SE"));

                case "balancechange":
                    return (Convert.ToInt64(value) * sign > 0 ? "+" : "") + GetPresentationStringValue("amount", value, year, sign);

                case "dayofyear":
                    return CalenderUtility.GetDateFromYearAndDay((int) year, Convert.ToInt32(value));

                default:
                    return Convert.ToString(value);
            }
        }
    }
}
