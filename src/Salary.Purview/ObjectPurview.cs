using System;

namespace Salary.Purview
{
    /// <summary>
    /// The permissions held on one purview object.
    /// </summary>
    public class ObjectPurview
    {
        protected IPurviewObject _IPO;

        public ObjectPurview(IPurviewObject ipo)
        {
            _IPO = ipo;
        }
    }
}
