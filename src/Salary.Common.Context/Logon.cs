using System.Collections;

namespace Salary.Common.Context
{
    /// <summary>
    /// The logged-on user: the login name and the user's defaults (DefaultScope, DefaultEtype,
    /// DefaultDepartment), read by name; a default not set reads as null.
    /// </summary>
    public class Logon
    {
        private Hashtable _Defaults = new Hashtable();

        public string LoginName;

        public Logon(string loginName)
        {
            LoginName = loginName == null ? "" : loginName;
        }

        public object this[string name]
        {
            get { return _Defaults[name]; }
            set { _Defaults[name] = value; }
        }
    }
}
