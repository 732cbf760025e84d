// Stand-in for the maker's Fetch framework (Fetch.Common), which is not available: written from how this project calls it.
using System;

namespace Fetch.Common
{
    /// <summary>
    /// A named value.
    /// </summary>
    public class NameValue
    {
        public NameValue(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public object Value { get; set; }
    }
}
