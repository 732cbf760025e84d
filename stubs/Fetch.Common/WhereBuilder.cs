// Stand-in for the maker's Fetch framework (Fetch.Common), which is not available: written from how this project calls it.
using System;
using System.Collections.Generic;

namespace Fetch.Common
{
    /// <summary>
    /// Collects SQL conditions and joins them with "and" into a where clause; each condition is
    /// kept whole in brackets, so an "or" inside one stays inside it.
    /// </summary>
    public class WhereBuilder
    {
        private readonly List<string> _Conditions = new List<string>();

        public void AddAnd(string condition)
        {
            if (string.IsNullOrWhiteSpace(condition))
            {
                return;
            }
            _Conditions.Add("(" + condition.Trim() + ")");
        }

        public string EndString()
        {
            if (_Conditions.Count == 0)
            {
                return "";
            }
            return " Where " + ToString();
        }

        public override string ToString()
        {
            return string.Join(" and ", _Conditions);
        }
    }
}
