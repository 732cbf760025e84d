using System;
using System.Data;
using Salary.Common.Field;

namespace Salary.DataConfig.Field
{
    /// <summary>
    /// An extension table of employee records (such as a history of salary changes), read from
    /// its definition: the physical table that holds it, its key field and how the key gives a
    /// record's sort index, and its fields in order.
    /// </summary>
    [Serializable]
    public class ExtTable
    {
        /// <summary>
        /// How a record's sort index follows from its key: the year (yyyy), year and month
        /// (yyyyMM), the date (yyyyMMdd), year and month chosen from a list, or no key.
        /// </summary>
        public enum KeyModeEnum
        {
            FourChar,
            SixChar,
            EightChar,
            Option,
            UnLimit
        }

        private string _TableName;
        private string _PhyTableName;
        private string _KeyField;
        private KeyModeEnum _KeyMode;
        private ExtTableFieldCollection _Fields = new ExtTableFieldCollection();

        public ExtTable(string name, Salary.Common.Context.Context context)
        {
            using (IDataReader reader = context.GetCommand("select table_name, phy_table_name, coalesce(key_field, ''), key_mode from exttable where table_name=@p0", name).ExecuteReader())
            {
                if (!reader.Read())
                {
                    throw new ArgumentException("没有扩展表：" + name);
                }
                _TableName = reader.GetString(0);
                _PhyTableName = reader.GetString(1);
                _KeyField = reader.GetString(2);
                _KeyMode = (KeyModeEnum)reader.GetInt32(3);
            }
            using (IDataReader reader = context.GetCommand("select field_name, field_desc, data_type, enum_id, enum_field from exttablefield where table_name=@p0 order by sort_index", name).ExecuteReader())
            {
                while (reader.Read())
                {
                    ExtTableField field = new ExtTableField();
                    field.Name = reader.GetString(0);
                    field.Desc = reader.GetString(1);
                    foreach (SupportedType type in SupportedType.All)
                    {
                        if (type.ShortName == reader.GetString(2)) field.DataType = type;
                    }
                    field.EnumID = reader.GetInt32(3);
                    field.EnumField = reader.GetString(4);
                    _Fields.Add(field);
                }
            }
        }

        public string TableName
        {
            get { return _TableName; }
        }

        public string PhyTableName
        {
            get { return _PhyTableName; }
        }

        public string KeyField
        {
            get { return _KeyField; }
        }

        public KeyModeEnum KeyMode
        {
            get { return _KeyMode; }
        }

        public ExtTableFieldCollection Fields
        {
            get { return _Fields; }
        }
    }
}
