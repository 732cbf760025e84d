/*
 * One pending change entry, filled by Update.AddLog and written by Update.EndUpdate as one
 * UpdateLogDetail row; Table uses the Salary.Common.Field type.
 */
using Salary.Common.Field;
using Salary.Common.Time;

namespace Salary.DataAccess
{
    /// <summary>
    /// 在表格中，相应修改的日志。
    /// </summary>
    public class UpdateLogItem
    {
        public DataTable Table;
        public DataField Field;

        public int ID1;
        public int ID2;

        public string OldValue;

        public string NewValue;

        public ICommandCaller Caller;

        public System.DateTime FromDate;
        public System.DateTime ToDate;
    }
}
