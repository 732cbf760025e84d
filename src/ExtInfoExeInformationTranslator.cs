/*
 * Builds the summary sentence for an ExtInfo node. It first looks up the employee's name as valid
 * in the FromDate month, using a query assembled from TableClause and WhereBuilder. It then
 * appends any stored message and the count of the node's child items.
 */
using System;
using System.Text;
using System.Xml;
using System.Data;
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
	/// 转换类，根据基类的转换预先定义将对象
	/// 转换为像我们中文所描述的句子
	/// </summary>
	public class ExtInfoExeInformationTranslator : ExecuteInfoTranslator
	{
		/// <summary>
		/// ExtInfoExeInformation对应的构造函数
		/// </summary>
		/// <param name="xml"></param>
		public ExtInfoExeInformationTranslator(XmlElement xml)
			: base(xml)
		{
		}

		/// <summary>
		/// 这是日志最终的转换
		/// </summary>
		public override void Translate(Context context)
		{
			if (Get("TranslatedMessage") != string.Empty)
				return;

			StringBuilder message = new StringBuilder();
			WhereBuilder wb = new WhereBuilder();

			string fieldName = Get("Field");
			//人员编码
			int empid = int.Parse(Get("ID1"));
			DateTime fromDate = DateFormat.Format(Get("FromDate"), "yyyy-MM");
			TimeScope time = new TimeScope(fromDate, context);
			//组织查询,取出员工姓名
			TableClause tc = new TableClause();
			StringBuilder sql = new StringBuilder("Select emp_name");
			tc.AddTable(DataField.EmpName);
			// Filters on the employee id, then adds the table joins and the time and version
			// conditions for that month.
			wb.AddAnd(string.Format("{0}={1}", DataField.EmpID.FieldName, empid));
			wb.AddAnd(tc.BuildRelationSql());
			wb.AddAnd(tc.BuildTimeSql(time, context));
			wb.AddAnd(tc.BuildVersionSql(time, context));
			sql.Append(" From ").Append(tc.FromTableString());
			sql.Append(wb.EndString());
			context.ExecuteReader(tc.AttachFieldPrefix(sql.ToString()));
			// If no row matches, the name prefix is left out and the sentence starts with the
			// message or count.
			if (context.Reader.Read())
			{
				string aliasname = context.Reader.GetString(0).Trim();
				message.Append("修改").Append(aliasname.Trim());
				message.Append(fieldName).Append("的值：");
				// A partial sentence is stored before the first base translation; the full one
				// replaces it below.
				Set(message.ToString());
			}
			context.Reader.Close();
			base.Translate(context);
			if (Get("Message").Trim() != "")
				message.Append(Get("Message")).Append("，");
			// Each child node is one recorded row, so three items give "共修改了3项".
			if (_Xml.ChildNodes.Count > 0)
				message.Append("共修改了").Append(_Xml.ChildNodes.Count).Append("项");
			else
				message.Append("未修改任何数据");

			if (message.ToString() != string.Empty)
				Set(message.ToString());

			base.Translate(context);
		}
	}
}
