using System;

namespace Salary.Common.Time
{
    /// <summary>
    /// The dates that versions are counted from.
    /// </summary>
    public class TimeController
    {
        public static DateTime CurrentDate(Salary.Common.Context.Context context)
        {
            return DateTime.Today;
        }

        /// <summary>
        /// The disable_date of a version that has not ended.
        /// </summary>
        public static DateTime MaxDate()
        {
            return new DateTime(9999, 12, 31);
        }
    }
}
