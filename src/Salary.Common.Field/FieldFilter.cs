using System.Collections;
using System.Text.RegularExpressions;

namespace Salary.Common.Field
{
    /// <summary>
    /// Finds the fields that a piece of SQL names.
    /// </summary>
    public class FieldFilter
    {
        /// <summary>
        /// Names outside quoted strings, each with whether a dot stands right before it.
        /// </summary>
        internal static readonly Regex Names = new Regex(@"'(?:[^']|'')*'|(?<dot>\.)?\b(?<name>[A-Za-z_][A-Za-z0-9_]*)");

        private static Regex _Fields;

        /// <summary>
        /// Field names outside quoted strings, found wherever they stand, also run together as
        /// in "eud00eui01".
        /// </summary>
        private static Regex Fields
        {
            get
            {
                if (_Fields == null)
                {
                    ArrayList names = new ArrayList();
                    ArrayList prefixes = new ArrayList();
                    foreach (DataTable table in DataTable.All)
                    {
                        if (table.Prefix != "") prefixes.Add(table.Prefix);
                        DataFieldCollection fixFields = table.FixFields;
                        for (int i = 0; i < fixFields.Count; i++)
                        {
                            if (!names.Contains(fixFields[i].FieldName)) names.Add(fixFields[i].FieldName);
                        }
                    }
                    _Fields = new Regex("'(?:[^']|'')*'|(?<name>" + string.Join("|", (string[])names.ToArray(typeof(string)))
                        + "|(?:" + string.Join("|", (string[])prefixes.ToArray(typeof(string))) + ")[cidt][0-9]{2})", RegexOptions.IgnoreCase);
                }
                return _Fields;
            }
        }

        /// <summary>
        /// Each field of the salary tables named in the text, once.
        /// </summary>
        public static DataFieldCollection RelatedFields(string text)
        {
            DataFieldCollection fields = new DataFieldCollection();
            foreach (Match m in Fields.Matches(text))
            {
                if (!m.Groups["name"].Success) continue;
                DataField field = new DataField(m.Groups["name"].Value, "");
                if (field.Table != null && !fields.Contains(field))
                {
                    fields.Add(field.IsFix ? DataField.Named(field.FieldName) : field);
                }
            }
            return fields;
        }
    }
}
