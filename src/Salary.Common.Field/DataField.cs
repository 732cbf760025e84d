using System;
using System.Collections;

namespace Salary.Common.Field
{
    /// <summary>
    /// A column of the salary tables. Its table and type follow from its name: a fixed name such
    /// as "dept_id", or a numbered column such as "efc02".
    /// </summary>
    public class DataField
    {
        public static readonly DataField EmpID = new DataField("emp_id", "人员ID");
        public static readonly DataField EmpName = new DataField("emp_name", "姓名");
        public static readonly DataField EtypeID = new DataField("etype_id", "人员类别");
        public static readonly DataField DeptID = new DataField("dept_id", "单位ID");
        public static readonly DataField DeptName = new DataField("dept_name", "单位名称");
        public static readonly DataField SuperDepartment = new DataField("dept_super", "上级单位");
        public static readonly DataField SecID = new DataField("sec_id", "部门ID");
        public static readonly DataField SecName = new DataField("sec_name", "部门名称");
        public static readonly DataField SuperSection = new DataField("sec_super", "上级部门");
        private static readonly DataField EtypeName = new DataField("etype_name", "人员类别名称");
        private static readonly DataField SuperEtype = new DataField("etype_super", "上级人员类别");

        private static readonly DataField[] NamedFields = new DataField[] { EmpID, EmpName, EtypeID, DeptID, DeptName, SuperDepartment, SecID, SecName, SuperSection, EtypeName, SuperEtype };

        private string _FieldName;
        private string _FieldDesc;
        private DataTable _Table;

        public DataField(string name, string desc)
        {
            _FieldName = name == null ? "" : name.Trim().ToLower();
            _FieldDesc = desc;
        }

        /// <summary>
        /// A field as one table holds it: its Table is that table.
        /// </summary>
        internal DataField(string name, string desc, DataTable table)
            : this(name, desc)
        {
            _Table = table;
        }

        /// <summary>
        /// The shared instance of a fixed field.
        /// </summary>
        internal static DataField Named(string name)
        {
            for (int i = 0; i < NamedFields.Length; i++)
            {
                if (NamedFields[i]._FieldName == name) return NamedFields[i];
            }
            return null;
        }

        public string FieldName
        {
            get { return _FieldName; }
        }

        public string FieldDesc
        {
            get { return _FieldDesc; }
        }

        /// <summary>
        /// A fixed field: one with a name of its own rather than a numbered column.
        /// </summary>
        public bool IsFix
        {
            get { return Named(_FieldName) != null; }
        }

        public SupportedType DataType
        {
            get
            {
                if (IsFix)
                {
                    return _FieldName.EndsWith("_name") ? SupportedType.String : SupportedType.Int;
                }
                DataTable t = Table;
                return t == null ? null : t.NumberedType(_FieldName);
            }
        }

        /// <summary>
        /// The table the field belongs to; a fixed field of a table's FixFields belongs to that
        /// table, otherwise a fixed field shared by several tables belongs to the
        /// one its name starts with (emp_, dept_, sec_), and etype_id to the employee table.
        /// </summary>
        public DataTable Table
        {
            get
            {
                if (_Table != null) return _Table;
                DataTable[] tables = Tables;
                if (tables.Length == 0) return null;
                if (_FieldName.StartsWith("emp_") || _FieldName == "etype_id") return DataTable.EmployeeFix;
                if (_FieldName.StartsWith("dept_")) return DataTable.DepartmentFix;
                if (_FieldName.StartsWith("sec_")) return DataTable.Section;
                if (_FieldName.StartsWith("etype_")) return DataTable.Etype;
                return tables[0];
            }
        }

        /// <summary>
        /// Every table that has a column of this name.
        /// </summary>
        public DataTable[] Tables
        {
            get
            {
                ArrayList list = new ArrayList();
                foreach (DataTable t in DataTable.All)
                {
                    if (t.Holds(_FieldName)) list.Add(t);
                }
                return (DataTable[])list.ToArray(typeof(DataTable));
            }
        }

        public bool IsFieldOf(DataTable table)
        {
            return table.Holds(_FieldName);
        }

        public override string ToString()
        {
            return _FieldName;
        }
    }
}
