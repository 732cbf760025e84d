/*
 * Loads the extension-table rows valid at the runtime view point for a set of employees, plus
 * their ids and names, into one DataSet, then reads, edits and re-imports them as date-versioned
 * rows. Each row is one version bounded by implement_date and disable_date. A row that already
 * starts at currentDate is changed in place. Any older row is closed the day before currentDate,
 * and a copy starting at currentDate carries the change. Reads and imports are narrowed by
 * keyString, which combines validity at currentDate with the period or string key in keyValue.
 * AcceptMatrix merges an imported grid and writes every change through context.db.Update.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using Salary.Common.Hr;
using Salary.Common.Context;
using Salary.Common.Time;
using Fetch.Common;
using Salary.Common;
using Salary.Common.Field;
using Salary.DataConfig.Field;
using Salary.Common.Employee;
using Salary.DataConfig;
using Fetch.DatabaseAccess;
using Salary.Common.Enum;
using Salary.Common.Exception;


namespace Salary.DataAccess
{
	[Serializable()]
	public partial class ExtPropertyBatch
	{
		private ExtTable extTable;
		/// <summary>
		/// Holds the extension table under its physical name and an "Employee" table of ids and
		/// names for the same employees.
		/// </summary>
		private DataSet ds;
		/// <summary>
		/// True only when the runtime time is the current version; the indexer setter and Delete do
		/// nothing otherwise.
		/// </summary>
		private bool editAble;
		/// <summary>
		/// The period date or string key the batch is narrowed to; null leaves only the validity
		/// filter.
		/// </summary>
		private object keyValue;
		/// <summary>
		/// Cache for BuildKeyString's result; an empty string marks it as not built yet.
		/// </summary>
		private string _keyString;


		
		/// <summary>
		/// Derives sort_index for a new row from its key value. Yearly gives the year, Monthly
		/// modes give year*100+month (2024-03-15 gives 202403), and DBNull gives 0. For
		/// string_non_periodic, an integer string is parsed, a date becomes yyyymmdd (20240315),
		/// and an int is used as is. Other values fall back to hash code plus tail, and null gives
		/// tail, which is the matrix line number.
		/// </summary>
		private int SortIndex(object o, int tail)
		{
			int sortindex;
			if(o != null)
			{
				if(extTable.KeyMode == ExtTable.KeyModeEnum.Yearly && (o == null || o is System.DBNull))
				{
					sortindex = 0;
				}
				else if (extTable.KeyMode == ExtTable.KeyModeEnum.Yearly && (o is DateTime))
					sortindex = ((DateTime)o).Year;
				else if((extTable.KeyMode == ExtTable.KeyModeEnum.Monthly || extTable.KeyMode == ExtTable.KeyModeEnum.MonthlyO) && (o == null || o is System.DBNull))
				{
					sortindex = 0;
				}
				else if((extTable.KeyMode == ExtTable.KeyModeEnum.Monthly || extTable.KeyMode == ExtTable.KeyModeEnum.MonthlyO) && (o is DateTime))
					sortindex = ((DateTime)o).Year * 100 + ((DateTime)o).Month;
				else if(extTable.KeyMode == ExtTable.KeyModeEnum.string_non_periodic)
				{
					if(o is string && PowerTools.IsInteger(o.ToString()))
					{
						sortindex = int.Parse(o.ToString());
					}
					else if(o is DateTime)
					{
						sortindex = ((DateTime)o).Year * 10000 + ((DateTime)o).Month * 100 + ((DateTime)o).Day;

					}
					else if(o is Int32)
					{
						sortindex = (int)o;
					}
					else
						sortindex = (o.GetHashCode() + tail);
				}
				else
					sortindex = (o.GetHashCode() + tail);
			}
			else
				sortindex = tail;

			return sortindex;
		}

		/// <summary>
		/// Builds the DataTable.Select filter. For periodic modes with a DateTime key it adds a
		/// key-field range. For example, Monthly key 2024-02-10 gives a range from 2024-02-01 to
		/// PowerTools.LastDayOfMonth of that month. For string_non_periodic it adds key-field
		/// equality. Otherwise only validity applies.
		/// </summary>
		private string BuildKeyString(object key)
		{
			
			string result;
			// currentDate is the date the "currently valid" filter uses. Single quotes in a string key
			// are doubled before it goes into the DataTable.Select expression.
			string validityCondition = "implement_date<='" + DateFormat.Format(currentDate,"yyyy-MM-dd") + "' and disable_date>='" + DateFormat.Format(currentDate,"yyyy-MM-dd") + "'";

			if(extTable.KeyMode != ExtTable.KeyModeEnum.nonperiodic && extTable.KeyMode != ExtTable.KeyModeEnum.string_non_periodic && keyValue != null && key is DateTime)
			{
				DateTime date = (DateTime)key;
				DateTime begin;
				DateTime end;
				if(extTable.KeyMode == ExtTable.KeyModeEnum.Yearly)
				{
					begin = new DateTime(date.Year,1,1);
					end = new DateTime(date.Year,12,31);

				}
				else
				{
					begin = new DateTime(date.Year,date.Month,1);
					end = PowerTools.LastDayOfMonth(begin);
				}

				result = validityCondition + " and " + extTable.KeyField + ">='" + DateFormat.Format(begin,"yyyy-MM-dd") + "' and " + extTable.KeyField + "<='" + DateFormat.Format(end,"yyyy-MM-dd") + "'" ;
			}
			else if(extTable.KeyMode == ExtTable.KeyModeEnum.string_non_periodic && key != null)
			{
				result = validityCondition  + " and " + extTable.KeyField + "='" + key.ToString().Replace("'", "''") + "'" ;
			}
			else
			{
				result = validityCondition;
			}
			return result;
	
		}

		private string keyString{get {
										 // The filter is built lazily the first time it is needed,
										 // because currentDate is only set after keyValue in the
										 // constructor.
										 if(_keyString == "")
											 _keyString = BuildKeyString(keyValue);

										 return _keyString;
									 }
								}

		public Salary.DataConfig.Field.ExtTable	ExtTable{get{return extTable;}}
		/// <summary>
		/// Looked up by name on each use; it is only meaningful once the constructor has filled ds
		/// and set extTable.
		/// </summary>
		private System.Data.DataTable table{get{return ds.Tables[extTable.PhyTableName];}}

		/// <summary>
		/// Selects rows valid at _info.Time.ViewPoint, not at currentDate, for employees chosen by
		/// QuickIDsSQL; keyString narrows them later to currentDate.
		/// </summary>
		public ExtPropertyBatch(RuntimeInfo _info,object key, Salary.DataConfig.Field.ExtTable prop, Context context)
		{
			keyValue = null;
			_keyString = "";

			keyValue = key;
			string idsql = _info.QuickIDsSQL(Salary.Common.Field.DataTable.EmployeeFix,context,false);
			
			string validityCond = "( implement_date<='" + DateFormat.Format(_info.Time.ViewPoint,"yyyy-MM-dd") + "' and disable_date>='" + DateFormat.Format(_info.Time.ViewPoint,"yyyy-MM-dd") + "') ";
			
			IDbCommand cmd = context.GetCommand();
			cmd.CommandText = "select * from " + prop.PhyTableName + " where " + DataField.EmpID.FieldName + " in ( " + idsql + ") and " + validityCond;
			ds = new DataSet();
			context.db.Fill(cmd,ds,prop.PhyTableName);

			System.Data.DataTable table = ds.Tables[0];
			// emp_id, sort_index and the validity interval together identify one version, so
			// several versions per employee can coexist.
			string[] primarykey = {"emp_id","sort_index","implement_date","disable_date"};

			DB.SetPrimaryKey(table,primarykey);
		


			extTable = prop;
			currentDate = Salary.Common.Time.TimeController.CurrentDate(context);
			editAble = _info.Time.IsCurrentVersion(context);

			// GetMatrix lists employees from this table, and AcceptMatrix adds rows only for ids
			// found here.
			cmd.CommandText = "Select " + DataField.EmpID.FieldName + "," + DataField.EmpName.FieldName + " from " + Salary.Common.Field.DataTable.EmployeeFix.TableName + " where " + DataField.EmpID.FieldName + " in (" + idsql + ")";
			context.db.Fill(cmd,ds,"Employee");
		}


		/// <summary>
		/// Returns the first row matching the employee and keyString, or null when there is none.
		/// </summary>
		public DataRow this[int empid]{get {DataRow[] rows = GetRowsByEmpID(empid);
											 if(rows.Length == 0)return null;
											 else return rows[0];
											}
		}
		
		public DataRow[] GetRowsByEmpID(int empid)
		{
			return table.Select("emp_id= " + empid + " and " + keyString);
		}


		/// <summary>
		/// Reads only fields defined in extTable.Fields; unknown fields and missing rows give null.
		/// </summary>
		public object this[int empid,string fieldName]
		{
			get{
				Salary.DataConfig.Field.ExtTableField field = extTable.Fields[fieldName];
				if(field != null)
				{
					DataRow row = this[empid];
					if(row == null)return null;
					else 
						return row[field.Name];
				}
				else return null;

			}
			// Writes are silently ignored when the batch is not editable, for unknown fields, for
			// missing rows, or when the value equals the old one; null is stored as DBNull.
			set{
				if(!editAble)return;
				Salary.DataConfig.Field.ExtTableField field = extTable.Fields[fieldName];
				if(field == null)return;
				DataRow row = this[empid];
				if(row == null)return;
				object old = row[fieldName];
				if(PowerTools.ObjectCompare(old,value))return;
				if(value == null)value = System.DBNull.Value;

				DataRow rowtodispose;
				// With currentDate 2024-05-10, an older row gets disable_date 2024-05-09, and a
				// copy starting 2024-05-10 with the copied disable_date takes the new value.
				if((DateTime)row["implement_date"] == currentDate)rowtodispose = row;
				else
				{
					rowtodispose = table.NewRow();
					rowtodispose.ItemArray = row.ItemArray;
					rowtodispose["implement_date"] = currentDate;
					row["disable_date"] = PowerTools.DateAdd("d",-1,currentDate);
					table.Rows.Add(rowtodispose);
				}
				rowtodispose[field.Name] = value;
			}
		}

		/// <summary>
		/// Applies the setter's versioning rule: a row starting at currentDate is removed, and an
		/// older row is closed the day before so it drops out of keyString.
		/// </summary>
		public void Delete(int sortIndex)
		{
			if(!editAble)return;
			DataRow row =  this[sortIndex];
			if(row == null)return;
			if((DateTime)row["implement_date"] == currentDate)
			{
				row.Delete();
			}
			else
			{
				row["disable_date"] = PowerTools.DateAdd("d",-1,currentDate);
			}
		}

		/// <summary>
		/// Ignores keyString and returns the rows valid at viewPoint for all employees, ordered by
		/// sort_index.
		/// </summary>
		public DataRow[] GetRows(DateTime viewPoint)
		{
			string condition = "implement_date<='" + DateFormat.Format(viewPoint,"yyyy-MM-dd") + "' and disable_date>='" + DateFormat.Format(viewPoint,"yyyy-MM-dd") + "'"; 
			 DataRow[] retsorted = table.Select(condition,"sort_index");
				return retsorted;
		}

		/// <summary>
		/// Builds one title line with field descriptions in columns 1 to Fields.Count and a blank
		/// in the next column.
		/// </summary>
		public Matrix GetTitleMatrix()
		{
			Matrix m = new Matrix(ExtTable.Fields.Count + 1,1);
			for(int i=0;i<ExtTable.Fields.Count;i++)
			{
				m[1,i+1] = ExtTable.Fields[i].Desc;
			}
			m[1,ExtTable.Fields.Count+1] = "";
			return m;
		}

		/// <summary>
		/// Builds one line per loaded employee, ordered by id. With n fields, column 1 is the id,
		/// columns 2..n+1 hold raw values, n+2 holds the name, and n+3..2n+2 hold display text; for
		/// n=2 that is id, 2–3, name at 4, and 5–6. Only the first matching row per employee is
		/// used.
		/// </summary>
		public Matrix GetMatrix(Context context)
		{
			DataRow[] emps = ds.Tables["Employee"].Select("",DataField.EmpID.FieldName);
			DataRow[] rows = table.Select(keyString,DataField.EmpID.FieldName);
			Matrix result = new Matrix(ExtTable.Fields.Count * 2 + 3,emps.Length);
			for(int i=0;i<emps.Length;i++) 
			{
				int id = (int)emps[i][DataField.EmpID.FieldName];
				result[i+1,1] = id;
				result[i+1,ExtTable.Fields.Count + 2] = emps[i][DataField.EmpName.FieldName];
				for(int j=0;j < rows.Length; j++)
				{
					int id2 = (int)rows[j][DataField.EmpID.FieldName];
					if(id == id2)
					{
						for(int ii=0; ii < ExtTable.Fields.Count ; ii ++)
						{
							object valobj = rows[j][ExtTable.Fields[ii].Name];
							// DBNull becomes an empty string here, so null dates and enum values
							// skip the formatting below.
							string val = valobj.ToString();
							string vdesc = val;
							if(val != "" && ExtTable.Fields[ii].DataType == SupportedType.DateTime)
							{
								val = DateFormat.Format((DateTime)valobj,"yyyyMMdd");
								vdesc = DateFormat.Format((DateTime)valobj,"yyyy-MM-dd");
							}
							if(val != "" && ExtTable.Fields[ii].EnumID != 0)
							{
								// The enum is loaded once and cached on the field; the display
								// text then becomes the enum's text for the raw key.
								if(ExtTable.Fields[ii].Enum == null)ExtTable.Fields[ii].Enum = EnumDataAccess.GetEnumByID(ExtTable.Fields[ii].EnumID,context);
								if(ExtTable.Fields[ii].Enum != null)
									vdesc = ExtTable.Fields[ii].Enum.GetByKey(val);
							}
							result[i+1,ii+2] = val;
							result[i+1,ii+3+ExtTable.Fields.Count] = vdesc;
						}
						break;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Because deleted rows and rows closed before currentDate fall outside keyString,
		/// AcceptMatrix finds no current rows and adds the imported lines as new rows.
		/// </summary>
		public bool AcceptMatrixWithBlockMode(IMatrix matrix,Context context)
		{
			DataRow[] curRows = table.Select(keyString);
			for(int i=0;i<curRows.Length;i++)
			{
				// Rows that start in the current month are removed outright; older rows are
				// closed on the last day of the month before the current date, so the whole
				// block is replaced by the imported grid.
				if((DateTime)curRows[i]["implement_date"] >= PowerTools.FirstDayOfMonth(currentDate))
				{
					curRows[i].Delete();
				}
				else
				{
					curRows[i]["disable_date"] = PowerTools.DateAdd("d",-1,PowerTools.FirstDayOfMonth(currentDate));
				}
			}
			bool result = AcceptMatrix(matrix,context);
			return result;
		}
		/// <summary>
		/// Merges an imported grid line by line and returns true on completion. Current rows are
		/// reselected whenever emp_id changes, so each employee's lines are expected to be
		/// adjacent. Each employee's current rows are first closed the day before currentDate. A
		/// line equal to one of them reopens it to MaxDate; otherwise a new row starting at
		/// currentDate is added.
		/// </summary>
		public bool AcceptMatrix(IMatrix matrix,Context context)
		{
			DataRow[] curRows = new DataRow[0];
			int curEmpId = 0;
			// Year 1900 marks that no period key applies; it is tested by year below.
			DateTime keyDate = new DateTime(1900,1,1);
			if(extTable.KeyMode != ExtTable.KeyModeEnum.nonperiodic && extTable.KeyMode != ExtTable.KeyModeEnum.string_non_periodic && keyValue != null && keyValue is DateTime)
			{
				keyDate = (DateTime)keyValue;
			}
			int currentparsedcnt = 0;
			for(int m=1;m<=matrix.RowCount;m++)
			{
				//读入单行数据
				ListDictionary row = GetListDictionary(matrix,m);
				DateTime imdate = DateTime.Today;
				// Skips lines whose key field lies outside the batch's year or month, or differs
				// from the string key.
				if(keyDate.Year != 1900)
				{
					if(extTable.KeyMode == ExtTable.KeyModeEnum.Yearly)
					{
						imdate = DateFormat.Format(row[extTable.KeyField].ToString());
						if(imdate.Year != keyDate.Year)continue;
					}
					if(extTable.KeyMode == ExtTable.KeyModeEnum.Monthly || extTable.KeyMode == ExtTable.KeyModeEnum.MonthlyO)
					{
						imdate = DateFormat.Format(row[extTable.KeyField].ToString());
						if(imdate.Year != keyDate.Year || imdate.Month != keyDate.Month)continue;
					}

				}
				else if(extTable.KeyMode == ExtTable.KeyModeEnum.string_non_periodic && keyValue != null && row[extTable.KeyField].ToString() != keyValue.ToString())
				{
					continue;
				}


				string importEmpid =  matrix[m,"emp_id"].ToString();
				// Skips lines with a non-integer emp_id.
				if(!PowerTools.IsInteger(importEmpid))continue;
				if(curEmpId != int.Parse(importEmpid))
				{
					curEmpId = int.Parse(importEmpid);
					for(int i=0;i<curRows.Length;i++)
					{
						// When moving to the next employee, the previous employee's leftover rows
						// are cleaned up. A row whose disable date is on or before its implement
						// date after being closed, such as an unmatched row that starts today,
						// would be an empty or negative interval, so it is deleted and not kept; a
						// matched row reopened to the max date stays.
						if((DateTime)curRows[i]["disable_date"] <= (DateTime)curRows[i]["implement_date"])
						{
							curRows[i].Delete();
						}
					}
					curRows = table.Select(DataField.EmpID.FieldName + "=" + curEmpId + " and " + keyString);
					for(int i=0;i<curRows.Length;i++)
					{
						// Current rows are closed provisionally; rows matched by later lines are
						// reopened below.
						curRows[i]["disable_date"] = PowerTools.DateAdd("d",-1,currentDate);
					}
				}
				int j;
				for(j=0;j<curRows.Length;j++)
				{
					// A line equal on every configured field to a current row keeps that row by
					// extending it to MaxDate.
					if(CompareRowWithListDictionary(curRows[j],row))
					{
						currentparsedcnt ++;
						curRows[j]["disable_date"] = Salary.Common.Time.TimeController.MaxDate();
						break;
					}
				}
				// If no row matched, a row is added only when the employee is in the Employee
				// table; its sort_index comes from the key field or, without one, from the line
				// number m.
				if(j == curRows.Length)
				{
					DataRow[] emps = ds.Tables["Employee"].Select(DataField.EmpID.FieldName + "=" + curEmpId);
					if(emps.Length == 0)continue;
					DataRow dr = table.NewRow();
					if(extTable.KeyField != "" && extTable.KeyField != null)
						dr["sort_index"] = SortIndex(row[extTable.KeyField],m);
					else
						dr["sort_index"] = SortIndex(null,m);
					dr["emp_id"] = curEmpId;
					dr["implement_date"] = currentDate;
					dr["disable_date"] = Salary.Common.Time.TimeController.MaxDate();
					// Since implement_date equals currentDate, the values are written into dr
					// itself, not into a copy.
					SetRowFromListDictionary(dr,row);
					currentparsedcnt ++;
					table.Rows.Add(dr);
				}
			}
			// Final cleanup for the last employee's rows, which the emp_id switch in the loop
			// never reaches.
			for(int i=0;i<curRows.Length;i++)
			{
				if((DateTime)curRows[i]["disable_date"] <= (DateTime)curRows[i]["implement_date"])
				{
					curRows[i].Delete();
				}
			}
			context.db.Update(context.Connection,table,context.GetTransaction());
			return true;
		}
		/// <summary>
		/// Uses PowerTools.ObjectCompare on each configured field; an empty field list counts as
		/// equal.
		/// </summary>
		private bool CompareRowWithListDictionary(DataRow row, ListDictionary values)
		{
			bool result = true;
			for(int i=0;i<extTable.Fields.Count;i++)
			{
				object o = row[extTable.Fields[i].Name];
				object o2 = values[extTable.Fields[i].Name];
				if(!PowerTools.ObjectCompare(o,o2))
				{
					return false;
				}
			}
			return result;
		}

		/// <summary>
		/// Writes changed values in place when implement_date is null or currentDate; otherwise
		/// they go into a copy starting at currentDate. That copy is added, and the original closed
		/// the day before, only if some field differed. Null is stored as DBNull.
		/// </summary>
		private void SetRowFromListDictionary(DataRow row, ListDictionary values)
		{
			bool different = false;
			DataRow victimrow;
			if(row["implement_date"] is DBNull || (DateTime)row["implement_date"] == currentDate)
				victimrow = row;
			else
			{
				victimrow = table.NewRow();
				victimrow.ItemArray = row.ItemArray;
				victimrow["implement_date"] = currentDate;
			}
			for(int i=0;i<extTable.Fields.Count;i++)
			{
				object o = row[extTable.Fields[i].Name];
				object o2 = values[extTable.Fields[i].Name];
				if(o2 == null) o2 = values[extTable.Fields[i].Name];
				if(PowerTools.ObjectCompare(o,o2))continue;
				if(o2 == null) o2 = DBNull.Value;
				victimrow[extTable.Fields[i].Name] = o2;
				different = true;
			}
			if(different && row != victimrow)
			{
				row["disable_date"] = PowerTools.DateAdd("d",-1,currentDate);
				table.Rows.Add(victimrow);
			}
		}
		
		/// <summary>
		/// Converts a line by field type. Dates are parsed and blank gives null; decimals and ints
		/// fall back to 0 when not numeric, so "abc" gives 0; strings are kept; other types give
		/// null.
		/// </summary>
		private ListDictionary GetListDictionary(IMatrix matrix,int rowIndex)
		{
			ListDictionary values = new ListDictionary();
			for(int i=0;i<ExtTable.Fields.Count;i++)
			{
				string fldname = ExtTable.Fields[i].Name;
				string str = matrix[rowIndex,fldname].ToString();
				
				if(ExtTable.Fields[i].DataType == SupportedType.DateTime)
				{
					if(str != "" && str != null)
					{
						DateTime dt = DateFormat.Format(str);
						values[fldname] = dt;
					}
					else
					{
						values[fldname] = null;
					}
				
				}
				else if(ExtTable.Fields[i].DataType == SupportedType.Decimal)
				{
					decimal data = PowerTools.IsDecimal(str)?decimal.Parse(str):0;
					values[fldname] = data;
				}
				else if(ExtTable.Fields[i].DataType == SupportedType.Int)
				{
					int data = PowerTools.IsInteger(str)?int.Parse(str):0;
					values[fldname] = data;
				}
				else if(ExtTable.Fields[i].DataType == SupportedType.String)
				{
					values[fldname] = str;
				}
				else
				{
					values[fldname] = null;
				}
			}
			return values;
		}
	}
}
