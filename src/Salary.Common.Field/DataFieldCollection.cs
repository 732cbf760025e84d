using System.Collections;

namespace Salary.Common.Field
{
    /// <summary>
    /// A list of fields; two fields of the same name count as the same field.
    /// </summary>
    public class DataFieldCollection : CollectionBase
    {
        public DataField this[int index]
        {
            get { return (DataField)List[index]; }
        }

        public int Add(DataField field)
        {
            return List.Add(field);
        }

        public void AddRange(DataFieldCollection fields)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                Add(fields[i]);
            }
        }

        public bool Contains(DataField field)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].FieldName == field.FieldName) return true;
            }
            return false;
        }
    }
}
