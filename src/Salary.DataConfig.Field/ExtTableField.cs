using System;
using Salary.Common.Field;

namespace Salary.DataConfig.Field
{
    /// <summary>
    /// A field of an extension table. A field with an EnumID shows its values through that
    /// enumeration; for a proxy enumeration EnumField names the field whose value is its key.
    /// </summary>
    [Serializable]
    public class ExtTableField
    {
        public string Name;
        public string Desc;
        public SupportedType DataType;
        public int EnumID;
        public Salary.Common.Enum.Enum Enum;
        public string EnumField = "";

        /// <summary>
        /// The position of the EnumField field once looked up; -1 until then.
        /// </summary>
        public int EnumFieldIndex = -1;
    }
}
