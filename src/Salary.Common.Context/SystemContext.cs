using Salary.SystemFramework;

namespace Salary.Common.Context
{
    /// <summary>
    /// A context on the database named in the settings; with a null logon it has no user.
    /// </summary>
    public class SystemContext : Context
    {
        public SystemContext(Logon logon)
            : base(ApplicationConfiguration.ConnectionString, logon)
        {
        }
    }
}
