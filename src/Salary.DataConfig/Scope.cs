using System;

namespace Salary.DataConfig
{
    /// <summary>
    /// A query scope: the set of records a user may see, kept as an SQL condition.
    /// </summary>
    [Serializable]
    public class Scope
    {
        public int ID;
        public string Condition = "";

        public string Clause(Salary.Common.Context.Context context)
        {
            return Condition;
        }
    }
}
