using System;
using Fetch.Common;

namespace Salary.Common.Time
{
    /// <summary>
    /// A period of months (FromDate to ToDate) seen as the data stood on one day (ViewPoint):
    /// rows count when their bgn_date..end_date meets the period and their
    /// implement_date..disable_date holds the view point.
    /// </summary>
    [Serializable]
    public class TimeScope
    {
        private DateTime _FromDate;
        private DateTime _ToDate;
        private DateTime _ViewPoint;

        /// <summary>
        /// The current month, seen today.
        /// </summary>
        public TimeScope(Salary.Common.Context.Context context)
            : this(TimeController.CurrentDate(context), context)
        {
        }

        /// <summary>
        /// The month of the date, seen today.
        /// </summary>
        public TimeScope(DateTime month, Salary.Common.Context.Context context)
            : this(PowerTools.FirstDayOfMonth(month), PowerTools.LastDayOfMonth(month), TimeController.CurrentDate(context))
        {
        }

        public TimeScope(DateTime fromDate, DateTime toDate, Salary.Common.Context.Context context)
            : this(fromDate, toDate, TimeController.CurrentDate(context))
        {
        }

        public TimeScope(DateTime fromDate, DateTime toDate, DateTime viewPoint)
        {
            _FromDate = fromDate;
            _ToDate = toDate;
            _ViewPoint = viewPoint;
        }

        public DateTime FromDate
        {
            get { return _FromDate; }
            set { _FromDate = value; }
        }

        public DateTime ToDate
        {
            get { return _ToDate; }
            set { _ToDate = value; }
        }

        public DateTime ViewPoint
        {
            get { return _ViewPoint; }
            set { _ViewPoint = value; }
        }

        public bool IsSingleMonth
        {
            get { return _FromDate.Year == _ToDate.Year && _FromDate.Month == _ToDate.Month; }
        }

        public bool IsCurrentVersion(Salary.Common.Context.Context context)
        {
            return _ViewPoint.Date == TimeController.CurrentDate(context);
        }

        public virtual bool IsRaw()
        {
            return false;
        }

        public string TableTimeString(string table, Salary.Common.Context.Context context)
        {
            return table + ".bgn_date<=" + context.db.DBString(_ToDate) + " and " + table + ".end_date>=" + context.db.DBString(_FromDate);
        }

        public string TableVersionString(string table, Salary.Common.Context.Context context)
        {
            return table + ".implement_date<=" + context.db.DBString(_ViewPoint) + " and " + table + ".disable_date>=" + context.db.DBString(_ViewPoint);
        }

        /// <summary>
        /// The period and version in words, e.g. "2024年03月至2024年05月（2024年06月01日版）".
        /// </summary>
        public string ToStringInHZ(Salary.Common.Context.Context context)
        {
            return DateFormat.Format(_FromDate, "yyyy年MM月") + "至" + DateFormat.Format(_ToDate, "yyyy年MM月") + "（" + DateFormat.Format(_ViewPoint, "yyyy年MM月dd日") + "版）";
        }
    }
}
