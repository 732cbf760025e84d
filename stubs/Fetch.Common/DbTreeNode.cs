// Stand-in for the maker's Fetch framework (Fetch.Common), which is not available: written from how this project calls it.
using System;
using System.Collections.Generic;
using System.Data;

namespace Fetch.Common
{
    /// <summary>
    /// One node of a DbTree: a data row and the nodes of its child rows.
    /// </summary>
    public class DbTreeNode
    {
        public DataRow valObject;

        public List<DbTreeNode> Branch;

        internal string keyField;

        public object HasChild(string key)
        {
            if (Branch == null)
            {
                return null;
            }
            foreach (DbTreeNode child in Branch)
            {
                if (child.valObject != null && Convert.ToString(child.valObject[child.keyField]) == key)
                {
                    return child;
                }
                object found = child.HasChild(key);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
