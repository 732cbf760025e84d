using System;
using System.Collections;

namespace Salary.Common.Enum
{
    /// <summary>
    /// An enumeration: an ordered list of items, each a key with a display name.
    /// </summary>
    [Serializable]
    public class Enum
    {
        private int _ID;
        private ArrayList _Items = new ArrayList();

        public virtual int ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        /// <summary>
        /// The name of the item with that key; "" when there is none.
        /// </summary>
        public virtual string GetByKey(string key)
        {
            foreach (EnumItem item in _Items)
            {
                if (item.ID == key)
                {
                    return item.Name;
                }
            }
            return "";
        }

        /// <summary>
        /// The key of the item with that name; "" when there is none.
        /// </summary>
        public virtual string GetByName(string name)
        {
            EnumItem item = this[name];
            return item == null ? "" : item.ID;
        }

        public virtual int Count
        {
            get { return _Items.Count; }
        }

        /// <summary>
        /// The item with that name, or null.
        /// </summary>
        public virtual EnumItem this[string name]
        {
            get
            {
                foreach (EnumItem item in _Items)
                {
                    if (item.Name == name)
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The item at that position; null past the end.
        /// </summary>
        public virtual EnumItem this[int index]
        {
            get
            {
                if (index >= _Items.Count)
                {
                    return null;
                }
                return (EnumItem)_Items[index];
            }
            set { _Items[index] = value; }
        }

        internal void Add(EnumItem item)
        {
            _Items.Add(item);
        }
    }
}
