/*
 * Chooses between two built-in enumerations and a stored one. The built-in ones are made for a
 * fresh TimeScope of the given context. The stored one keeps the sort_index order of its enumitem
 * rows.
 */
using System;
using System.Data;
using Salary.Common.Time;

namespace Salary.Common.Enum
{
    /// <summary>
    /// Loads enumerations: the department (-1) and section (-2) ones, or one stored in enumitem.
    /// </summary>
    public class EnumDataAccess
    {
        public static Enum GetEnumByID(int id, Salary.Common.Context.Context context)
        {
            if (id == -1)
            {
                return new Salary.DataAccess.DepartmentEnum(new TimeScope(context), context);
            }
            if (id == -2)
            {
                return new Salary.DataAccess.SectionEnum(new TimeScope(context), context);
            }
            Enum result = new Enum();
            result.ID = id;
            IDbCommand cmd = context.GetCommand(
                "select item_key, item_name from enumitem where enum_id = @p0 order by sort_index", id);
            using (cmd)
            {
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A NULL key or name becomes an empty string, so every row yields an item;
                        // an id with no rows gives an empty Enum that carries only its ID.
                        string key = reader.IsDBNull(0) ? "" : reader.GetString(0);
                        string name = reader.IsDBNull(1) ? "" : reader.GetString(1);
                        result.Add(new EnumItem(key, name));
                    }
                }
            }
            return result;
        }
    }
}
