/*
 * Keeps dictionary Field entries in a typed list; FieldDictionary.Read adds them in the order its
 * query returns rows.
 */
using System.Collections;

namespace Salary.DataConfig.Field
{
    /// <summary>
    /// A list of dictionary fields.
    /// </summary>
    public class FieldCollection : CollectionBase
    {
        public Field this[int index]
        {
            get { return (Field)List[index]; }
        }

        public int Add(Field field)
        {
            return List.Add(field);
        }
    }
}
