// Stand-in for the maker's Fetch framework (Fetch.Common), which is not available: written from how this project calls it.
using System;
using System.Globalization;

namespace Fetch.Common
{
    /// <summary>
    /// Formats and parses dates with an explicit pattern in the invariant culture.
    /// </summary>
    public class DateFormat
    {
        public static string Format(DateTime date, string format)
        {
            return date.ToString(format, CultureInfo.InvariantCulture);
        }

        public static DateTime Format(string value, string format)
        {
            return DateTime.ParseExact(value, format, CultureInfo.InvariantCulture);
        }
    }
}
