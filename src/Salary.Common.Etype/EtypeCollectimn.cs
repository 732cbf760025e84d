using System;
using System.Collections;

namespace Salary.Common.Etype
{
    /// <summary>
    /// A list of employee types.
    /// </summary>
    [Serializable]
    public class EtypeCollectimn : CollectionBase
    {
        public EtypeData this[int index]
        {
            get { return (EtypeData)List[index]; }
        }

        public int Add(EtypeData etype)
        {
            return List.Add(etype);
        }

        public void Add(EtypeCollectimn etypes)
        {
            foreach (EtypeData etype in etypes)
            {
                Add(etype);
            }
        }

        /// <summary>
        /// The types of this list whose ID is also in the other.
        /// </summary>
        public EtypeCollectimn And(EtypeCollectimn other)
        {
            EtypeCollectimn result = new EtypeCollectimn();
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
