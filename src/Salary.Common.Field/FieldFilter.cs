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

        /// <summary>
        /// Each field of the salary tables named in the text once, leaving out names qualified by
        /// a table ("t.emp_id").
        /// </summary>
        public static DataFieldCollection RelatedFields(string text)
        {
            DataFieldCollection fields = new DataFieldCollection();
            foreach (Match m in Names.Matches(text))
            {
                if (!m.Groups["name"].Success || m.Groups["dot"].Success) continue;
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
