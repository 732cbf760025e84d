/*
 * Loads one record, picked by the key values in ids, from a fixed table and an optional unfixed
 * table for a single-month time scope into a DataSet. Fields are read and written by caption or by
 * DataField. SetEnv builds the key filter and calls Init, which runs the selects. When no record
 * exists, Init can build a blank row with zeroed numbers instead. Captions are resolved by
 * getFieldFrom, which caches current-version lookups in a static table. Writes change the
 * in-memory row and, for existing rows with a caller, go to the database through an UpdateCommand,
 * either at once or through the shared command opened by BeginUpdate. MAXID computes the next free
 * first key.
 */
using System;
using System.Data;
using System.Collections;
using System.Text;
using Fetch.Common;
using Fetch.DatabaseAccess;

using Salary.Common.Field;
using Salary.Common.Time;
using Salary.Common.Context;
using Salary.Common.Exprescion;
using Salary.Common.ExecuteInfo;
using Salary.Common.Etype;
using Dict = Salary.DataConfig.Field.FieldDictionary;
using DataTable = Salary.Common.Field.DataTable;
namespace Salary.DataAccess
{
	[System.SerializableAttribute()]
	public partial class DataObject
	{
        /// <summary>
        /// Static, so shared by every instance: "currentDate" holds the date the cache was filled
        /// for, and the other keys map table, etype and caption to the resolved DataField.
        /// </summary>
        private static Hashtable currVerFields = new Hashtable();

        /// <summary>
        /// Values are matched by position to _FixTable.KeyFields and also to _UnFixTable.KeyFields,
        /// so the array needs at least as many entries as either key list.
        /// </summary>
        protected int[] ids;

        protected DataTable _FixTable;
        /// <summary>
        /// May be null, in which case only the fixed table is read or built.
        /// </summary>
        protected DataTable _UnFixTable;

        /// <summary>
        /// Set only by the SetEnv overload that takes an Update; SetEnvTo checks it to decide which
        /// overload to pass on.
        /// </summary>
        private Update _Update;
        protected Context _Context;
        protected Salary.Common.Time.TimeScope _Time;

        public EtypeData Etype;

        /// <summary>
        /// Not serialized, so after deserialization it is null and setters change only the
        /// in-memory row.
        /// </summary>
        [NonSerialized()]
		private ICommandCaller _Caller;
		/// <summary>
		/// Key filter built in SetEnv and used as the Where of every UpdateCommand this object
		/// issues.
		/// </summary>
		private string _Where;

		public bool New = false;
		/// <summary>
		/// When non-null, only the fixed columns plus these fields are selected, and the object is
		/// read-only: both setters and BeginUpdate return at once.
		/// </summary>
		protected DataFieldCollection NeededFields = null;
		/// <summary>
		/// Null means not loaded; Init fills it once and sets it back to null whenever loading
		/// fails.
		/// </summary>
		protected DataSet _DS = null;

		public DataObject()
		{
            Etype = new EtypeData();
            Etype.ID = 0;
        }
        /// <summary>
        /// The array itself is returned, so changes made by a caller also change this object's
        /// keys.
        /// </summary>
        public int[] IDS
        {
			get
			{
                int[] returnValue;
                returnValue = ids;
				return returnValue;
			}
		}

		/// <summary>
		/// Looks the caption up in both tables through the field dictionary and requires exactly
		/// one match across both. Several matches throw "cannot get a unique item", and none throws
		/// "cannot get the item". A null or empty caption returns null without a lookup.
		/// </summary>
		private DataConfig.Field.Field GetField(string desc)
		{
			if (desc == null || desc == "") return null;
			DataConfig.Field.FieldCollection fixBs = Dict.GetFields(_FixTable, desc, Etype, _Time, _Context);
			if (fixBs.Count > 1) throw new Exception("根据标题:\"" + desc + "\"无法得到唯一项目。");
			DataConfig.Field.FieldCollection unFixBs;
            if (_UnFixTable != null)
            {
                unFixBs = Dict.GetFields(_UnFixTable, desc, Etype, _Time, _Context);
                if (unFixBs.Count > 1) throw new Exception("根据标题:\"" + desc + "\"无法得到唯一项目。");
            }
            else
            {
                unFixBs = new DataConfig.Field.FieldCollection();
            }
            // One match in each table still makes two, which counts as ambiguous and throws.
            if (unFixBs.Count + fixBs.Count > 1) throw new Exception("根据标题:\"" + desc + "\"无法得到唯一项目。");
            if (unFixBs.Count + fixBs.Count < 1) throw new Exception("根据标题:\"" + desc + "\"无法得到项目。");
            if (unFixBs.Count == 1)
			{
                return unFixBs[0];
			}
            else if (fixBs.Count == 1)
			{
				return fixBs[0];
			}
			else 
			{
				return null;
			}
		}

        //caller就是发起当前元素的CommandCaller元素，目前用于生成驱动程序的执行信息
        public virtual bool SetEnv(ICommandCaller caller, Update update, TimeScope time)
        {
            if (!time.IsSingleMonth) throw new ArgumentException("只能使用单月时间范围");
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < _FixTable.KeyFields.Length;i++ )
            {
                sb.Append(_FixTable.KeyFields[i].FieldName);
                sb.Append("=");
                sb.Append(ids[i]);
                if (i < _FixTable.KeyFields.Length - 1)
                {
                    sb.Append(" and ");
                }
            }
            _Where = sb.ToString();

            _Caller = caller;
			_Update = update;
            // The context is taken from the Update, so update must be non-null here.
            _Context = update.Context;
			_Time = time;
			return Init();
		}
        /// <summary>
        /// Hands this object's environment to another object. When this one was set with an Update,
        /// caller and update carry over; otherwise only context and time do.
        /// </summary>
        internal bool SetEnvTo(DataObject o)
        {
            if (_Update != null)
            {
                return o.SetEnv(_Caller, _Update, _Time);
            }
            else
            {
                return o.SetEnv(_Context, _Time);
            }
        }
        /// <summary>
        /// Does not set _Caller, _Update or _Where, so on a fresh object later writes stay in
        /// memory.
        /// </summary>
        public virtual bool SetEnv(Context context, TimeScope time)
        {
            _Context = context;
            _Time = time;
            return Init();
        }
        /// <summary>
        /// Runs at most one load: once _DS is filled it returns true at once, so a second SetEnv
        /// with another time does not reload.
        /// </summary>
        private bool Init()
        {
            if (_DS != null)
            {
                return true;
            }
            else
            {
                _DS = new DataSet();
                IDbCommand oCmd = _Context.GetCommand();
                string sql = "Select ";
                if (NeededFields == null)
                {
                    sql += " * from ";
                }
                else
                {
                    // With NeededFields, the column list starts with the table's FixFields and
                    // adds only needed non-fixed fields that belong to this table.
                    for (int i = 0; i < _FixTable.FixFields.Count; i++)
                    {
                        if (i > 0)
                        {
                            sql += ",";
                        }
                        sql += _FixTable.FixFields[i].FieldName;
                    }
                    for (int i = 0; i < NeededFields.Count; i++)
                    {
                        if (NeededFields[i].IsFix == false && NeededFields[i].IsFieldOf(_FixTable))
                        {
                            sql += "," + NeededFields[i].FieldName;
                        }
                    }
                    sql += " From ";                    
                }
                sql += _FixTable.TableName;
				sql += " Where ";
                // Each key condition ends with " and ", which the time and version conditions
                // complete, e.g. "Where A=5 and B=2 and <time> and <version>".
                for (int i = 0; i < _FixTable.KeyFields.Length; i++)
                {
                    sql += _FixTable.KeyFields[i].FieldName;
                    sql += "=";
                    sql += ids[i];
                    sql += " and ";
                }
				sql += _Time.TableTimeString(_FixTable.TableName, _Context);
				sql += " and ";
				sql += _Time.TableVersionString(_FixTable.TableName, _Context);
				oCmd.CommandText = sql;
                int n = _Context.db.Fill(oCmd, _DS, _FixTable.TableName);
				// More than one row means the key and time filter failed to pick one record; no row
				// fails too when only some fields are loaded, as no blank row is built for them.
				if (n > 1 || (n == 0 && NeededFields != null))
				{
                    _DS = null;
                    return false;
				}
				else if (n == 0 && NeededFields == null)
				{
                    // A missing record is built as new only when the first key is 0 or
                    // int.MaxValue or New is set; any other key makes Init fail.
                    if (ids[0] == 0 || ids[0] == int.MaxValue || New)
                    {
                        // The schema is loaded first so that the new row has the table's real
                        // columns.
                        _Context.db.FillSchema(oCmd, SchemaType.Mapped, _DS, _FixTable.TableName);
                        DataRow cV = _DS.Tables[_FixTable.TableName].NewRow();
                        cV["bgn_date"] = _Time.FromDate;
                        cV["end_date"] = PowerTools.LastDayOfMonth(TimeController.CurrentDate(_Context));
                        cV["implement_date"] = TimeController.CurrentDate(_Context);
                        cV["disable_date"] = TimeController.MaxDate();
                        for (int i = 0; i < _FixTable.FixFields.Count; i++)
                        {
                            if (_FixTable.FixFields[i].DataType == SupportedType.Int || _FixTable.FixFields[i].DataType == SupportedType.Decimal)
                            {
                                cV[_FixTable.FixFields[i].FieldName] = 0;
                            }
                        }
                        // Numbered columns are named Prefix + type short name + a two-digit index,
                        // so index 3 gives "03" and index 12 gives "12"; every index from 0
                        // through MaxIndex is zeroed.
                        for (int i = 0; i <= _FixTable.MaxIndex(Salary.Common.Field.SupportedType.Int); i++)
                        {
                            cV[_FixTable.Prefix + SupportedType.Int.ShortName + i.ToString().PadLeft(2, '0')] = 0;
                        }
                        for (int i = 0; i <= _FixTable.MaxIndex(Salary.Common.Field.SupportedType.Decimal); i++)
                        {
                            cV[_FixTable.Prefix + SupportedType.Decimal.ShortName + i.ToString().PadLeft(2, '0')] = 0;
                        }
                        for (int i = 0; i < _FixTable.KeyFields.Length; i++)
                        {
                            cV[_FixTable.KeyFields[i].FieldName] = ids[i];
                        }
                        // The row keeps the Added state, which makes the setter skip update
                        // commands and BeginUpdate return early.
                        _DS.Tables[_FixTable.TableName].Rows.Add(cV);
                        if (_UnFixTable != null)
                        {
                            oCmd.CommandText = "select * from " + _UnFixTable.TableName;
                            _Context.db.FillSchema(oCmd, SchemaType.Source, _DS, _UnFixTable.TableName);
                            cV = _DS.Tables[_UnFixTable.TableName].NewRow();
                            cV["bgn_date"] = _Time.FromDate;
                            cV["end_date"] = PowerTools.LastDayOfMonth(_Time.FromDate);
                            cV["implement_date"] = TimeController.CurrentDate(_Context);
                            cV["disable_date"] = TimeController.MaxDate();
                            for (int i = 0; i < _UnFixTable.KeyFields.Length; i++)
                            {
                                cV[_UnFixTable.KeyFields[i].FieldName] = ids[i];
                            }
                            for (int i = 0; i <= _UnFixTable.MaxIndex(Salary.Common.Field.SupportedType.Int); i++)
                            {
                                cV[_UnFixTable.Prefix + SupportedType.Int.ShortName + i.ToString().PadLeft(2, '0')] = 0;
                            }
                            for (int i = 0; i <= _UnFixTable.MaxIndex(Salary.Common.Field.SupportedType.Decimal); i++)
                            {
                                cV[_UnFixTable.Prefix + SupportedType.Decimal.ShortName + i.ToString().PadLeft(2, '0')] = 0;
                            }
                            _DS.Tables[_UnFixTable.TableName].Rows.Add(cV);
                        }
                        return true;
                    }
                    else
                    {
                        _DS = null;
                        return false;
                    }
				}
				else 
				{
					// For etype-related tables, Etype.ID comes from the loaded row, replacing the
					// 0 set in the constructor.
					if (_FixTable.EtypeRelated)
					{
						Etype.ID = (int)_DS.Tables[0].Rows[0][DataField.EtypeID.FieldName];
					}
					if (_UnFixTable != null)
					{
						sql = "Select ";
                        if (NeededFields == null)
						{
							sql += " * from ";
						}
						else 
						{
							for(int i=0; i < _UnFixTable.FixFields.Count; i++)    
							{
								if(i > 0)
								{
									sql += ",";
								}
								sql += _UnFixTable.FixFields[i].FieldName;
							}
                            for (int i = 0; i < NeededFields.Count; i++)
							{
                                if (NeededFields[i].IsFix == false && NeededFields[i].IsFieldOf(_UnFixTable))
								{
									sql += ","+NeededFields[i].FieldName;
								}
							}
							sql +=" From ";
						}
						sql += _UnFixTable.TableName;
						sql += " Where ";
						for(int i = 0;i< _UnFixTable.KeyFields.Length;i++)
						{
							sql += _UnFixTable.KeyFields[i].FieldName;
							sql += "=";
							sql += ids[i];
							sql += " and ";
						}
						sql += _Time.TableTimeString(_UnFixTable.TableName, _Context);
						sql += " and ";
						sql += _Time.TableVersionString(_UnFixTable.TableName, _Context);
						oCmd.CommandText = sql;
						// Exactly one unfixed row is required; zero or several rows clear _DS and
						// fail even though the fixed row was found.
						if(_Context.db.Fill(oCmd, _DS, _UnFixTable.TableName) != 1)
						{
							_DS = null;
							return false;
						}
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Clears the static field cache for all instances at once.
		/// </summary>
		public static void Reset()
		{
			currVerFields.Clear();
		}
		/// <summary>
		/// Only current-version lookups use the cache; otherwise key stays empty and nothing is
		/// stored. The cache is dropped once the current date moves past the stored one. The fixed
		/// table's FixFields are searched by exact caption before GetField, and reading etype_id
		/// needs _DS to be loaded.
		/// </summary>
		private DataField getFieldFrom(string desc)
		{
			DataField field = null;
			string key ="";
			if (_Time.IsCurrentVersion(_Context))
			{
				if (!currVerFields.Contains("currentDate"))
				{
					currVerFields.Add("currentDate", TimeController.CurrentDate(_Context));
				}
				else if ((DateTime)currVerFields["currentDate"] < TimeController.CurrentDate(_Context))
				{
					currVerFields.Clear();
					currVerFields.Add("currentDate", TimeController.CurrentDate(_Context));
				}

				int etypeId = 0;
				if (_FixTable.EtypeRelated)
				{
					etypeId = (int)_DS.Tables[_FixTable.TableName].Rows[0]["etype_id"];
				}
				// The key combines fixed table, etype and caption, e.g. "employeefix_3_Salary", so
				// equal captions of different tables or etypes stay apart.
				key = _FixTable.TableName+"_"+etypeId.ToString()+"_"+desc;
				if (currVerFields.Contains(key))
				{
					return (DataField)currVerFields[key];
				}
			}
			if (field == null)
			{
				for (int k = 0; k < _FixTable.FixFields.Count; k++)
				{
					if (_FixTable.FixFields[k].FieldDesc == desc)
					{
						field = _FixTable.FixFields[k];
						break;
					}
				}
				if (field == null) field = GetField(desc);
				if (field != null && _Time.IsCurrentVersion(_Context))
				{
					// Hashtable.Add throws if the key is already present, so this relies on the
					// cache check above having missed.
					currVerFields.Add(key, field);
				}
			}

			return field;
		}
		/// <summary>
		/// Unknown captions throw ArgumentException, and null is returned when no data is loaded or
		/// the table has no rows.
		/// </summary>
		public object this[string desc]
		{
			get
			{
				DataField field = getFieldFrom(desc);
				if (field == null) throw new ArgumentException("没有与“" + desc + "”相应的项目");
				if (_DS != null && _DS.Tables[field.Table.TableName] != null && _DS.Tables[field.Table.TableName].Rows.Count > 0)
				{
					object o = _DS.Tables[field.Table.TableName].Rows[0][field.FieldName];
					// Database nulls become defaults by type: a fixed early DateTime, an empty
					// string, or a boxed int 0 for both Int and Decimal fields; other types keep
					// DBNull.
					if (o is DBNull || o == null)
					{
						if (field.DataType == SupportedType.DateTime)
						{
							o = new DateTime(1900,1,1);
						}
						else if (field.DataType == SupportedType.String)
						{
							o = "";
                        } else if (field.DataType == SupportedType.Int || field.DataType == SupportedType.Decimal) {
                            o = 0;
                        }
					}
					return o;
				}
				return null;
			}
			// Ignored in partial-load mode, and throws for data that is not the current version.
			set
			{
                if (NeededFields != null) return;
				if (_Time.IsCurrentVersion(_Context) == false) throw new Exception("非当前版本的数据不可以修改！");
                DataField field = getFieldFrom(desc);
                if (field == null) throw new ArgumentException("没有与“" + desc + "”相应的项目");
				this[field] = value;

			}
		}

		/// <summary>
		/// Returns the stored value as is, DBNull included, from the first of the field's tables
		/// that belongs to this object.
		/// </summary>
		public object this[DataField field]
		{
			get
			{
				for(int i = 0; i < field.Tables.Length; i++)
				{
					if (field.Tables[i] == _FixTable)
					{
						if (_DS != null && _DS.Tables[_FixTable.TableName] != null && _DS.Tables[_FixTable.TableName].Rows.Count > 0)
						{
							return _DS.Tables[_FixTable.TableName].Rows[0][field.FieldName];
						}
					}
					else if (_UnFixTable != null && field.Tables[i] == _UnFixTable)
					{
						if (_DS != null && _DS.Tables[_FixTable.TableName] != null && _DS.Tables[_UnFixTable.TableName].Rows.Count > 0)
						{
							return _DS.Tables[_UnFixTable.TableName].Rows[0][field.FieldName];
						}
					}
				}
				return null;
			}
			// The row used for the Added check is the first of field.Tables that belongs to this
			// object, but the value is written into every such table. A null value is stored as
			// DBNull.
			set
			{
                if (NeededFields != null) return;
				if (_Time.IsCurrentVersion(_Context) == false) throw new Exception("非当前版本的数据不可以修改！");
				DataRow row = null;

				for (int i = 0; i < field.Tables.Length; i++)
				{
					if (field.Tables[i] == _FixTable)
					{
						row = _DS.Tables[_FixTable.TableName].Rows[0];
						break;
					}
					else if (field.Tables[i] == _UnFixTable)
					{
						row = _DS.Tables[_UnFixTable.TableName].Rows[0];
						break;
					}
				}
				if (value == null) value = DBNull.Value;

				for (int i = 0; i < field.Tables.Length; i++)
				{
					if (field.Tables[i] == _FixTable)
					{
						// ReadOnly is cleared first in case the loaded schema marks the column
						// read-only, which would make the assignment throw.
						_DS.Tables[_FixTable.TableName].Columns[field.FieldName].ReadOnly = false;
						_DS.Tables[_FixTable.TableName].Rows[0][field.FieldName] = value;
					}
					else if (field.Tables[i] ==_UnFixTable)
					{
						_DS.Tables[_UnFixTable.TableName].Columns[field.FieldName].ReadOnly = false;
						_DS.Tables[_UnFixTable.TableName].Rows[0][field.FieldName] = value;
					}
				}
                // Only rows already in the database lead to an update command; fields that span
                // more than one table, or writes without a caller, change memory only.
                if (row.RowState != DataRowState.Added)
                {
                    if (field.Tables.Length > 1) return;
                    if (_Caller != null)
                    {
                        UpdateCommand cmd;
                        // Without a command from BeginUpdate, a fresh UpdateCommand is built and
                        // executed for this one field; with one, the field is added to that shared
                        // command and not executed here.
                        if (_Command == null)
                        {
                            TimeScope st = new TimeScope(_Time.FromDate, _Time.ToDate, _Context);
                            cmd = new UpdateCommand(_Caller, _Message, st, _Update);
                        }
                        else
                        {
                            cmd = _Command;
                        }
                        cmd.Where = new Expression(_Where);
                        cmd.Set(field, value);
                        if (_Command == null) cmd.Execute();
                    }
                }
			}

		}

		/// <summary>
		/// Message given to every UpdateCommand created afterwards, so SetExeInfo must run before
		/// BeginUpdate or a write to take effect.
		/// </summary>
		private string _Message = string.Empty;

		
		public void SetExeInfo(string message)
		{
			_Message = message;
		}

		/// <summary>
		/// Shared command opened by BeginUpdate; later writes add their fields to it instead of
		/// executing their own.
		/// </summary>
		private UpdateCommand _Command = null;

		/// <summary>
		/// Does nothing in partial-load mode or for a new row. Otherwise it creates the shared
		/// command once, and repeated calls keep the same one; _DS must already be loaded.
		/// </summary>
		public void BeginUpdate()
		{
            if (NeededFields != null) return;
			if (_DS.Tables[_FixTable.TableName].Rows[0].RowState == DataRowState.Added)
			{
				return;
			}
			else 
			{
				if (_Command == null)
				{
                    TimeScope st = new TimeScope(_Time.FromDate, _Time.ToDate, _Context);
					_Command = new UpdateCommand(_Caller, _Message, st, _Update);
				}				
			}
		}
		
		/// <summary>
		/// Returns the next first-key value among rows whose other keys equal ids[1..], ignoring
		/// int.MaxValue and the two excluded values; ids[0] is not read. No matching row gives 1,
		/// and a result of 999 jumps to 1001, e.g. max 998 gives 1001.
		/// </summary>
		public static int MAXID(DataTable fixTable, int[] ids, Context context)
		{

		    int key;

            string where = "";
            for (int i = 0; i < fixTable.KeyFields.Length;i++ )
            {
                if (i == 0)
                {
                    where = " WHERE ";
                    where += fixTable.KeyFields[0].FieldName;
                    where += "<" + int.MaxValue.ToString();
                }
                else
                {
                    where += " AND ";
                    where += fixTable.KeyFields[i].FieldName;
                    where += "=";
                    where += ids[i];
                }
            }
            //排除1000和999
            where += " AND " + fixTable.KeyFields[0].FieldName + " not in (1000,999) ";

		    // MAX over no rows yields NULL, which arrives here as DBNull.
		    object o = context.ExecuteScalar("Select Max(" +fixTable.KeyFields[0].FieldName + ") from "+ fixTable.TableName + where);
			if (o is DBNull)
			{
				key = 1;
			}
			else
			{
				key = (int)o + 1;
				if (key == 999) key = 1001;
			}
			return key;

		}
	}
}
