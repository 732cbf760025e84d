using System;
using System.Data;
using Salary.Common.Etype;

namespace Salary.WorkFlow
{
    /// <summary>
    /// Workflow checks: whether an item is locked for the employee types concerned.
    /// </summary>
    public class WorkFlow
    {
        /// <summary>
        /// False when workflowlock locks the item (style, name) for one of the etypes of ec; true
        /// otherwise, also when no etype is named.
        /// </summary>
        public static bool Allow(EtypeCollection ec, string style, string name, Salary.Common.Context.Context context)
        {
            if (ec == null || ec.Count == 0)
            {
                return true;
            }
            int[] ids = new int[ec.Count];
            for (int i = 0; i < ec.Count; i++)
            {
                ids[i] = ec[i].ID;
            }
            IDbCommand cmd = context.GetCommand(
                "select count(*) from workflowlock where lock_style = @p0 and lock_name = @p1 and etype_id = any(@p2)",
                style, name, ids);
            using (cmd)
            {
                object n = cmd.ExecuteScalar();
                return Convert.ToInt64(n) == 0;
            }
        }
    }
}
