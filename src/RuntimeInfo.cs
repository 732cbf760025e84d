/*
 * Holds a filter for salary data (time window, scope, department or department list, section,
 * employee or employee list, name pattern, etype set and an extra expression) and turns it into
 * SQL conditions and queries. The constructors seed it from the logon defaults "DefaultScope",
 * "DefaultEtype" and "DefaultDepartment", and one of them then applies request parameters. Clause
 * builds the where-condition, which QuickIDsSQL wraps into a select over a chosen table and its
 * related tables; QuickIDs and IsNotNull run that select. The filter also round-trips through a
 * "&&&"-separated text form (ToString/FromString) and through request parameters
 * (ToNameValueCollection/GenerateFromNVC). A nonzero DeptID takes precedence over the DeptIDs
 * list, and SecID is used only together with a nonzero DeptID.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Fetch.Common;
using System.Collections;
using System.Collections.Specialized;
using Salary.Common.Field;
using Salary.Common.DataSqlHelper;
using Salary.Common.Time;
using Salary.Common.Etype;
using Salary.Common.Exprescion;
using Salary.Common.Context;
using Salary.DataConfig;
using NameValueCollection = System.Collections.Specialized.NameValueCollection;

namespace Salary.DataAccess
{
	[Serializable]
	public partial class RuntimeInfo
	{
		public TimeScope Time;
		public string EmpNameLike;
		public int EmpID;
		public int DeptID;
		/// <summary>
		/// Backing array for DeptIDs; assign through the property so DeptID and SecID stay in step
		/// with it.
		/// </summary>
		public int[] _DeptIDs;
		
		/// <summary>
		/// Applied by Clause and ToNameValueCollection only when DeptID is also nonzero; the
		/// DeptIDs setter clears it whenever the list is not exactly one element long.
		/// </summary>
		public int SecID;
		/// <summary>
		/// An empty array means no employee restriction; a non-empty one becomes an "in" list in
		/// Clause.
		/// </summary>
		public int[] EmpIDs;
		/// <summary>
		/// Defaults to the "*0" selection; Clause adds no etype condition while EC prints the same
		/// as that selection, and returns "1=2" when EC is empty.
		/// </summary>
		public EtypeCollection EC;
		/// <summary>
		/// An expression whose trimmed text is blank adds nothing to Clause.
		/// </summary>
		public Expression AddtionalCondition;
		/// <summary>
		/// Builds a filter without a context: Time stays null, so Clause adds no time condition and
		/// Clone relies on this to copy a null Time.
		/// </summary>
		public RuntimeInfo()
		{
			_DeptIDs = new int[0];
			EmpIDs=new int[0];
			EC = new EtypeSelection("*0").AllEtypes;
			AddtionalCondition=new Expression("");

			// Scope 1 is treated as "no scope restriction" throughout: Clause and
			// ToNameValueCollection skip it.
			Scope = new Scope();
			Scope.ID = 1;
		}

        /// <summary>
        /// Seeds the filter from the logon defaults: Scope from DefaultScope with a fallback to
        /// scope 1, EC replaced by the DefaultEtype selection, and DefaultDepartment taken as one
        /// ID when it is an integer or expanded by DeptSelection otherwise.
        /// </summary>
        public RuntimeInfo(Context context)
        {
            _DeptIDs = new int[0];
            EmpIDs = new int[0];
            EC = new EtypeSelection("*0").AllEtypes;
            AddtionalCondition = new Expression("");

            string tmp;
            if (context.Logon["DefaultScope"] != null)
                tmp = context.Logon["DefaultScope"].ToString();
            else
                tmp = "";
            // The scope is looked up only when the default parses as an integer; otherwise Scope
            // stays null and the next step falls back to scope 1.
            if (PowerTools.IsInteger(tmp))
                Scope = ScopeDataAccess.SearchByID(int.Parse(tmp), context);

            // Also covers a DefaultScope ID that SearchByID does not find.
            if (Scope == null)
                Scope = ScopeDataAccess.SearchByID(1, context);

            if (context.Logon["DefaultEtype"] != null)
                tmp = context.Logon["DefaultEtype"].ToString();
            else
                tmp = null;
            if (tmp != null)
            {
                EtypeSelection es = new EtypeSelection(tmp);
                this.EC = new EtypeCollection();
                this.EC.Add(es.AllEtypes);
            }

            if (context.Logon["DefaultDepartment"] != null)
            {
                tmp = context.Logon["DefaultDepartment"].ToString();
                if (PowerTools.IsInteger(tmp))
                {
                    this.DeptID = int.Parse(tmp);
                }
                else
                {
                    DeptSelection ds = new DeptSelection(tmp, context);
                    // Goes through the DeptIDs setter, so a selection that yields exactly one
                    // department also sets DeptID.
                    this.DeptIDs = ds.AllDepts;
                }
            }

            this.Time = new TimeScope(context);
        }

		/// <summary>
		/// Applies the same logon defaults as the Context constructor and then lets the request
		/// parameters override them; GenerateFromNVC runs last because its "deptids" rule and its
		/// etype narrowing act on these defaults.
		/// </summary>
		public RuntimeInfo(NameValueCollection NVC, Context context)
		{
			_DeptIDs = new int[0];
            EmpIDs = new int[0];
			EC = new EtypeSelection("*0").AllEtypes;
			AddtionalCondition=new Expression("");

			string tmp="";

			if (context.Logon["DefaultScope"] != null)
				tmp = context.Logon["DefaultScope"].ToString();
			else
				tmp = "";

			if (PowerTools.IsInteger(tmp))
				Scope = ScopeDataAccess.SearchByID(int.Parse(tmp), context);
			
			if (Scope == null)
				Scope = ScopeDataAccess.SearchByID(1, context);

			if (context.Logon["DefaultEtype"] != null)
				tmp = context.Logon["DefaultEtype"].ToString();
			else
				tmp = null;
			if (tmp != null)
			{
				EtypeSelection es = new EtypeSelection(tmp);
				this.EC = new EtypeCollection();
				this.EC.Add(es.AllEtypes);
			}

			if (context.Logon["DefaultDepartment"] != null)
			{
				tmp = context.Logon["DefaultDepartment"].ToString();
				if(PowerTools.IsInteger(tmp))
				{
					this.DeptID = int.Parse(tmp);
				}
				else
				{
					DeptSelection ds = new DeptSelection(tmp, context);
					this.DeptIDs = ds.AllDepts;
				}
			}

			this.Time = new TimeScope(context);

			// Time is already set here, so GenerateFromNVC narrows EC only when the collection
			// contains at least one key it acts on.
			GenerateFromNVC(NVC, context);
		}

		/// <summary>
		/// The setter copies the incoming array. With exactly one element it becomes DeptID (for
		/// {7}, DeptID is 7 and SecID is kept); with any other length, empty included, DeptID and
		/// SecID are both set to 0 (for {3,5}, both are 0). A null value throws on value.Length.
		/// </summary>
		public int[] DeptIDs
		{
			get
			{
				return this._DeptIDs;
			}
			set
			{
				this._DeptIDs = new int[value.Length];
				for (int i = 0; i < value.Length; i ++ )
				{
					this._DeptIDs[i] = value[i];
				}
				if (value.Length == 1)
					this.DeptID = value[0];
				else
				{
					this.DeptID = 0;
					this.SecID = 0;
				}
			}
		}

        /// <summary>
        /// Leaves the time condition out; QuickIDsSQL relies on this and adds time and version
        /// conditions for each of its tables.
        /// </summary>
        public string Clause(Context context)
        {
            string s = this.Clause(context, "");
            return s;
        }

		/// <summary>
		/// The time condition is added only when a table name is given; the overload without one
		/// leaves time out, and QuickIDsSQL adds it per table instead.
		/// </summary>
		public string Clause(Context context, string timeTableName)
		{
			// Every part is ANDed, so each filter that is set narrows the result further.
			WhereBuilder wb = new WhereBuilder();
			if (Scope != null && Scope.ID != 1)
			{
				wb.AddAnd(Scope.Clause(context));
			}

			if (this.Time != null && "" != timeTableName && null != timeTableName)
			{
				wb.AddAnd(this.Time.TableTimeString(timeTableName, context));
			}

            // The name is wrapped in % on both sides and quoted by DBString, so it matches
            // anywhere in the employee name.
            if (this.EmpNameLike != null && string.Empty != this.EmpNameLike)
                wb.AddAnd(DataField.EmpName.FieldName + " like " + context.db.DBString("%" + this.EmpNameLike + "%"));
            if (this.EmpID != 0)
                wb.AddAnd(DataField.EmpID.FieldName + "=" + context.db.DBString(this.EmpID));
            // A single DeptID wins over the list. Otherwise the list is joined as raw integers, so
            // DeptIDs {3,5} gives the department field followed by " in ( 3,5 ) ".
            if (this.DeptID != 0)
                wb.AddAnd(DataField.DeptID.FieldName + "=" + context.db.DBString(this.DeptID));
            else
            {
                if (this.DeptIDs.Length > 0)
                {
                    string tmp = "";
                    for (int i = 0; i < this.DeptIDs.Length; i++)
                    {
                        if (i > 0) tmp += ",";
                        tmp += this.DeptIDs[i];
                    }
                    wb.AddAnd(DataField.DeptID.FieldName + " in ( " + tmp + " ) ");
                }
            }
            // A section number only means something inside a single department, so it is ignored
            // when DeptID is 0.
            if (this.DeptID != 0 && this.SecID != 0)
                wb.AddAnd(DataField.SecID.FieldName + "=" + context.db.DBString(this.SecID));

			// An empty etype set can match nothing, so it returns a condition that is always false
			// and discards everything built above.
			if (this.EC.Count == 0)
				return "1=2";

            // Compares text forms with the full "*0" selection; when they match, an etype
            // condition would not narrow anything and is skipped.
            if (EC.ToString() != new EtypeSelection("*0").AllEtypes.ToString())
            {
                wb.AddAnd(DataField.EtypeID.FieldName + " in (" + this.EC.ToString() + ")");
            }
            if (this.EmpIDs != null && this.EmpIDs.Length > 0)
                wb.AddAnd(ToEmpString());

			if (this.AddtionalCondition != null && this.AddtionalCondition.Exp.Trim() != "")
			{
				wb.AddAnd(AddtionalCondition.ToSql(context));
			}
			return wb.ToString();
		}

		/// <summary>
		/// Builds "EmpID-field in (a,b,c)" from EmpIDs, e.g. {4,9} gives "... in (4,9)"; Clause
		/// calls it only when the array is non-empty, so the null and "" returns are never ANDed.
		/// </summary>
		private string ToEmpString()
		{
            if (this.EmpIDs == null)
                return null;
            if (this.EmpIDs.Length == 0)
                return "";
            StringBuilder sb = new StringBuilder();
            sb.Append(DataField.EmpID.FieldName);
            sb.Append(" in ");
            sb.Append('(');
            for (int i = 0; i < this.EmpIDs.Length; i++)
            {
                sb.Append(this.EmpIDs[i].ToString());
                if (i == this.EmpIDs.Length - 1)
                {
                    sb.Append(")");
                }
                else
                {
                    sb.Append(",");
                }
            }
            return sb.ToString();

		}

		/// <summary>
		/// Copies the filter. The arrays, the expression and the etype list are rebuilt, with each
		/// EtypeData carrying only ID and Name; Scope is shared by reference; Time is rebuilt from
		/// its dates and stays null when the source has none. When DeptID is nonzero, the copy
		/// keeps the empty list set by the parameterless constructor.
		/// </summary>
		public RuntimeInfo Clone()
		{
			RuntimeInfo r = new RuntimeInfo();
			r.SecID = this.SecID;
			if (this.AddtionalCondition != null)
			{
				r.AddtionalCondition = new Expression(this.AddtionalCondition.Exp);
			}
			else
				r.AddtionalCondition=null;
			r.DeptID = this.DeptID;
			if (r.DeptID == 0)
			{
				if(this.DeptIDs.Length>0 )
				{
					r.DeptIDs = new int[DeptIDs.Length];
					for(int i=0;i<DeptIDs.Length;i++)
					{
						r.DeptIDs[i]=DeptIDs[i];
					}
				}
				else
					r.DeptIDs = new int[0];
			}

			if (this.EC != null)
			{
				r.EC = new EtypeCollection();
				foreach (EtypeData et in this.EC)
				{
					EtypeData tmp = new EtypeData();
					tmp.ID = et.ID;
					tmp.Name = et.Name;
					r.EC.Add(tmp);
				}
			}
			else
				r.EC = null;
			r.EmpID = this.EmpID;
			if(this.EmpIDs!=null)
			{
				r.EmpIDs = new int[EmpIDs.Length];
				for (int i = 0; i < EmpIDs.Length; i++)
				{
					r.EmpIDs[i]=EmpIDs[i];
				}
			}
			else
				r.EmpIDs=null;
			r.EmpNameLike = this.EmpNameLike;
			r.Scope = this.Scope;
			if (this.Time != null)
			{
				// A raw time scope is recreated as RawVersionTimeScope, which is built without a
				// view point, so the kind of time scope survives the copy.
				if(Time.IsRaw())
				{
					r.Time = new RawVersionTimeScope(this.Time.FromDate,this.Time.ToDate);
				}
				else
					r.Time = new TimeScope(this.Time.FromDate,this.Time.ToDate,this.Time.ViewPoint);
			}

			return r;
		
		}

        /// <summary>
        /// Returns true when at least one EmployeeFix row matches the filter; only the first row is
        /// read, so the query omits distinct.
        /// </summary>
        public bool IsNotNull(Context context)
        {
            bool bResult = false;
            string sql = QuickIDsSQL(DataTable.EmployeeFix, context, false);
            context.ExecuteReader(sql);
            if (context.Reader.Read())
            {
                bResult = true;
            }
            context.Reader.Close();
            return bResult;

        }

        /// <summary>
        /// Returns one int array per result row, holding the values of table.KeyFields in order.
        /// Each value is cast with (int), so a key column that does not come back as Int32 throws
        /// InvalidCastException. The empty `type` array is used only to make ToArray produce an
        /// int[][].
        /// </summary>
        public int[][] QuickIDs(DataTable table, Context context)
        {
            ArrayList All = new ArrayList();
            string sql = QuickIDsSQL(table, context, true);

            context.ExecuteReader(sql);
            int[] type = new int[table.KeyFields.Length];
            while (context.Reader.Read())
            {
                object[] values = new object[table.KeyFields.Length];
                context.Reader.GetValues(values);
                int[] key = new int[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    key[i] = (int)values[i];
                }
                All.Add(key);
            }
            context.Reader.Close();
            return (int[][])All.ToArray(type.GetType());
        }

        /// <summary>
        /// Takes Clause without time, adds the target table and every table whose fields that
        /// clause uses, and selects the target's key fields qualified by its table name. The where
        /// part ANDs the clause with the join conditions between those tables and the time and
        /// version conditions for each of them; AttachFieldPrefix is then applied to the whole
        /// statement.
        /// </summary>
        public string QuickIDsSQL(DataTable table, Context context, bool hasDistinct)
        {
            string clause = Clause(context);

            StringBuilder builder = new StringBuilder();
            TableClause tc = new TableClause();
            tc.AddTable(table);
            tc.AddTable(FieldFilter.RelatedFields(clause));
            if (hasDistinct)
            {
                builder.Append("select distinct ");
            }
            else
            {
                builder.Append("select ");
            }

            for (int i = 0; i < table.KeyFields.Length; i++)
            {
                if (i > 0) builder.Append(',');
                builder.Append(table.TableName);
                builder.Append('.');
                builder.Append(table.KeyFields[i].FieldName);
            }

            builder.Append(" from ");
            builder.Append(tc.FromTableString());
            WhereBuilder wb = new WhereBuilder();
            wb.AddAnd(clause.Trim());
            wb.AddAnd(tc.BuildRelationSql());
            wb.AddAnd(tc.BuildTimeSql(this.Time, context));
            wb.AddAnd(tc.BuildVersionSql(this.Time, context));
            builder.Append(wb.EndString());
            string result = tc.AttachFieldPrefix(builder.ToString());

            return result;
        }

		/// <summary>
		/// Writes "key=value" items joined by "&amp;&amp;&amp;" in the form FromString reads.
		/// DeptIDs, EmpIDs and EC are written as comma lists, and a condition of "" or "1 = 1" is
		/// left out.
		/// </summary>
		public override string ToString()
		{
			StringBuilder SB=new StringBuilder();
			if(this.DeptID!=0)
			{
				SB.Append("DeptID=");
				SB.Append(this.DeptID);
			}
			else
			{
				if(this.DeptIDs.Length>0)
				{
					if(SB.Length!=0)
						SB.Append("&&&");
					SB.Append("DeptIDs=");
					for(int i=0;i<this.DeptIDs.Length;i++)
					{
						SB.Append(this.DeptIDs[i].ToString());
						if(i<this.DeptIDs.Length-1)
							SB.Append(",");
					}
				}
			}
			if(this.AddtionalCondition!=null && this.AddtionalCondition.Exp!="" && this.AddtionalCondition.Exp != "1 = 1")
			{
				if(SB.Length!=0)
					SB.Append("&&&");
				SB.Append("Condition=");
				SB.Append(this.AddtionalCondition.Exp);
			}
			if(this.EC!=null && this.EC.Count!=0)
			{
				if(SB.Length!=0)
					SB.Append("&&&");
				SB.Append("EC=");
				SB.Append(this.EC.ToString());
			}
			if(this.EmpID!=0)
			{
				if(SB.Length!=0)
					SB.Append("&&&");
				SB.Append("EmpID=");
				SB.Append(this.EmpID);
			}
			if(this.EmpID!=0)
			{
				if(SB.Length!=0)
					SB.Append("&&&");
				SB.Append("EmpID=");
				SB.Append(this.EmpID);
			}
			if(this.EmpIDs!=null && this.EmpIDs.Length>0)
			{
				if(SB.Length!=0)
					SB.Append("&&&");
				SB.Append("EmpIDs=");
				for(int i=0;i<this.EmpIDs.Length;i++)
				{
					SB.Append(this.EmpIDs[i].ToString());
					if(i<this.EmpIDs.Length-1)
						SB.Append(",");
				}
			}
			if(this.Scope!=null)
			{
				if(SB.Length!=0)
					SB.Append("&&&");
				SB.Append("Scope=");
				SB.Append(this.Scope.ID);
			}
			if(this.SecID!=0)
			{
				if(SB.Length!=0)
					SB.Append("&&&");
				SB.Append("SecID=");
				SB.Append(this.SecID);
			}
			// Dates are written as 8-digit yyyyMMdd blocks with no separator: 16 digits for a raw
			// time scope, 24 when the view point is included.
			if(this.Time!=null)
			{
				if(SB.Length!=0)
					SB.Append("&&&");
				SB.Append("Time=");
				SB.Append(DateFormat.Format(this.Time.FromDate, "yyyyMMdd"));
				SB.Append(DateFormat.Format(this.Time.ToDate, "yyyyMMdd"));
				if(!this.Time.IsRaw())
					SB.Append(DateFormat.Format(this.Time.ViewPoint, "yyyyMMdd"));
			}
			return SB.ToString();
		}

		/// <summary>
		/// Reads the ToString form back; an empty input changes nothing. Each item is split at its
		/// first "=", so an item without "=" throws ArgumentOutOfRangeException. Unknown keys are
		/// skipped, and a later item overwrites an earlier one.
		/// </summary>
		public void FromString(string input)
		{
			if(input == "")
				return;

			string[] items = Regex.Split(input,"&&&");
			string[] item = new string[2];
			for(int i=0;i<items.Length;i++)
			{
				int temp = items[i].IndexOf("=");
				item[0] = items[i].Substring(0,temp);
				item[1] = items[i].Substring(temp+1);
				if(item[0] == "DeptID")
				{
					this.DeptID = int.Parse(item[1]);
				}
				else if(item[0] == "DeptIDs")
				{
					// Entries that are not integers become 0, so the list keeps its length.
					string[] deptIDs = item[1].Split(",".ToCharArray());
					this.DeptIDs = new int[deptIDs.Length];
					for(int j=0;j<deptIDs.Length;j++)
					{
						if (PowerTools.IsInteger(deptIDs[j])) 
						{
							this.DeptIDs[j]=int.Parse(deptIDs[j]);
						}
						else
							this.DeptIDs[j]=0;
					}
				}
				else if(item[0] == "Condition")
				{
                    this.AddtionalCondition = new Expression(item[1]);
				}
				else if(item[0] == "EC")
				{
					// Unlike the ID lists, entries that are not integers are dropped here, and
					// each ID is resolved to its full EtypeData.
					this.EC = new EtypeCollection();

					string[] tstypes = item[1].Split(",".ToCharArray());
					for(int j=0;j<tstypes.Length;j++)
					{
						if(PowerTools.IsInteger(tstypes[j]))
						{
							EtypeData etypedata = EtypeHelper.GetEtypeData(int.Parse(tstypes[j]));
							this.EC.Add(etypedata);
						}
					}
				}
				else if(item[0] == "EmpID")
				{
					if(PowerTools.IsInteger(item[1]))
					{
						this.EmpID = int.Parse(item[1]);
					}
				}
				else if(item[0] == "EmpIDs")
				{
					string[] empIDs = item[1].Split(",".ToCharArray());
					this.EmpIDs = new int[empIDs.Length];
					for(int j=0;j<empIDs.Length;j++)
					{
						if (PowerTools.IsInteger(empIDs[j])) 
						{
							this.EmpIDs[j]=int.Parse(empIDs[j]);
						}
						else
							this.EmpIDs[j] = 0;
					}
				}
				else if(item[0] == "Scope")
				{
                    // FromString receives no Context, so it opens a SystemContext only for the
                    // scope lookup and closes it afterwards; a Scope value that is not an integer
                    // leaves Scope unchanged.
                    SystemContext systemContext = new SystemContext(null);
					if(PowerTools.IsInteger(item[1]))
					{
						this.Scope = ScopeDataAccess.SearchByID(int.Parse(item[1]), systemContext);
					}
					systemContext.Close();
				}
				else if(item[0] == "SecID")
				{
					this.SecID = int.Parse(item[1]);
				}
				else if(item[0] == "Time")
				{
					// The first 8 characters are the from date and the next 8 the to date. Only a
					// longer value carries a view point and becomes a TimeScope; a 16-character
					// value becomes RawVersionTimeScope, matching what ToString writes for raw
					// scopes.
					DateTime fromdate = DateFormat.Format(item[1].Substring(0,8), "yyyyMMdd");
					DateTime todate = DateFormat.Format(item[1].Substring(8,8), "yyyyMMdd");
					if(item[1].Length>16)
					{
						DateTime viewpoint = DateFormat.Format(item[1].Substring(16,8), "yyyyMMdd");
						this.Time = new TimeScope(fromdate,todate,viewpoint);
					}
					else
						this.Time = new RawVersionTimeScope(fromdate,todate);
				}
			}
		}

		/// <summary>
		/// Writes the filter as the request keys GenerateFromNVC reads. Dates keep only year and
		/// month, scope 1 is left out, deptid takes precedence over deptids, secid appears only
		/// with deptid, and EmpIDs takes precedence over EmpID under the single key "empid".
		/// </summary>
		public NameValueCollection ToNameValueCollection(Context context)
		{
			NameValueCollection result = new NameValueCollection();

			if(this.Time!=null)
			{
				result.Add("fromdate",DateFormat.Format(this.Time.FromDate, "yyyyMM"));
				result.Add("todate",DateFormat.Format(this.Time.ToDate, "yyyyMM"));
				result.Add("viewpoint", DateFormat.Format(this.Time.ViewPoint, "yyyyMM"));
			}
			if(this.Scope!=null && this.Scope.ID!=1)
			{
				result.Add("scope",this.Scope.ID.ToString());
			}
			if(this.DeptID!=0)
			{
				result.Add("deptid", this.DeptID.ToString());
			}
			else
			{
				string strdb = "";
				for(int i = 0; i < this.DeptIDs.Length; i++)
				{
					if(i>0) strdb += ",";
					strdb += this.DeptIDs[i];
				}
				if (strdb != "")
				{
					result.Add("deptids", strdb);
				}
            }
            
            if(this.DeptID!=0 && this.SecID!=0)
            {
                result.Add("secid", this.SecID.ToString());
            }
			if(this.EmpIDs!=null && this.EmpIDs.Length>0)
			{
				string strdb = "";
				for(int i = 0; i < this.EmpIDs.Length; i++)
				{
					if(i>0) strdb += ",";
					strdb += this.EmpIDs[i];
				}
				result.Add("empid", strdb);
			}
			else if(this.EmpID!=0)
			{
				result.Add("empid", this.EmpID.ToString());
			}
			if(this.EC!=null && this.EC.Count > 0)
			{
				string strdb="";
				for (int i=0;i<this.EC.Count;i++)
				{
					if(i>0) strdb += ",";
					strdb += this.EC[i].ID;
				}
				result.Add("etypeid", strdb);
			}
			return result;
		}

		/// <summary>
		/// Applies request parameters; keys are matched case-insensitively and null keys are
		/// skipped. canNillTime becomes true when Time had to be created or a key changed the
		/// filter, and only then is EC narrowed by an Etype query built from the whole filter; the
		/// same flag is returned.
		/// </summary>
		public bool GenerateFromNVC(NameValueCollection NVC, Context context)
		{
			bool canNillTime = false;
			if (this.Time == null)
			{
				this.Time = new TimeScope(context);
				canNillTime = true;
			}
			foreach(string key in NVC.AllKeys)
			{
				if(key==null)
					continue;
				string value = NVC[key];
				switch(key.ToLower())
				{
					case "fromdate":
						// Dates arrive as yyyyMM. A todate month is moved to its last day so the
						// whole month is included, while fromdate and viewpoint keep whatever day
						// DateFormat gives for the month.
						this.Time.FromDate = DateFormat.Format(value, "yyyyMM");
						canNillTime = true;
						break;
					case "todate":
						this.Time.ToDate = PowerTools.LastDayOfMonth(DateFormat.Format(value, "yyyyMM"));
						canNillTime = true;
						break;
					case "viewpoint":
						this.Time.ViewPoint = DateFormat.Format(value, "yyyyMM");
						canNillTime = true;
						break;
					case "scope":
						// A scope that is not an integer becomes 1, the unrestricted scope.
						if(!PowerTools.IsInteger(value))
							value = "1";
						this.Scope = ScopeDataAccess.SearchByID(int.Parse(value), context);
						canNillTime = true;
						break;
					case "deptid":
						// A deptid that is not an integer is ignored but still counts as a change
						// and triggers the etype narrowing.
						if(PowerTools.IsInteger(value))
						{
							this.DeptID = int.Parse(value);
						}
						canNillTime = true;
						break;
					case "deptids":
						// The list is ignored when the request also sets DeptID by a "deptid" key;
						// a DeptID from the logon default gives way to it.
						if(!PowerTools.IsInteger(NVC["deptid"]))
						{
							// Entries that are not integers are dropped, and the setter sets
							// DeptID when exactly one entry is left.
							string[] deptIDs = value.Split(',');
							ArrayList al = new ArrayList();
							for(int i=0;i<deptIDs.Length;i++)
							{
                                if (PowerTools.IsInteger(deptIDs[i]))
                                {
                                    al.Add(int.Parse(deptIDs[i]));
                                }
							}

							this.DeptIDs = (int[])al.ToArray(typeof(int));

							canNillTime = true;
						}
						break;
					case "empid":
						// Accepts one ID or a comma list and always stores the result in EmpIDs,
						// leaving EmpID unchanged; entries that are not integers are dropped, and
						// if none remain the key is ignored entirely.
						string[] tempStr = value.Trim().Split(",".ToCharArray());
						ArrayList empIDs = new ArrayList();
						for(int i=0;i<tempStr.Length;i++)
						{
							if(PowerTools.IsInteger(tempStr[i]))
							{
								empIDs.Add(int.Parse(tempStr[i]));
							}
						}
						if (empIDs.Count <= 0)
							break;

						this.EmpIDs = (int[])empIDs.ToArray(System.Type.GetType("System.Int32"));

						canNillTime = true;
						break;
					case "etypeid":
						// A blank value is ignored. Otherwise EC is replaced by etypes built from
						// the bare IDs, and if no entry is an integer EC ends up empty, so Clause
						// returns "1=2".
						tempStr = value.Trim().Split(",".ToCharArray());
						if (value.Trim().Length>0 && tempStr.Length>0)
						{
							this.EC= new EtypeCollection();

							for (int i=0;i<tempStr.Length;i++)
							{
								if(PowerTools.IsInteger(tempStr[i]))
								{
									this.EC.Add(new EtypeData(int.Parse(tempStr[i])));
								}
							}
							canNillTime = true;
						}
						break;
					case "secid":
						if(PowerTools.IsInteger(value))
						{
							this.SecID = int.Parse(value);
						}
						canNillTime = true;
						break;
					default:
						break;
				}
			}

			if (canNillTime)
			{
				//根据条件产生ETYPE集
				EtypeCollection EC = new EtypeCollection();

				// Runs the filter as it now stands, including the current EC, against the Etype
				// table; the first key column of each row is taken as the etype ID, and IDs that
				// GetEtypeData cannot resolve are skipped.
				int[][] resultIDs = QuickIDs(DataTable.Etype, context);

				foreach (int[] ids in resultIDs)
				{
					EtypeData dp = EtypeHelper.GetEtypeData(ids[0]);
					if (dp != null)
					{
						EC.Add(dp);
					}
				}

				// The local EC shadows the field here: this.EC is the filter's set, which is
				// combined with the queried set through And.
				this.EC = this.EC.And(EC);

			}

			return canNillTime;
		}
	}
}
