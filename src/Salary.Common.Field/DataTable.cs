using System;

namespace Salary.Common.Field
{
    /// <summary>
    /// A table of the salary database: its key fields, its fixed (named) fields and its numbered
    /// columns, which are named prefix + type letter + two-digit index, e.g. "eud00".
    /// </summary>
    public class DataTable
    {
        public static readonly DataTable EmployeeFix = new DataTable("employeefix", "ef", 9, true, true, new string[] { "emp_id" }, new string[] { "emp_id", "emp_name", "etype_id", "dept_id", "sec_id" });
        public static readonly DataTable EmployeeUnFix = new DataTable("employeeunfix", "eu", 9, true, true, new string[] { "emp_id" }, new string[] { "emp_id" });
        public static readonly DataTable DepartmentFix = new DataTable("departmentfix", "df", 4, false, true, new string[] { "dept_id" }, new string[] { "dept_id", "dept_name", "dept_super" });
        public static readonly DataTable DepartmentUnFix = new DataTable("departmentunfix", "du", 4, false, true, new string[] { "dept_id" }, new string[] { "dept_id" });
        public static readonly DataTable Section = new DataTable("section", "sc", 4, false, true, new string[] { "sec_id", "dept_id" }, new string[] { "sec_id", "dept_id", "sec_name", "sec_super" });
        public static readonly DataTable Etype = new DataTable("etype", "", -1, false, false, new string[] { "etype_id" }, new string[] { "etype_id", "etype_name", "etype_super" });

        internal static readonly DataTable[] All = new DataTable[] { EmployeeFix, EmployeeUnFix, DepartmentFix, DepartmentUnFix, Section, Etype };

        private string _TableName;
        private string _Prefix;
        private int _MaxIndex;
        private bool _EtypeRelated;
        private bool _Dated;
        private string[] _Keys;
        private string[] _Fixed;
        private DataField[] _FixFields;

        private DataTable(string tableName, string prefix, int maxIndex, bool etypeRelated, bool dated, string[] keys, string[] fixedNames)
        {
            _TableName = tableName;
            _Prefix = prefix;
            _MaxIndex = maxIndex;
            _EtypeRelated = etypeRelated;
            _Dated = dated;
            _Keys = keys;
            _Fixed = fixedNames;
        }

        public string TableName
        {
            get { return _TableName; }
        }

        public string Prefix
        {
            get { return _Prefix; }
        }

        /// <summary>
        /// The employee tables, whose fields can differ by employee type.
        /// </summary>
        public bool EtypeRelated
        {
            get { return _EtypeRelated; }
        }

        /// <summary>
        /// Whether rows carry bgn_date, end_date, implement_date and disable_date.
        /// </summary>
        internal bool Dated
        {
            get { return _Dated; }
        }

        public DataField[] KeyFields
        {
            get
            {
                DataField[] keys = new DataField[_Keys.Length];
                for (int i = 0; i < _Keys.Length; i++)
                {
                    keys[i] = DataField.Named(_Keys[i]);
                }
                return keys;
            }
        }

        /// <summary>
        /// The named fields of this table, each with this table as its Table.
        /// </summary>
        public DataFieldCollection FixFields
        {
            get
            {
                if (_FixFields == null)
                {
                    DataField[] fields = new DataField[_Fixed.Length];
                    for (int i = 0; i < _Fixed.Length; i++)
                    {
                        fields[i] = new DataField(_Fixed[i], DataField.Named(_Fixed[i]).FieldDesc, this);
                    }
                    _FixFields = fields;
                }
                DataFieldCollection collection = new DataFieldCollection();
                foreach (DataField f in _FixFields)
                {
                    collection.Add(f);
                }
                return collection;
            }
        }

        /// <summary>
        /// The highest index of the numbered columns of a type (inclusive); -1 when there are none.
        /// </summary>
        public int MaxIndex(SupportedType type)
        {
            return _MaxIndex;
        }

        /// <summary>
        /// Whether the table has a column of this name.
        /// </summary>
        internal bool Holds(string name)
        {
            if (Array.IndexOf(_Fixed, name) >= 0)
            {
                return true;
            }
            return NumberedType(name) != null;
        }

        /// <summary>
        /// The type of a numbered column of this table, or null when the name is not one.
        /// </summary>
        internal SupportedType NumberedType(string name)
        {
            if (_Prefix == "" || name.Length != _Prefix.Length + 3 || !name.StartsWith(_Prefix, StringComparison.Ordinal))
            {
                return null;
            }
            int index;
            if (!int.TryParse(name.Substring(_Prefix.Length + 1), out index) || index > _MaxIndex)
            {
                return null;
            }
            foreach (SupportedType type in SupportedType.All)
            {
                if (name[_Prefix.Length].ToString() == type.ShortName)
                {
                    return type;
                }
            }
            return null;
        }
    }
}
