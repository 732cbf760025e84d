using System;
using Salary.Common.Field;

namespace Salary.DataConfig.Field
{
    /// <summary>
    /// A field as the field dictionary describes it: its caption, whether it is in use, and the
    /// expression its value is carried over from when records are restored.
    /// </summary>
    [Serializable]
    public class Field : DataField
    {
        public bool InUse;
        public string TransferFrom;

        public Field(string name, string desc)
            : base(name, desc)
        {
        }
    }
}
