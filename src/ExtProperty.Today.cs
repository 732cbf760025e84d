using System;

namespace Salary.DataAccess
{
    public partial class ExtProperty
    {
        /// <summary>
        /// The current date when the property was loaded: versions are dated from it.
        /// </summary>
        private DateTime currentDate;
    }
}
