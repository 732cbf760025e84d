// Stand-in for the maker's Fetch framework (Fetch.Common), which is not available: written from how this project calls it.
using System;
using System.Collections.Generic;
using System.Data;

namespace Fetch.Common
{
    /// <summary>
    /// Builds a tree of DbTreeNode from a table whose rows point at their parent row.
    /// </summary>
    public class DbTree
    {
        public DataTable Table { get; set; }

        public string ParentField { get; set; }

        public string KeyField { get; set; }

        public string SortField { get; set; }

        public object RootKey { get; set; }

        protected DbTreeNode Root { get; private set; }

        public void GenerateTree()
        {
            // Current rows (deleted ones left out), in table order or sorted by SortField.
            List<DataRow> rows = new List<DataRow>();
            if (string.IsNullOrEmpty(SortField))
            {
                foreach (DataRow row in Table.Rows)
                {
                    if (row.RowState != DataRowState.Deleted)
                    {
                        rows.Add(row);
                    }
                }
            }
            else
            {
                rows.AddRange(Table.Select(null, SortField));
            }

            Dictionary<string, List<DataRow>> byParent = new Dictionary<string, List<DataRow>>();
            foreach (DataRow row in rows)
            {
                string parent = Convert.ToString(row[ParentField]);
                List<DataRow> list;
                if (!byParent.TryGetValue(parent, out list))
                {
                    list = new List<DataRow>();
                    byParent.Add(parent, list);
                }
                list.Add(row);
            }

            DbTreeNode root = new DbTreeNode();
            root.keyField = KeyField;
            AddChildren(root, Convert.ToString(RootKey), byParent);
            Root = root;
        }

        public object HasChild(string key)
        {
            if (Root == null)
            {
                return null;
            }
            return Root.HasChild(key);
        }

        private void AddChildren(DbTreeNode node, string key, Dictionary<string, List<DataRow>> byParent)
        {
            List<DataRow> children;
            if (!byParent.TryGetValue(key, out children))
            {
                return;
            }
            foreach (DataRow row in children)
            {
                string childKey = Convert.ToString(row[KeyField]);
                // A row that is its own parent is not its own child.
                if (childKey == key)
                {
                    continue;
                }
                DbTreeNode child = new DbTreeNode();
                child.valObject = row;
                child.keyField = KeyField;
                if (node.Branch == null)
                {
                    node.Branch = new List<DbTreeNode>();
                }
                node.Branch.Add(child);
                AddChildren(child, childKey, byParent);
            }
        }
    }
}
