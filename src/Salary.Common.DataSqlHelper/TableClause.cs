using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using Salary.Common.Field;
using Salary.Common.Time;

namespace Salary.Common.DataSqlHelper
{
    /// <summary>
    /// The tables that a query reads, gathered from the fields it names: the from list, the join
    /// conditions between them, their time and version conditions, and the table prefixes of the
    /// field names.
    /// </summary>
    public class TableClause
    {
        private ArrayList _Tables = new ArrayList();

        public void AddTable(DataTable table)
        {
            if (table != null && !_Tables.Contains(table))
            {
                _Tables.Add(table);
            }
        }

        /// <summary>
        /// A field found in a table already in the clause adds nothing; otherwise its own table,
        /// or, when that joins no table of the clause, another of its tables that does.
        /// </summary>
        public void AddTable(DataField field)
        {
            if (Holder(field.FieldName) != null) return;
            DataTable table = field.Table;
            if (!Joins(table))
            {
                foreach (DataTable t in field.Tables)
                {
                    if (Joins(t))
                    {
                        table = t;
                        break;
                    }
                }
            }
            AddTable(table);
        }

        private bool Joins(DataTable table)
        {
            foreach (DataTable t in _Tables)
            {
                if (HoldsKeys(t, table) || HoldsKeys(table, t)) return true;
            }
            return _Tables.Count == 0;
        }

        public void AddTable(DataFieldCollection fields)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                AddTable(fields[i]);
            }
        }

        /// <summary>
        /// The tables of the fields that the SQL text names.
        /// </summary>
        public void AddTable(string text)
        {
            AddTable(FieldFilter.RelatedFields(text));
        }

        private DataTable Holder(string fieldName)
        {
            foreach (DataTable table in _Tables)
            {
                if (table.Holds(fieldName)) return table;
            }
            return null;
        }

        public string FromTableString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (DataTable table in _Tables)
            {
                if (sb.Length > 0) sb.Append(",");
                sb.Append(table.TableName);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Joins each pair of tables on the key fields of one of them that the other also has.
        /// </summary>
        public string BuildRelationSql()
        {
            ArrayList conditions = new ArrayList();
            for (int i = 0; i < _Tables.Count; i++)
            {
                for (int j = i + 1; j < _Tables.Count; j++)
                {
                    DataTable a = (DataTable)_Tables[i];
                    DataTable b = (DataTable)_Tables[j];
                    DataTable keyed = HoldsKeys(b, a) ? a : (HoldsKeys(a, b) ? b : null);
                    if (keyed == null) continue;
                    foreach (DataField key in keyed.KeyFields)
                    {
                        conditions.Add(a.TableName + "." + key.FieldName + "=" + b.TableName + "." + key.FieldName);
                    }
                }
            }
            return string.Join(" and ", (string[])conditions.ToArray(typeof(string)));
        }

        private static bool HoldsKeys(DataTable holder, DataTable keyed)
        {
            foreach (DataField key in keyed.KeyFields)
            {
                if (!key.IsFieldOf(holder)) return false;
            }
            return true;
        }

        public string BuildTimeSql(TimeScope time, Salary.Common.Context.Context context)
        {
            return BuildDatedSql(time, context, false);
        }

        public string BuildVersionSql(TimeScope time, Salary.Common.Context.Context context)
        {
            return BuildDatedSql(time, context, true);
        }

        private string BuildDatedSql(TimeScope time, Salary.Common.Context.Context context, bool version)
        {
            ArrayList conditions = new ArrayList();
            foreach (DataTable table in _Tables)
            {
                if (!table.Dated) continue;
                conditions.Add(version ? time.TableVersionString(table.TableName, context) : time.TableTimeString(table.TableName, context));
            }
            return string.Join(" and ", (string[])conditions.ToArray(typeof(string)));
        }

        /// <summary>
        /// Writes each bare field name of the text as table.field, with the first table of the
        /// clause that has it; quoted strings and names after a dot stay as they are.
        /// </summary>
        public string AttachFieldPrefix(string sql)
        {
            return FieldFilter.Names.Replace(sql, delegate (Match m)
            {
                if (!m.Groups["name"].Success || m.Groups["dot"].Success) return m.Value;
                DataTable table = Holder(m.Groups["name"].Value.ToLower());
                return table == null ? m.Value : table.TableName + "." + m.Groups["name"].Value;
            });
        }
    }
}
