/*
 * Records one employee's change to an extension table as an XML-backed log node named "ExtInfo".
 * Set writes the employee id, the table name and a year-month start date into the node and keeps
 * the table. The detail methods use that table to label the values they record, so Set must run
 * before any of them. Each detail call wraps this node's XmlElement in an
 * ExtInfoItemExeInformation that fills in one changed row. The XmlElement constructors rebuild the
 * node from existing XML and leave the table unset.
 */
using System;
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
	/// 调薪记录变化的信息
	/// </summary>
	public class ExtInfoExeInformation : ExecuteInfoBase
	{

		/// <summary>
		/// Assigned only by Set and read by the detail methods; the constructors never fill it.
		/// </summary>
		private ExtTable eTable;

		/// <summary>
		/// 覆盖基类，用来标识对象的类型
		/// </summary>
		public override string NodeName
		{
			get
			{
				return "ExtInfo";
			}
		}

		/// <summary>
		/// 默认构造函数
		/// </summary>
		/// <param name="parent">父结点</param>
		public ExtInfoExeInformation(ExecuteInfoBase parent)
			: base(parent)
		{
		}

		/// <summary>
		/// 带有信息的构造函数
		/// 这个构造函数是为了解析
		/// ExportInformation(base.XmlElement,Context.TranslateInformation)这个转换而加的
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="message"></param>
		public ExtInfoExeInformation(ExecuteInfoBase parent, string message)
			: base(parent)
		{
			// Trim is called on the message, so a null message throws here.
			Message = message.Trim();
		}

		/// <summary>
		/// 这个构造函数非常重要
		/// 它重现了Xml的这个对象
		/// 这样就维持了这个对象的完整性
		/// 
		/// 关键在于父类中的_Xml,这样对象析构的时候就可以
		/// 完整存贮包括子类的信息
		/// </summary>
		/// <param name="container">Xml结点</param>
		public ExtInfoExeInformation(XmlElement container)
			: base(container)
		{
		}

		/// <summary>
		/// 这个构造函数是为了解析
		/// InsertInformation(base.XmlElement,Context.TranslateInformation)这个转换而加的
		/// </summary>
		/// <param name="container"></param>
		/// <param name="message"></param>
		public ExtInfoExeInformation(XmlElement container, string message)
			: base(container)
		{
			Message = message.Trim();
		}

		/// <summary>
		/// 设置变动信息
		/// </summary>
		/// <param name="empid"></param>
		/// <param name="etable"></param>
		/// <param name="fromDate"></param>
		public void Set(int empid, ExtTable etable, DateTime fromDate)
		{
			base["ID1"] = empid.ToString();
			// ID2 is written blank; only ID1 carries the employee.
			base["ID2"] = "";
			base["Field"] = etable.TableName;
			// Only year and month are kept, so every day within one month gives the same FromDate.
			base["FromDate"] = DateFormat.Format(fromDate, "yyyy-MM");
			this.eTable = etable;
		}

		/// <summary>
		/// Records an added row whose values follow the order of eTable's fields.
		/// </summary>
		public void AddDetail(string[] Value)
		{
			ExtInfoItemExeInformation eitem = new ExtInfoItemExeInformation(base.XmlElement);
			eitem.AddDetail(this.eTable, Value);
		}
		/// <summary>
		/// Records a deleted row; the given values become the item's old values.
		/// </summary>
		public void DelDetail(string[] Value)
		{
			ExtInfoItemExeInformation eitem = new ExtInfoItemExeInformation(base.XmlElement);
			eitem.DelDetail(this.eTable, Value);
		}
		/// <summary>
		/// Records a modified row, keeping both the new and the old values.
		/// </summary>
		public void ModiDetail(string[] Value, string[] OldValue)
		{
			ExtInfoItemExeInformation eitem = new ExtInfoItemExeInformation(base.XmlElement);
			eitem.ModiDetail(this.eTable, Value, OldValue);
		}
	}
}
