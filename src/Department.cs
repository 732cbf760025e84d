/*
 * Department data for a period and the selection logic built on it. DeptFixDS loads department
 * rows for a time scope and caches each loaded set in a static table keyed by period text and
 * connection string. DepartmentEnum turns an ID into a name through that cache. DeptTree builds a
 * parent and child tree from a copy of the cached table. DeptSelection keeps an ordered list of
 * styled items (+, -, *, /), reads and writes them as comma-separated text, and walks the tree to
 * work out which department IDs are selected.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;

using Salary.Common;
using Salary.Common.Time;
using Fetch.Common;
using Fetch.DatabaseAccess; 
using Salary.Common.Field;
using Salary.DataConfig.Field;

using Salary.Common.Context;
using Salary.Common.Enum;
using DataTable=Salary.Common.Field.DataTable;

namespace Salary.DataAccess
{

	/// <summary>
	/// 部门枚举
	/// </summary>
	[Serializable]
	public class DepartmentEnum:Salary.Common.Enum.Enum
	{
		Context context;
		TimeScope time;
		public DepartmentEnum(TimeScope _time,Context _context)
		{
			time=_time;
			context=_context;
		}


		/// <summary>
		/// The ID is always -1, and assigning it has no effect.
		/// </summary>
		public override int ID {
			get {
				int ret=-1;
				return ret;
			}
			set {
			}
		}
	

		/// <summary>
		/// A key that is not an integer gives an empty name; an integer key is looked up in the
		/// cached dataset for this enum's time scope.
		/// </summary>
		public override string GetByKey(string id)
		{
			if(Fetch.Common.PowerTools.IsInteger(id))
			{
				DeptFixDS ds=DeptFixDS.GenerateDeptFixDS(time,context);
				string desc=ds.GetNameByID(int.Parse(id));
				return desc;
			}
			else
				return "";
		}
	}
	/// <summary>
	/// 部门表
	/// </summary>
	public class DeptFixDS:DataSet
	{
		/// <summary>
		/// Static, so one field list is shared by every DeptFixDS; extra department fields added by
		/// a constructor stay in it and are selected by every later load.
		/// </summary>
		static DataFieldCollection _Fields=null;
		protected static DataFieldCollection Fields
		{
			get{
				if(_Fields==null)
				{
					_Fields=new DataFieldCollection();
					_Fields.AddRange(DataTable.DepartmentFix.FixFields);
				}
				return _Fields;
			}
		}


		public static string FLD_ID=DataField.DeptID.FieldName;
		public static string FLD_SUPER=DataField.SuperDepartment.FieldName;
		/// <summary>
		/// Ordering uses the same column as the ID.
		/// </summary>
		public static string FLD_ORDER=DataField.DeptID.FieldName;
		public static string FLD_NAME=DataField.DeptName.FieldName;	
		

		/// <summary>
		/// Static cache of loaded datasets, shared by all callers and kept until ResetCache removes
		/// an entry.
		/// </summary>
		static Hashtable ht=new Hashtable();
		private static string CacheKey(TimeScope time,Context context)
		{
			// A null scope becomes the context's default scope, so null and that default map to
			// the same key.
			if(time==null)
				time=new TimeScope(context);
			string key=time.ToStringInHZ(context)+context.db.DbConnectString;
			return key;
		}
		public static void ResetCache(TimeScope time,Context context)
		{
			if(ht.Contains(CacheKey(time,context)))
				ht.Remove(CacheKey(time,context));
		}

		/// <summary>
		/// Returns whatever dataset is cached for the key, whatever columns it has; only a miss
		/// runs a query.
		/// </summary>
		public static DeptFixDS GenerateDeptFixDS(TimeScope time,Context context)
		{
			
			if(time==null)
				time=new TimeScope(context);
			if(ht.Contains(CacheKey(time,context)))
				return (DeptFixDS)ht[CacheKey(time,context)];

			else
			{
				DeptFixDS ds=new DeptFixDS(time,context);
				ht.Add(CacheKey(time,context),ds);
				return ds;
			}
		}
		/// <summary>
		/// Only a field from the department table counts. Any other field leaves the collection
		/// empty, so an existing cached set is always returned.
		/// </summary>
		public static DeptFixDS GenerateDeptFixDS(TimeScope time,Context context,DataField addtionalField)
		{
			DataFieldCollection addfields=new DataFieldCollection();
			if(addtionalField.Table==DataTable.DepartmentFix)
				addfields.Add(addtionalField);
			if(time==null)
				time=new TimeScope(context);
			if(ht.Contains(CacheKey(time,context)))
			{
				DeptFixDS tmpds=(DeptFixDS)ht[CacheKey(time,context)];
				// When the cached set lacks a requested column, a new set is loaded and replaces
				// the cache entry.
				if(tmpds.ContainsFields(addfields))
					return tmpds;
			}
			DeptFixDS ds=new DeptFixDS(time,context,addfields);
			ht[CacheKey(time,context)]=ds;
			return ds;

		}

		public static DeptFixDS GenerateDeptFixDS(TimeScope time,Context context,DataFieldCollection addtionalFields)
		{

			if(time==null)
				time=new TimeScope(context);
			if(ht.Contains(CacheKey(time,context)))
			{
				DeptFixDS tmpds=(DeptFixDS)ht[CacheKey(time,context)];
				if(tmpds.ContainsFields(addtionalFields))
					return tmpds;
			}
			DeptFixDS ds=new DeptFixDS(time,context,addtionalFields);
			ht[CacheKey(time,context)]=ds;
			return ds;
		}
	


		public static DeptFixDS GenerateDeptFixDS(Context context)
		{
			DeptFixDS ds=GenerateDeptFixDS(null,context);
			return ds;
		}


			
		private DeptFixDS(TimeScope time,Context context)
		{
			Init(time,context);
		}
		/// <summary>
		/// The extra fields are added to the shared static list before loading, so this query and
		/// all later ones select them.
		/// </summary>
		private DeptFixDS(TimeScope time,Context context,DataFieldCollection addtionalFields)
		{
			for(int i=0;i<addtionalFields.Count;i++)
			{
				if(addtionalFields[i].Table==DataTable.DepartmentFix && !Fields.Contains(addtionalFields[i]))
					Fields.Add(addtionalFields[i]);
			}
			Init(time,context);
		}

		/// <summary>
		/// Builds a query of the form "Select &lt;all fields&gt; From &lt;department table&gt;
		/// Where &lt;time condition&gt; and &lt;version condition&gt;" and fills it into a table
		/// named after the department table.
		/// </summary>
		private void Init(TimeScope time,Context context)
		{
			StringBuilder strBuilder=new StringBuilder("Select ");
			DataFieldCollection lst=Fields;
			int i;
			for(i=0;i<lst.Count;i++)
			{
				strBuilder.Append(lst[i].FieldName);
				if(i<lst.Count-1)
					strBuilder.Append(",");
			}
			strBuilder.Append(" From ");
			strBuilder.Append(DataTable.DepartmentFix.TableName);
			strBuilder.Append(" Where ");
			if(time==null)
				time=new TimeScope(context);
			strBuilder.Append(time.TableTimeString(DataTable.DepartmentFix.TableName,context));
			strBuilder.Append(" and ");
			strBuilder.Append(time.TableVersionString(DataTable.DepartmentFix.TableName,context));
			IDbCommand cmd=context.GetCommand();
			cmd.CommandText=strBuilder.ToString();
			context.db.Fill(cmd,this,DataTable.DepartmentFix.TableName);		
		}
		/// <summary>
		/// Checks column names in the first table only; an empty collection returns true.
		/// </summary>
		private bool ContainsFields(DataFieldCollection addtionalFields)
		{
			for(int i=0;i<addtionalFields.Count;i++)
				if(!Tables[0].Columns.Contains(addtionalFields[i].FieldName))
					return false;
			return true;
		}

		public string GetNameByID(int id)
		{
			DataRow[] rows=Tables[0].Select(FLD_ID+"="+id);
			if(rows.Length==0)
				return "";
			return (string)rows[0][FLD_NAME];
		}
		public int GetIDByName(string name)
		{
			// The name is trimmed and single quotes are doubled for the filter expression; no
			// match gives 0.
			DataRow[] rows=Tables[0].Select(FLD_NAME+"= '"+name.Trim().Replace("'","''")+"'");
			if(rows.Length==0)
				return 0;
			return (int)rows[0][FLD_ID];
		}
		/// <summary>
		/// Throws when the field is not in the loaded list. A string value is quoted, and a null
		/// string becomes an empty quoted literal. A date is parsed and written as yyyy-MM-dd.
		/// Other types go into the filter as given. The first matching row is returned, or null.
		/// </summary>
		private DataRow GetDataRowBySpecial(string fldName,string value)
		{
			DataField fld=new DataField(fldName,"");
			DataFieldCollection fieldAry=Fields;
			if(!fieldAry.Contains(fld))
				throw new System.Exception("没有指定的项目");
			string v=value;
			if(fld.DataType==SupportedType.String && v!=null)
				v="'"+v.Replace("'","''")+"'";
			else if(fld.DataType==SupportedType.String)
				v="'"+v+"'";
			if(fld.DataType==SupportedType.DateTime)
			{
				System.DateTime date=(System.DateTime)fld.DataType.FromString(value);
				v="'"+DateFormat.Format(date,"yyyy-MM-dd")+"'";
			}

			DataRow[] rows=Tables[0].Select(fldName+"="+v);
			if(rows.Length==0)
				return null;
			return rows[0];
		}
		public int GetIDBySpecial(string fldName,string value)
		{
			DataRow row=GetDataRowBySpecial(fldName,value);
			if(row!=null)
				return (int)row[FLD_ID];
			else
				return 0;
		}
		public string GetNameBySpecial(string fldName,string value)
		{
			DataRow row=GetDataRowBySpecial(fldName,value);
			if(row!=null) 
				return (string)row[FLD_NAME];
			else
				return "";
		}		
	}	

	/// <summary>
	/// 部门选择的帮助类。
	/// 功能：用于实现高级查询的部门选择的数据操作。
	/// </summary>
	[Serializable]
	public class DeptSelection
	{
		/// <summary>
		/// 构造函数
		/// </summary>
		public DeptSelection(Context _context)
		{
			this.List=new ArrayList();
			this._AllDepts=new int[0];
			context=_context;
			tree=new DeptTree(context);
		}

		private Context context;

		int[] _AllDepts=new int[0];		

		private ArrayList List;

		/// <summary>
		/// 包含关系常数
		/// 0－包含本部门不含子部门；1－包含本部门含子部门；2－不含本部门含子部门；
		/// 3－不含本部门不含子部门（通过包含父部门得到）；
		/// 4－不含本部门不含子部门（没有通过包含父部门得到）；
		/// 5－不含本部门不含子部门（明确不含）
		/// </summary>	
		public int ContainDept(int id)
		{
			for(int i=0;i<List.Count;i++)
			{
				DeptSelectItem item=(DeptSelectItem)List[i];
				if(((DeptSelectItem)List[i]).ID==id)
				{
					if(item.Style=="+")
						return 0;
					if(item.Style=="-")
						return 2;
					if(item.Style=="*")
						return 1;
					if(item.Style=="/")
						return 5;
				}
			}
			for(int j=0;j<AllDepts.Length;j++)
			{
				if(_AllDepts[j]==id)
					return 3;
			}
			return 4;

		}
		DeptTree tree=null;

		bool _NeedReCalc=true;


		/// <summary>
		/// 向选择器中添加部门
		/// </summary>
		public void AddDept(DeptSelectItem dsi)
		{
			// An item with the same ID replaces the old one in its place. Otherwise the new item
			// is inserted before the first listed item that HasChild finds under its node. Order
			// matters because AllDepts applies items in list order.
			DbTreeNode node=(DbTreeNode)tree.HasChild (dsi.ID.ToString());
			int firstSonIndex=-1;
			for(int i=0;i<List.Count;i++)
			{
				DeptSelectItem _dsi=(DeptSelectItem)List[i];
				if(dsi.ID==_dsi.ID)
				{
					List[i]=dsi;
					_NeedReCalc=true;
					return;
				}
				if(firstSonIndex==-1 && node.HasChild (_dsi.ID.ToString()) !=null ) //得到List中的第一个子结点的索引
					firstSonIndex=i;

			}
			if(firstSonIndex==-1)//如果没有，则直接添加
				List.Add(dsi);
			else
				List.Insert (firstSonIndex,dsi);//否则添加到子结点的前面
			_NeedReCalc=true;
		}
		/// <summary>
		/// 从选择器中删除某部门的所有子部门
		/// </summary>
		public void RemoveSons(DeptSelectItem dsi)
		{
			// Walks the list backwards, removing items found under the node, and stops once the
			// department's own entry is removed; items before that entry are not checked.
			DbTreeNode node=(DbTreeNode)tree.HasChild (dsi.ID.ToString());
			for(int i=List.Count-1;i>=0;i--)
			{
				DeptSelectItem _dsi=(DeptSelectItem)List[i];
				if(_dsi.ID==dsi.ID)
				{
					List.RemoveAt(i);
					break;
				}

				if(node.HasChild (_dsi.ID.ToString()) !=null )
					List.RemoveAt(i);

			}
		}

		/// <summary>
		/// 从选择器中删除单个部门
		/// </summary>
		public void RemoveDept(DeptSelectItem dsi)
		{
			// Only the first item with a matching ID is removed.
			for(int i=0;i<List.Count;i++)
			{
				DeptSelectItem _dsi=(DeptSelectItem)List[i];
				if(_dsi.ID==dsi.ID)
				{
					List.RemoveAt(i);
					_NeedReCalc=true;
					break;
				}
			}
		}
		
		/// <summary>
		/// 从某树形结构列表中，删除与指定deptID相关的子部门
		/// </summary>
		public void RemoveSons(ArrayList al,int id)
		{
			DbTreeNode node=(DbTreeNode)tree.HasChild(id.ToString());
			RemoveSons(al,node);
		}

		/// <summary>
		/// 化为字符串。
		/// </summary>
		public override string ToString()
		{
			// For example, items (+, 3) and (*, 7) give "+3,*7", which FromString reads back to
			// the same list.
			string ret="";
			for(int i=0;i<List.Count;i++)
			{
				if(i>0)
					ret+=",";
				DeptSelectItem _dsi=(DeptSelectItem)List[i];
				ret+=_dsi.Style+_dsi.ID;

			}
			return ret;
		}
		/// <summary>
		/// 在结构树中，删除某结点的所有子结点
		/// </summary>
		private void RemoveSons(ArrayList al,DbTreeNode node)
		{
			// Depth-first; every copy of each subdepartment ID is removed.
			if(node.Branch!=null)
			{
				for(int i=0;i<node.Branch.Count;i++)
				{
					object sonId=node.Branch[i].valObject["dept_id"];
					for(int j=al.Count-1;j>=0;j--)
					{
						if(object.Equals(al[j],sonId))
						{

							al.RemoveAt(j);
						}
					}
					RemoveSons(al,node.Branch[i]);
				}
			}
		}
		
		/// <summary>
		/// 返回与给出结点的相关部门ID
		/// </summary>
		public ArrayList AddSons(int id)
		{
			ArrayList al=new ArrayList();
			this.AddSons(al,id);
			return al;
		}
		/// <summary>
		/// Walks down from the tree node for the ID, adding each descendant's dept_id before that
		/// descendant's own children.
		/// </summary>
		private void AddSons(ArrayList ec,int id)
		{
			DbTreeNode node=(DbTreeNode)tree.HasChild ( id.ToString());
			AddSons(ec,node);
		}
		private static void AddSons(ArrayList ec,DbTreeNode node)
		{
			if(node.Branch!=null)
			{
				for(int i=0;i<node.Branch.Count;i++)
				{
					ec.Add(node.Branch[i].valObject["dept_id"]);
					AddSons(ec,node.Branch[i]);
				}
			}
		}
		/// <summary>
		/// 获得所有选中的部门ID。
		/// </summary>
		public int[] AllDepts 
		{
			// Applies the list items in order. + adds a positive ID, and * also adds all of its
			// descendants. - removes every copy of the ID, and / also removes the ID's
			// descendants. For example, "*1,-4" with 4 under 1 selects 1 and all its descendants
			// except 4, while the children of 4 stay selected.
			get{
				if(!_NeedReCalc)
					return _AllDepts;
				ArrayList al=new ArrayList ();
				for(int i=0;i<List.Count;i++)
				{
					DeptSelectItem dsi=(DeptSelectItem)List[i];
					switch(dsi.Style)
					{
						case "+":
							
							// Checking for a positive ID keeps the root row 0 out, so "*0" selects
							// the departments under the root without 0 itself.
							if(dsi.ID>0)
								al.Add(dsi.ID);
							break;
						case "*":
							if(dsi.ID>0)
								al.Add(dsi.ID);
							AddSons(al,dsi.ID);
							break;
						case "-":
							// Removing walks backwards, so every copy of the ID goes.
							for(int j=al.Count-1;j>=0;j--)
							{
								if((int)al[j]==dsi.ID)
								{
									al.RemoveAt(j);
							
								}
							}
							break;
						case "/":
							for(int j=al.Count-1;j>=0;j--)
							{
								if((int)al[j]==dsi.ID)
								{
									al.RemoveAt(j);
									
								}
							}
							RemoveSons(al,dsi.ID);
							break;
						default:break;
					}
				}
				// Overlapping + and * items can leave the same ID in the result more than once.
				_AllDepts=(int[])al.ToArray(typeof(Int32));
				return _AllDepts;
			}
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		public DeptSelection(string ValueStr,Context _context)
		{
			this.List=new ArrayList ();
			this._AllDepts=new int[0];
			context=_context;
			tree=new DeptTree(context);
			FromString(ValueStr);
		}
		/// <summary>
		/// 把字符串反序列化为DeptSelection对象
		/// </summary>
		public bool FromString(string str)
		{
			// Parts are split on commas, and empty parts are dropped. A part that starts with a
			// digit gets a + prefix, so "12" becomes "+12". The first character is then the style
			// and the rest must be an integer. Style rejects unknown characters and keeps "*", so
			// "x5" becomes "*5".
			List.Clear();
			if(str=="" || str==null)return true;
			string[] tmpstr=str.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries);
			for(int i=0;i<tmpstr.Length;i++)
			{
				if(PowerTools.IsInteger(tmpstr[i]) && PowerTools.IsInteger(tmpstr[i].Substring(0,1)))
					tmpstr[i]="+"+tmpstr[i];
				if(PowerTools.IsInteger(tmpstr[i].Substring(1)))
				{
					DeptSelectItem dsi=new DeptSelectItem(int.Parse(tmpstr[i].Substring(1)),tmpstr[i].Substring(0,1));
					List.Add(dsi);
				}
			}
			return true;
		}
	}
	/// <summary>
	/// 部门序列表的项目
	/// </summary>
	public class DeptSelectItem
	{
		private int id;
		/// <summary>
		/// A style other than +, -, * or / given to the setter is ignored, so the item keeps * or
		/// its last valid style.
		/// </summary>
		private string _Style="*";
		/// <summary>
		/// 构造函数
		/// </summary>
		public DeptSelectItem(int _id,string style)
		{
			id=_id;
			Style=style;
		}
		/// <summary>
		/// 部门序列表项目类型
		/// </summary>
		public string Style
		{
			get{
				return _Style;
			}
			set{
				if(value=="+" || value=="-" || value=="*" || value=="/")
					_Style=value;
			}
		}

		/// <summary>
		/// 部门ID
		/// </summary>
		public int ID
		{
			get{
				return id;
			}
			set
			{
				id=value;
			}
		}


	}
	/// <summary>
	/// DeptTree 部门树。
	/// </summary>
	public class DeptTree:DbTree
	{
		#region 构造函数
		/// <summary>
		/// 构造函数
		/// </summary>
		public DeptTree(Context context)
		{
			Init(null,context);
		}

		public DeptTree(TimeScope time,Context context)
		{
			Init(time,context);
		}

		private void Init(TimeScope time,Context context)
		{
			DeptFixDS fixDs=DeptFixDS.GenerateDeptFixDS(time,context);
			ParentField=DeptFixDS.FLD_SUPER;
			KeyField=DeptFixDS.FLD_ID;
			SortField="";
			// A root row with ID 0 and parent -1 is added to a copy, so the cached dataset stays
			// as it was loaded.
			Table=fixDs.Tables[0].Copy();
			// A root row with ID 0 is added only if the data has none, so departments whose parent
			// is 0 hang under it.
			if(Table.Select("dept_id=0").Length==0) //加一个总根
			{
				DataRow row=Table.NewRow ();
				row["dept_id"]=0;
				row["dept_name"]="---";
				row["dept_super"]=-1;
				Table.Rows.Add(row);
				row.AcceptChanges ();
			}
			// The root row's parent is -1, so with RootKey -1 it becomes the single top node.
			RootKey=-1;
			GenerateTree();
		}

		/// <summary>
		/// Copies each row whose name contains deptName into an empty table with the same columns
		/// and sets its parent to 0. The matches form one flat level under RootKey 0. An empty
		/// deptName matches every row.
		/// </summary>
		public DeptTree(Context context,string deptName)
		{
			DeptFixDS fixDs=DeptFixDS.GenerateDeptFixDS(null,context);
			DataSet ds=new DataSet();
			ds.Tables.Add(fixDs.Tables[0].Clone());
			for(int i=0;i<fixDs.Tables[0].Rows.Count;i++)
			{
				string dname=(string)fixDs.Tables[0].Rows[i][DeptFixDS.FLD_NAME];
				if(dname.IndexOf(deptName)>=0)
				{
					DataRow row=ds.Tables[0].NewRow();
					row.ItemArray=fixDs.Tables[0].Rows[i].ItemArray;
					row[DeptFixDS.FLD_SUPER]=0;
					ds.Tables[0].Rows.Add(row);
				}
			}
			Table=ds.Tables[0];
			ParentField=DeptFixDS.FLD_SUPER;
			KeyField=DeptFixDS.FLD_ID;
			SortField="";
			RootKey=0;
			GenerateTree();
		}
		#endregion 
	}
}
