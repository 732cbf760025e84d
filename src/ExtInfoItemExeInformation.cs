/*
 * Fills one "ExtInfoItem" node for a single row change. The values are turned into
 * "description:value;" pairs labelled by the table's field descriptions, and the operation word is
 * recorded. The translator later reads Value, OldValue and Operate from this node.
 */
using System.Xml;
using Fetch.Common;
using Salary.DataAccess;
using Salary.Common;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.Common.ExecuteInfo;
using Salary.Common.DataSqlHelper;
using Salary.Common.Field;
using Salary.DataConfig.Field;

namespace Salary.DataAccess
{
	/// <summary>
	/// 调薪记录变化项的信息
	/// </summary>
	internal class ExtInfoItemExeInformation : ExecuteInfoBase
	{
		/// <summary>
		/// 覆盖基类，用来标识对象的类型
		/// </summary>
		public override string NodeName
		{
			get
			{
				return "ExtInfoItem";
			}
		}

		public ExtInfoItemExeInformation(XmlElement container)
			: base(container)
		{
		}
		internal void AddDetail(ExtTable etable, string[] Values)
		{
			string value = "";
			// Pairs stop at the shorter of the field list and the array. With 3 fields and 2
			// values, two pairs are made; an empty array gives an empty string.
			for (int i = 0; i < etable.Fields.Count && i < Values.Length; i++)
			{
				value += etable.Fields[i].Desc + ":" + Values[i] + ";";
			}
			base["Value"] = value;

			//操作类型
			base["Operate"] = "增加";
		}
		internal void DelDetail(ExtTable etable, string[] Values)
		{
			string value = "";
			for (int i = 0; i < etable.Fields.Count && i < Values.Length; i++)
			{
				value += etable.Fields[i].Desc + ":" + Values[i] + ";";
			}
			base["OldValue"] = value;

			//操作类型
			base["Operate"] = "删除";
		}
		internal void ModiDetail(ExtTable etable, string[] Values, string[] oldValues)
		{
			string value = "";
			int i;
			// New and old arrays are paired separately, so their counts may differ.
			for (i = 0; i < etable.Fields.Count && i < Values.Length; i++)
			{
				value += etable.Fields[i].Desc + ":" + Values[i] + ";";
			}
			base["Value"] = value;
			// The string is reset so the old values don't carry the new pairs.
			value = "";

			for (i = 0; i < etable.Fields.Count && i < oldValues.Length; i++)
			{
				value += etable.Fields[i].Desc + ":" + oldValues[i] + ";";
			}
			base["OldValue"] = value;

			//操作类型
			base["Operate"] = "修改";
		}

	}
}
