using System;

namespace Salary.Common.Enum
{
    /// <summary>
    /// An enumeration whose items depend on a key given later, e.g. the sections of one unit.
    /// </summary>
    [Serializable]
    public abstract class ProxyEnum : Enum
    {
        /// <summary>
        /// Chooses the key the items depend on and loads them; false when the key is refused.
        /// </summary>
        public abstract bool SetProxyKey(string key, Salary.Common.Context.Context context);

        /// <summary>
        /// Records that proxy key pk maps to the value id.
        /// </summary>
        public abstract void AddProxy(string pk, int id);

        /// <summary>
        /// The items for the current key, as key and name pairs.
        /// </summary>
        public abstract Fetch.Common.NameValueCollection GetProxyKeys();
    }
}
