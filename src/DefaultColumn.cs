/*
 * Holds one command column's name, type, field and key flag; by default it is a non-key String
 * column with an empty name and a null field.
 */
using System;

using Salary.Common.Context;
using Salary.Common.Field;
using Fetch.Common;
using Salary.Common.Enum;

namespace Salary.DataAccess
{
	public class DefaultColumn : ICommandColumn 
	{
		public string ColumnName
		{
			get{return _ColumnName;}
			set{_ColumnName = value;}
		}
		public SupportedType ColumnDataType
		{
			get{return _ColumnDataType;}
		}
		public DataField ColumnField
		{
			get{return _ColumnField;}
		}
		public bool IsKeyColumn
		{
			get{return _IsKeyColumn;}
		}
		
		/// <summary>
		/// Only ColumnName has a setter; the other values are set through these public fields.
		/// </summary>
		public SupportedType _ColumnDataType = SupportedType.String;
		public DataField _ColumnField = null;
		public bool _IsKeyColumn = false;
		public string _ColumnName = "";

		public DefaultColumn()
		{
		}
	}
}
