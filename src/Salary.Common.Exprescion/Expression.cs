using System;
using Salary.Common.Field;

namespace Salary.Common.Exprescion
{
    /// <summary>
    /// An SQL expression over the salary fields, such as "eud00*1.1" or "'A001'".
    /// </summary>
    [Serializable]
    public class Expression
    {
        private string _Exp;

        public Expression(string exp)
        {
            _Exp = exp;
        }

        public string Exp
        {
            get { return _Exp; }
        }

        public string ToSql(Salary.Common.Context.Context context)
        {
            return _Exp;
        }

        /// <summary>
        /// The SQL literal of a value as the type, or null when the value does not convert.
        /// </summary>
        public static Expression GenerateExpression(object value, SupportedType type)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            object v = value is string ? type.FromString((string)value) : value;
            if (v != null && !type.Type.IsInstanceOfType(v))
            {
                try
                {
                    v = Convert.ChangeType(v, type.Type, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return v == null ? null : new Expression(Fetch.DatabaseAccess.DB.Literal(v));
        }
    }
}
