/*
 * Turns one ExtInfoItem node into a sentence made of the operation word and the values that fit
 * it. An add shows the new values, a delete shows the old ones, and a modify shows both, joined by
 * "原值为：". A node that already has a translated message is skipped. The result is stored with Set
 * before the base translation runs.
 */
using System.Text;
using System.Xml;
using Fetch.Common;
using Salary.DataAccess;
using Salary.Common;
using Salary.Common.Context;
using Salary.Common.Time;
using Salary.Common.ExecuteInfo;
using Salary.Common.DataSqlHelper;
using Salary.Common.Field;

namespace Salary.DataAccess
{
	/// <summary>
	/// 转换类，根据基类的转换预先定义将对象
	/// 转换为像我们中文所描述的句子
	/// </summary>
	public class ExtInfoExeInformationItemTranslator : ExecuteInfoTranslator
	{
		/// <summary>
		/// 默认构造函数
		/// </summary>
		/// <param name="xml"></param>
		public ExtInfoExeInformationItemTranslator(XmlElement xml)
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
			string Operate = Get("Operate");
			message.Append(Operate);
			// Any other operation word is kept alone, with no values after it.
			if (Operate == "增加")
				message.Append(Get("Value"));
			if (Operate == "删除")
				message.Append(Get("OldValue"));
			if (Operate == "修改")
				message.Append(Get("Value")).Append("原值为：").Append(Get("OldValue"));

			Set(message.ToString());

			base.Translate(context);
		}
	}
}
