// Stand-in for the maker's Fetch framework (Fetch.Common), which is not available: written from how this project calls it.
using System;
using System.Globalization;

namespace Fetch.Common
{
    /// <summary>
    /// Small static helpers for numbers, dates and value comparison.
    /// </summary>
    public class PowerTools
    {
        public static bool IsInteger(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }
            int value;
            return int.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value);
        }

        public static DateTime LastDayOfMonth(DateTime d)
        {
            return new DateTime(d.Year, d.Month, DateTime.DaysInMonth(d.Year, d.Month), 0, 0, 0, d.Kind);
        }

        public static DateTime FirstDayOfMonth(DateTime d)
        {
            return new DateTime(d.Year, d.Month, 1, 0, 0, 0, d.Kind);
        }

        public static DateTime DateAdd(string interval, int number, DateTime date)
        {
            if (interval != "d")
            {
                throw new ArgumentException("Unsupported date interval: " + interval, "interval");
            }
            return date.AddDays(number);
        }

        public static bool ObjectCompare(object a, object b)
        {
            bool aNull = a == null || a is DBNull;
            bool bNull = b == null || b is DBNull;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            if (IsNumeric(a) && IsNumeric(b))
            {
                return Convert.ToDecimal(a, CultureInfo.InvariantCulture) == Convert.ToDecimal(b, CultureInfo.InvariantCulture);
            }
            return object.Equals(a, b);
        }

        private static bool IsNumeric(object o)
        {
            return o is int || o is long || o is short || o is byte || o is decimal || o is double || o is float;
        }
    }
}
