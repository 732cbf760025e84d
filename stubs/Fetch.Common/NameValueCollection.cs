// Stand-in for the maker's Fetch framework (Fetch.Common), which is not available: written from how this project calls it.
using System;
using System.Collections;

namespace Fetch.Common
{
    /// <summary>
    /// A list of NameValue items.
    /// </summary>
    public class NameValueCollection : CollectionBase
    {
        public int Add(NameValue nv)
        {
            return List.Add(nv);
        }

        public bool Contains(NameValue nv)
        {
            if (nv == null)
            {
                return false;
            }
            foreach (NameValue item in InnerList)
            {
                if (item != null && item.Name == nv.Name && object.Equals(item.Value, nv.Value))
                {
                    return true;
                }
            }
            return false;
        }

        public NameValue this[int index]
        {
            get { return (NameValue)List[index]; }
            set { List[index] = value; }
        }
    }
}
