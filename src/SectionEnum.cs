/*
 * Serves section names and ids for a department as an enumeration proxy. SetProxyKey with an
 * integer key loads that department's SecDS, and every lookup then reads from it. The constructor
 * ignores its arguments. The dataset is not serialized, so after deserialization it stays null
 * until SetProxyKey runs again. GetByKey and GetByName check for null, while Count, GetProxyKeys
 * and the integer indexer require a loaded dataset.
 */
namespace Salary.DataAccess
{
	using System;
	using System.Data;
	using Salary.Common.Enum;
	using Salary.Common;
	using Salary.Common.Time;
	using Salary.Common.Context;
	using Fetch.Common;

	/// <summary>
	/// Section 的摘要说明。
	/// </summary>
	[Serializable]
	public class SectionEnum : ProxyEnum
	{
		public SectionEnum(TimeScope _time, Context _context)
		{
		}

		public override int ID
		{
			get
			{
				// The id is fixed at -2, and the setter discards any value.
				return -2;
			}
			set
			{
			}
		}

		int Deptid;
		/// <summary>
		/// the dataset to load all the 
		/// </summary>
		[NonSerialized()]
		SecDS ds = null;

		public override bool SetProxyKey(string key, Context context)
		{
			// A non-integer key leaves any earlier dataset in place, and the method still returns
			// true.
			if (PowerTools.IsInteger(key))
			{
				Deptid = Int32.Parse(key);
				ds = SecDS.GenerateSecDS(Deptid, context);
			}

			return true;
		}

		public override string GetByKey(string id)
		{
			if (PowerTools.IsInteger(id) && ds != null)
			{
				return ds.GetNameByID(Int32.Parse(id));
			}

			// An empty string is returned when the id isn't numeric or nothing is loaded.
			return "";
		}
		
		/// <summary>
		/// 增加代理关系
		/// </summary>
		/// <param name="pk">代理主键</param>
		/// <param name="id">代理的值</param>
		public override void AddProxy(string pk, int id)
		{
		}
		
		public override int Count
		{
			get
			{
				return ds.Tables[0].Rows.Count;
			}
		}

		/// <summary>
		/// 根据名称获得对应的ID
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public override string GetByName(string name)
		{
			if (ds != null)
				return ds.GetIDByName(name).ToString();
			else return "0";
		}

		/// <summary>
		/// 获得枚举项的键值
		/// </summary>
		/// <returns></returns>
		public override NameValueCollection GetProxyKeys()
		{
			NameValueCollection list = new NameValueCollection();
			// Select with no filter returns every row of the first table.
			DataRow[] rows = ds.Tables[0].Select();
			for (int i = 0; i < rows.Length; i++)
			{
				NameValue addobj = new NameValue(rows[i][SecDS.FLD_ID].ToString(), rows[i][SecDS.FLD_NAME].ToString());
				list.Add(addobj);
			}
			return list;
		}



		#region 相关方法

		/// <summary>
		/// 根据索引得到相应数据项
		/// </summary>
		public override EnumItem this[string name]
		{
			get
			{
				// The item's id comes from GetByName, so with no dataset it is "0".
				string id = GetByName(name);
				EnumItem item = new EnumItem(id, name);
				return item;
			}
		}

		/// <summary>
		/// 根据索引得到相应数据项
		/// </summary>
		public override EnumItem this[int index]
		{
			get
			{
				DataRow[] rows = ds.Tables[0].Select();
				// An index past the last row returns null instead of an item.
				if (index < rows.Length)
				{
					EnumItem item = new EnumItem(rows[index][SecDS.FLD_ID].ToString(), rows[index][SecDS.FLD_NAME].ToString());
					return item;
				}
				return null;
			}

			set
			{
			}
		}
		#endregion
	}
}
