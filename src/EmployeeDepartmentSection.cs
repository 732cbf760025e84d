/*
 * Maps employees, Department records and Section records onto DataObject rows, each keyed by its
 * ids array. An Employee reads DeptID and SecID from its own row and builds the matching
 * Department and Section only when first asked. It hands each one its own environment through
 * SetEnvTo, and a later SetEnv passes the new environment to any cached ones. Setting Department
 * or Section writes the key fields back and drops the cache, so the next read rebuilds from the
 * stored ids. The BaseInfo variants assign an empty NeededFields and build BaseInfo related
 * objects, so the whole chain stays of that kind.
 */
using System;
using System.Data;
using Salary.Common.Field;
using Salary.Common.Context;
using DataTable = Salary.Common.Field.DataTable;

namespace Salary.DataAccess
{
	[System.SerializableAttribute()]
	public class Employee: DataObject
	{
		public int EmpID
		{
			get
			{
				return ids[0];
			}
		}

        /// <summary>
        /// Created on the first GetExtProperty call and then reused for the life of this employee.
        /// </summary>
        private ExtProperties _ExtProperties;

        /// <summary>
        /// Cached related objects; null means not built yet. Both setters put them back to null,
        /// and the subclass getters fill them with BaseInfo types.
        /// </summary>
        protected Department _Department = null;
        protected Section _Section = null;

        

		/// <summary>
		/// One key, the employee id, backed by the fixed and unfixed employee tables.
		/// </summary>
		public Employee(int id)
		{
            ids = new int[1];
            ids[0] = id;

            _FixTable = DataTable.EmployeeFix;
            _UnFixTable = DataTable.EmployeeUnFix;
		}
		/// <summary>
		/// Loaded lazily from the employee's unit id and given the same environment as the
		/// employee.
		/// </summary>
		public virtual Department Department
		{
			get 
			{
				if (_Department == null)
				{
					// The unboxing cast throws unless DeptID holds a boxed int.
					int deptid = (int)this[DataField.DeptID];
					_Department = new Department(deptid);
					SetEnvTo(_Department);
				}
				return _Department;
			}
			// Changing unit resets the department to 0 and clears both cached objects.
			set
			{
				this[DataField.DeptID] = value[DataField.DeptID];
				_Department = null;
                this[DataField.SecID] = 0;
                _Section = null;
            }
		}
		public virtual Section Section
		{
			get 
			{
				if(_Section == null)
				{
					// If DeptID reads 0, the Section constructor throws, so this getter fails for
					// an employee with no unit.
					int deptid = (int)this[DataField.DeptID];
                    int secid = (int)this[DataField.SecID];
                    _Section = new DataAccess.Section(deptid, secid);
					SetEnvTo(_Section);
				}
				return _Section;
			}
			// The section's unit is applied first, since changing unit resets the department id
			// that is written right after.
			set
			{
                // The incoming section and its Department get this employee's environment first,
                // so the field reads below use the same month and update session.
                SetEnvTo(value);
                SetEnvTo(value.Department);
				// object.Equals compares the boxed ids by value, so an equal unit id skips the
				// Department setter, which would otherwise reset SecID to 0.
				if (!object.Equals(value[DataField.DeptID], this[DataField.DeptID]))
				{
					this.Department = value.Department;
				}
                this[DataField.SecID] = value[DataField.SecID];
				// The cache is dropped rather than holding value, so the next read builds a fresh
				// Section from the stored DeptID and SecID.
				_Section = null;
			}
		}
        /// <summary>
        /// Passes the new environment to cached unit and section; stops at the first failure.
        /// </summary>
        public override bool SetEnv(ICommandCaller caller, Update update, Salary.Common.Time.TimeScope time)
        {
            // The check runs before base.SetEnv, so a multi-month scope leaves the object's
            // environment as it was.
            if (!time.IsSingleMonth) throw new ArgumentException("只能使用单月时间范围");
            bool success = base.SetEnv(caller, update, time);
            if (success)
            {
                if (_Department != null) success = success && SetEnvTo(_Department);
                if (success && _Section != null) success = success && SetEnvTo(_Section);
            }
            return success;
        }
		/// <summary>
		/// This context-only overload has no single-month check, unlike the caller/update overload
		/// above.
		/// </summary>
		public override bool SetEnv(Context context, Salary.Common.Time.TimeScope time)
		{
			bool success = base.SetEnv(context,time);
			if (success)
			{
				if (_Department != null) success = success && SetEnvTo(_Department);
				if (success && _Section != null) success = success && SetEnvTo(_Section);
			}
			return success;
		}

		public ExtProperty GetExtProperty(string propName)
		{
			// The collection is keyed to the EmpID at the time of the first call; the current
			// _Context is still passed to every GetProperty call.
			if (_ExtProperties == null) 
			{
				_ExtProperties = new ExtProperties(EmpID, _Context);
			}
			return _ExtProperties.GetProperty(propName, _Context);
		}
	}
    /// <summary>
    /// Loads fixed fields only, so its setters do nothing and related objects are loaded the same
    /// way.
    /// </summary>
    public class BaseInfoEmployee : Employee
    {
        public BaseInfoEmployee(int id)
            : base(id)
        {
            NeededFields = new DataFieldCollection();
        }
        public override Department Department
        {
            get
            {
                if (_Department == null)
                {
                    int deptid = (int)this[DataField.DeptID];
                    _Department = new BaseInfoDepartment(deptid);
                    SetEnvTo(_Department);
                }
                return _Department;
            }
            set
            {
                base.Department = value;
            }
        }
        public override Section Section
        {
            get
            {
                if (_Section == null)
                {
                    int deptid = (int)this[DataField.DeptID];
                    int secid = (int)this[DataField.SecID];
                    _Section = new BaseInfoSection(deptid, secid);
                    SetEnvTo(_Section);
                }
                return _Section;
            }
            set
            {
                base.Section = value;
            }
        }

    }

    #region Department
    [System.SerializableAttribute()]
    public class Department : DataObject
	{
		/// <summary>
		/// A unit created with a placeholder id gets its stored id read back into ids[0] by
		/// EndUpdate.
		/// </summary>
		public Department(int id)
		{
            ids = new int[1];
            ids[0] = id;

            _FixTable = DataTable.DepartmentFix;
            _UnFixTable = DataTable.DepartmentUnFix;
        }
        /// <summary>
        /// After saving, the stored unit id is read back, and a new unit gets the default
        /// departments 1000 and 999, which MAXID never hands out.
        /// </summary>
        public override void EndUpdate()
        {
            bool newDept = false;
            // The state must be read before base.EndUpdate, which may change it.
            if (_DS.Tables[0].Rows[0].RowState == DataRowState.Added)
            {
                newDept = true;
            }
            base.EndUpdate();
            // This read-back matters for new units: both default Sections below are keyed by
            // ids[0].
            ids[0] = (int)_DS.Tables[0].Rows[0][DataField.DeptID.FieldName];
            if (newDept)
            {
                // Each default Section is marked New, given this unit's environment and written in
                // its own BeginUpdate/EndUpdate pair, 1000 first, then 999, each with SuperSection
                // 0.
                Section sec = new Section(ids[0], 1000);
                sec.New = true;
                SetEnvTo(sec);
                sec.BeginUpdate();
                sec[DataField.DeptID] = ids[0];
                sec[DataField.SecID] = 1000;
                sec[DataField.SecName] = "其他";
                sec[DataField.SuperSection] = 0;
                sec.EndUpdate();
                sec = new Section(ids[0], 999);
                sec.New = true;
                SetEnvTo(sec);
                sec.BeginUpdate();
                sec[DataField.DeptID] = ids[0];
                sec[DataField.SecID] = 999;
                sec[DataField.SecName] = "离退";
                sec[DataField.SuperSection] = 0;
                sec.EndUpdate();
            }
        }
		/// <summary>
		/// Deletion is refused while any employee of this month and version still belongs to the
		/// unit.
		/// </summary>
		public override void Delete()
		{
			// employeefix is filtered by this unit id plus the scope's time and version
			// conditions; a null scalar is taken to mean no employee, and any single emp_id is
			// enough to refuse.
			object o = this._Context.ExecuteScalar("select emp_id from employeefix where dept_id="+ids[0]+" and "+_Time.TableTimeString("employeefix", _Context)+" and "+_Time.TableVersionString("employeefix", _Context));
			if (o == null)
			{
				base.Delete ();
			}
			else
			{
				throw new ArgumentException("该单位还有员工，不能删除！");
			}
		}
	}

    public class BaseInfoDepartment : Department
    {
        public BaseInfoDepartment(int id) : base(id)
        {
            NeededFields = new DataFieldCollection();
        }
    }
	#endregion

	#region Section
    [System.SerializableAttribute()]
    public class Section : DataObject
	{
		protected Department _Department = null;

		/// <summary>
		/// ids stores the department id first and the unit id second, matching the key order of the
		/// section table.
		/// </summary>
		public Section(int deptid,int secid)
		{
            // Only deptid is checked; a secid of 0 passes.
            if (deptid == 0) throw new Exception("建立部门，其单位代码不可为0");
            ids = new int[2];
            ids[0] = secid;
            ids[1] = deptid;
            _FixTable = DataTable.Section;
            // A null unfixed table means a section is stored in the single section table.
            _UnFixTable = null;
        }
        public virtual Department Department
		{
			get 
			{
				if(_Department == null)
				{
					// Reads the unit id through the DeptID caption (FieldDesc); BaseInfoSection's
					// getter reads the DataField itself.
					int deptid = (int)this[DataField.DeptID.FieldDesc];
					_Department = new Department(deptid);
					SetEnvTo(_Department);
				}
				return _Department;
			}
			set
			{				
				this[DataField.DeptID.FieldDesc] = value[DataField.DeptID.FieldDesc];
                // SuperSection is reset to 0 on every set, even when value has the same unit id.
                this[DataField.SuperSection.FieldDesc] = 0;
				_Department = null;
			}
		}

		public override bool SetEnv(ICommandCaller caller, Update update, Salary.Common.Time.TimeScope time)
		{
            // Same single-month rule as Employee, thrown before the base environment changes.
            if (!time.IsSingleMonth) throw new ArgumentException("只能使用单月时间范围");
			bool success = base.SetEnv(caller, update, time);
			if (success && _Department != null)
			{
				success = success && SetEnvTo(_Department);
			}
			return success;
		}
		public override bool SetEnv(Context context, Salary.Common.Time.TimeScope time)
		{
			bool success = base.SetEnv(context,time);
			if (success && _Department != null)
			{
				success = success && SetEnvTo(_Department);
			}
			return success;
		}

		/// <summary>
		/// Deletion is refused while employees of this month and version remain in this department.
		/// </summary>
		public override void Delete()
		{
			// ids[1] is the unit id and ids[0] the section id, as the constructor stored them.
			object o = this._Context.ExecuteScalar("select emp_id from employeefix where dept_id="+ids[1]+" and sec_id = "+ids[0]+" and "+_Time.TableTimeString("employeefix", _Context)+" and "+_Time.TableVersionString("employeefix", _Context));
			if (o == null)
			{
				base.Delete ();
			}
			else
			{
				throw new ArgumentException("该部门还有员工，不能删除！");
			}
		}
	}

    public class BaseInfoSection : Section
    {
        public BaseInfoSection(int deptid, int secid)
            : base(deptid, secid)
        {
            NeededFields = new DataFieldCollection();
        }
        public override Department Department
        {
            get
            {
                if (_Department == null)
                {
                    // Reads DeptID by DataField, unlike the base getter, and builds a
                    // BaseInfoDepartment.
                    int deptid = (int)this[DataField.DeptID];
                    _Department = new BaseInfoDepartment(deptid);
                    SetEnvTo(_Department);
                }
                return _Department;
            }
            set
            {
                base.Department = value;
            }
        }
    }
    #endregion
}
