using System;

namespace Salary.Common.Enum
{
    /// <summary>
    /// One item of an enumeration: its key and its display name.
    /// </summary>
    [Serializable]
    public class EnumItem
    {
        private readonly string _ID;
        private readonly string _Name;

        public EnumItem(string id, string name)
        {
            _ID = id;
            _Name = name;
        }

        public string ID
        {
            get { return _ID; }
        }

        public string Name
        {
            get { return _Name; }
        }
    }
}
