using System;
using System.Collections;

namespace Salary.Common.Etype
{
    /// <summary>
    /// A list of employee types.
    /// </summary>
    [Serializable]
    public class EtypeCollection : CollectionBase
    {
        public EtypeData this[int index]
        {
            get { return (EtypeData)List[index]; }
        }

        public int Add(EtypeData etype)
        {
            return List.Add(etype);
        }

        public void Add(EtypeCollection etypes)
        {
            foreach (EtypeData etype in etypes)
            {
                Add(etype);
            }
        }

        /// <summary>
        /// The types of this list whose ID is also in the other.
        /// </summary>
        public EtypeCollection And(EtypeCollection other)
        {
            EtypeCollection result = new EtypeCollection();
            foreach (EtypeData etype in this)
            {
                foreach (EtypeData o in other)
                {
                    if (o.ID == etype.ID)
                    {
                        result.Add(etype);
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The IDs separated by commas, e.g. "1,2,3".
        /// </summary>
        public override string ToString()
        {
            string[] ids = new string[Count];
            for (int i = 0; i < Count; i++)
            {
                ids[i] = this[i].ID.ToString();
            }
            return string.Join(",", ids);
        }
    }
}
