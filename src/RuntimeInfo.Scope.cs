using Salary.DataConfig;

namespace Salary.DataAccess
{
    public partial class RuntimeInfo
    {
        /// <summary>
        /// The query scope; scope 1 restricts nothing.
        /// </summary>
        public Scope Scope;
    }
}
