/*
 * Exception for an update statement that tries to give one target row two different sets of
 * values. Message names the caller and the target table. It then gives the key values taken from
 * the first set. Last, it lists each item whose two values differ.
 */
using System;
using System.Text;

using Salary.Common;
using Fetch;
using Fetch.Common;
using Salary.DataConfig.Field;
using Salary.Common.Context;
using Salary.Common.DataSqlHelper;
using Salary.Common.Time;
using Salary.Common.Field;

namespace Salary.DataAccess {
	/// <summary>
	/// 数据修改相关类必要的类
	/// </summary>
	public class DateUpdateAmbiguousException:System.Exception
	{
		UpdateStatement statement;
		/// <summary>
		/// Both arrays hold the key field values first, then one value per statement item in the
		/// same order as _Items.
		/// </summary>
		object[] value1,value2;
		internal DateUpdateAmbiguousException(UpdateStatement _statement,object[] _value1,object[] _value2)
		{
			statement=_statement;
			value1=_value1;
			value2=_value2;
		}
		public override string Message
		{
			get{
				System.Text.StringBuilder str=new System.Text.StringBuilder ();
				str.Append("修改数据操作出现二义性：对同一目标赋予不同值，修改者：");
				str.Append(statement._Command.Caller.CallerDescription);
				str.Append("修改目标：");
				str.Append(statement.Target.TableName);
				str.Append(",");
				// Key values are read from value1 only; each pair is written as description:value,
				// with a comma between pairs and a space after the last.
				for(int i=0;i<statement.Target.KeyFields.Length;i++)
				{
					str.Append(statement.Target.KeyFields[i].FieldDesc);
					str.Append(":");
					str.Append(value1[i]);
					if(i==statement.Target.KeyFields.Length-1) str.Append(' ');
					else str.Append(',');
				}
				// Item i sits at index i plus the number of key fields, so key positions are
				// skipped when comparing.
				for(int i=0;i<statement._Items.Count;i++)
				if(!object.Equals(value1[i+statement.Target.KeyFields.Length],value2[i+statement.Target.KeyFields.Length]))
				{
					str.Append("试图修改");
					str.Append(statement._Items[i].Field.FieldName);
					str.Append("为:");
					// A null value is written as an empty text, and null on just one side still
					// counts as a difference.
					str.Append(value1[i+statement.Target.KeyFields.Length]);
					str.Append("和");
					str.Append(value2[i+statement.Target.KeyFields.Length]);
					str.Append("；");

				}
				string ret=str.ToString();
				return ret;
			}
		}
	}
}
