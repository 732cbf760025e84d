using System;
using System.Collections;

namespace Salary.DataConfig.Field
{
    /// <summary>
    /// The fields of an extension table in order.
    /// </summary>
    [Serializable]
    public class ExtTableFieldCollection : CollectionBase
    {
        public ExtTableField this[int index]
        {
            get { return (ExtTableField)List[index]; }
        }

        /// <summary>
        /// The field of that name, or null.
        /// </summary>
        public ExtTableField this[string name]
        {
            get
            {
                foreach (ExtTableField field in List)
                {
                    if (field.Name == name) return field;
                }
                return null;
            }
        }

        public int Add(ExtTableField field)
        {
            return List.Add(field);
        }
    }
}
