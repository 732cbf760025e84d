/*
 * Keeps the extension properties of one employee for one time scope. An ExtProperty is created per
 * extension table name on first request and reused after that. The properties are editable only
 * when the scope's view point equals the current date from TimeController.
 */
using System;
using System.Data;
using System.Collections;
using Salary.Common;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.Common.DataSqlHelper;
using Fetch.Common;
using Salary.DataConfig.Field;
namespace Salary.DataAccess
{
	/// <summary>
	/// ExtProperties 扩展属性。
	/// </summary>
	[Serializable]
	public class ExtProperties 
	{
		
		private int empId;
		private TimeScope time;
		private bool editAble;
		/// <summary>
		/// One ExtProperty per extension table name, filled on demand by GetProperty.
		/// </summary>
		ArrayList extPropertyCollection;
		#region 构造函数并公开属性
		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="emp_id">人员ID</param>
		public ExtProperties(int emp_id,Context context)
		{
			extPropertyCollection=new ArrayList();
			_DS=new DataSet ();
			empId=emp_id;
			time=new TimeScope (context);
			DateTime d=TimeController.CurrentDate (context);
			// Editability is fixed here; assigning Time later does not change it.
			if(time.ViewPoint==d)//如果是当前态的扩展信息,则可以修改
				editAble=true;
			else
				editAble=false;
		}
		/// <summary>
		/// Same editability rule as the other constructor, applied to the given scope instead of
		/// the context's default.
		/// </summary>
		public ExtProperties(int emp_id,TimeScope timeScope,Context context)
		{
			extPropertyCollection=new ArrayList();
			_DS=new DataSet ();
			empId=emp_id;
			time=timeScope;
			DateTime d=TimeController.CurrentDate (context);
			if(time.ViewPoint==d)//如果是当前态的扩展信息,则可以修改
				editAble=true;
			else
				editAble=false;
		}
		/// <summary>
		/// 人员ID
		/// </summary>
		public int EmpId{
			get{
				return empId;
			}
			set{
				empId=value;
			}
		}
		/// <summary>
		/// 查询的期间
		/// </summary>
		public TimeScope Time{
			get{
				return time;
			}
			set{
				time=value;
			}
		}
		/// <summary>
		/// 内部数据源
		/// </summary>
		DataSet _DS;
		/// <summary>
		/// 内部数据源
		/// </summary>
		public DataSet Ds{
			get{return _DS;}
			set{_DS=value;}
		}
		/// <summary>
		/// 扩展属性是否可以编辑
		/// </summary>
		internal bool EditAble
		{
			get{
				return editAble;}
		}

		#endregion

		/// <summary>
		/// 得到扩展属性对象
		/// </summary>
		/// <param name="propName">对象名称（ExtTable中的ETableName）</param>
		/// <returns>扩展属性对象</returns>
		
		public ExtProperty GetProperty(string propName,Context context)
		{
			// A linear search by table name; a miss builds the property from a new ExtTable and
			// caches it for later calls.
			ExtProperty prop=null;
			for(int i=0;i<extPropertyCollection.Count;i++)
			{
				ExtProperty xp=(ExtProperty)extPropertyCollection[i];
				if(xp.ExtTable.TableName == propName)
				{
					prop=xp;
					break;
				}
			}
			if(prop==null)
			{
				ExtTable extTable=new ExtTable (propName,context);
				if(extTable !=null)
				{
					prop=new ExtProperty(this,extTable,context);
					extPropertyCollection.Add(prop);
				}
				else
					return null;
			}
			return prop;
		}
	}
}
