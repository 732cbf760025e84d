using System;
using System.Globalization;

namespace Salary.Common.Field
{
    /// <summary>
    /// The value types a field can have. ShortName is the letter used in column names such as
    /// "efd03" (prefix "ef", type "d", index 03).
    /// </summary>
    public class SupportedType
    {
        public static readonly SupportedType String = new SupportedType("c", typeof(string), new string[] { "System.String" });
        public static readonly SupportedType Int = new SupportedType("i", typeof(int), new string[] { "System.Int32", "System.Int16", "System.Int64", "System.Byte" });
        public static readonly SupportedType Decimal = new SupportedType("d", typeof(decimal), new string[] { "System.Decimal", "System.Double", "System.Single", "System.Int32", "System.Int16", "System.Int64" });
        public static readonly SupportedType DateTime = new SupportedType("t", typeof(System.DateTime), new string[] { "System.DateTime" });

        internal static readonly SupportedType[] All = new SupportedType[] { String, Int, Decimal, DateTime };

        private string _ShortName;
        private Type _Type;
        private string[] _Compatible;

        private SupportedType(string shortName, Type type, string[] compatible)
        {
            _ShortName = shortName;
            _Type = type;
            _Compatible = compatible;
        }

        public string ShortName
        {
            get { return _ShortName; }
        }

        public Type Type
        {
            get { return _Type; }
        }

        /// <summary>
        /// Whether a value of the CLR type of that full name can be stored as this type directly.
        /// </summary>
        public bool Compatible(string clrFullName)
        {
            return Array.IndexOf(_Compatible, clrFullName) >= 0;
        }

        /// <summary>
        /// The value that the text stands for, or null when it does not convert.
        /// </summary>
        public object FromString(string s)
        {
            if (s == null)
            {
                return null;
            }
            if (this == String)
            {
                return s;
            }
            s = s.Trim();
            if (this == Int)
            {
                int i;
                if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
            }
            else if (this == Decimal)
            {
                decimal d;
                if (decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out d)) return d;
            }
            else
            {
                System.DateTime t;
                if (System.DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out t)) return t;
                if (System.DateTime.TryParseExact(s, new string[] { "yyyyMMdd", "yyyyMM" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out t)) return t;
            }
            return null;
        }
    }
}
