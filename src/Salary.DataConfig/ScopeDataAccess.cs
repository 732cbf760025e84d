namespace Salary.DataConfig
{
    /// <summary>
    /// Reads scopes from the scope table.
    /// </summary>
    public class ScopeDataAccess
    {
        /// <summary>
        /// The scope of that ID, or null when there is none.
        /// </summary>
        public static Scope SearchByID(int id, Salary.Common.Context.Context context)
        {
            object clause = context.GetCommand("select coalesce(clause, '') from scope where scope_id=@p0", id).ExecuteScalar();
            if (clause == null)
            {
                return null;
            }
            Scope scope = new Scope();
            scope.ID = id;
            scope.Condition = (string)clause;
            return scope;
        }
    }
}
