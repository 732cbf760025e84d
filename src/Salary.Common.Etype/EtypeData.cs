/*
 * Serializable holder of an employee-type id and name; the id-only constructor leaves Name null.
 */
using System;

namespace Salary.Common.Etype
{
    /// <summary>
    /// An employee type.
    /// </summary>
    [Serializable]
    public class EtypeData
    {
        public int ID;
        public string Name;

        public EtypeData()
        {
        }

        public EtypeData(int id)
        {
            ID = id;
        }
    }
}
