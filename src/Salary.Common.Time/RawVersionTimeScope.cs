using System;

namespace Salary.Common.Time
{
    /// <summary>
    /// A period with no view point of its own: it is seen as the data stands today.
    /// </summary>
    [Serializable]
    public class RawVersionTimeScope : TimeScope
    {
        public RawVersionTimeScope(DateTime fromDate, DateTime toDate)
            : base(fromDate, toDate, DateTime.Today)
        {
        }

        public override bool IsRaw()
        {
            return true;
        }
    }
}
