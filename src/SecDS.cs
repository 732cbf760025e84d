/*
 * Loads, for one department at one time scope, the rows of the Section table into a DataSet and
 * looks up section names and IDs in them. The columns come from the BaseInfo_Section.xml
 * configuration file (one "name,second-part" line per field), followed by any fixed Section fields
 * that the file does not list. Instances are cached in a static table keyed by department ID, the
 * time scope's text and the connection string; GenerateSecDS returns a cached instance when there
 * is one, and ResetCache drops an entry so the next call reloads it. The static FLD_* names,
 * FLD_ORDER included, are shared by all instances.
 */
using Salary.Common.Context;
using Salary.Common.Field;
using System;
using System.Collections;
using System.Data;
using System.IO;
using Salary.SystemFramework;
using System.Text;
using Salary.Common.Time;
using DataTable = Salary.Common.Field.DataTable;

namespace Salary.DataAccess
{
	public class SecDS:System.Data.DataSet
	{
		private int _DeptID;

		/// <summary>
		/// 当前数据集对应的部门的ID
		/// </summary>
		public int DeptID
		{
			get
			{
				return this._DeptID;
			}
		}

        /// <summary>
        /// Shared by every caller in the process; the connection string in the key keeps different
        /// databases apart.
        /// </summary>
        private static Hashtable ht = new Hashtable();
		/// <summary>
		/// 部门编号重置缓存
		/// </summary>
		public static void ResetCache(int deptid, TimeScope time, Context context)
		{
            // A null time gets the same context default that GenerateSecDS uses, so both build the
            // same key.
            if (time == null)
			{
                time = new TimeScope(context);
			}
            // The key must be built the same way as in GenerateSecDS, or a reset misses its entry.
            string key = deptid + time.ToStringInHZ(context) + context.db.DbConnectString;
            if (ht.Contains(key))
			{
                ht.Remove(key);
			}
		}

		/// <summary>
		/// 根据部门编号产生一个架构表对象
		/// </summary>
		public static SecDS GenerateSecDS(int deptid, TimeScope time, Context context)
		{
            if (time == null)
			{
                time = new TimeScope(context);
			}
            // The department ID is written as text and followed directly by the time text and the
            // connection string.
            string key = deptid + time.ToStringInHZ(context) + context.db.DbConnectString;
            if (ht.Contains(key))
			{
                return (SecDS)ht[key];
			}
			// Built only on a cache miss; every later call with the same key receives this same
			// instance, so changes made to it are seen by all of them.
			SecDS s = new SecDS(deptid, time, context);
            ht.Add(key, s);
			return s;
		}

		/// <summary>
		/// 根据部门编号产生一个架构表对象
		/// </summary>
		public static SecDS GenerateSecDS(int deptid, Context context)
		{
			return GenerateSecDS(deptid, null, context);
		}


		/// <summary>
		/// 构造函数
		/// </summary>
		private SecDS(int deptid, Context context)
		{
            this.Init(deptid, null, context);
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		private SecDS(int deptid, TimeScope time, Context context)
		{
            this.Init(deptid, time, context);
		}
        private void Init(int deptid, TimeScope time, Context context)
        {
            this._DeptID = deptid;
            StringBuilder builder = new StringBuilder("Select ");
            DataFieldCollection colname = new DataFieldCollection();
            // When the file is missing, only the fixed Section fields are selected; lines with
            // fewer than two comma-separated parts are skipped.
            string path = ApplicationConfiguration.GetFile("基本配置\\BaseInfo_Section.xml");

            if (File.Exists(path))
            {
                string[] strs;
                using (StreamReader reader = new StreamReader(path, Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        strs = line.Split(',');
                        if (strs.Length >= 2)
                        {
                            colname.Add(new DataField(strs[0], strs[1]));
                        }
                    }
                }
            }

            // Adds each fixed field whose FieldName is not already listed, so each appears once
            // and the configured fields keep their order in front.
            for (int i = 0; i < DataTable.Section.FixFields.Count; i++)
            {
                bool hasIt = false;
                for (int j = 0; j < colname.Count; j++)
                {
                    if (colname[j].FieldName == DataTable.Section.FixFields[i].FieldName)
                    {
                        hasIt = true;
                        break;
                    }
                }
                if (!hasIt)
                {
                    colname.Add(DataTable.Section.FixFields[i]);
                }
            }

            for (int i = 0; i < colname.Count; i++)
            {
                builder.Append(colname[i].FieldName);
                if (i < colname.Count - 1)
                {
                    builder.Append(",");
                }
                // FLD_ORDER is static and is set only while it is empty, to the first Int column
                // other than SecID, so the first load fixes the sort column for every later load.
                if (FLD_ORDER == "" && colname[i].DataType == SupportedType.Int && string.Compare(colname[i].FieldName, DataField.SecID.FieldName) != 0)
                    FLD_ORDER = colname[i].FieldName;
            }
            builder.Append(" From ");
            builder.Append(DataTable.Section.TableName);
            builder.Append(" Where ");
            if (time == null)
            {
                time = new TimeScope(context);
            }
            // Restricts rows to the time and version valid for this scope and to the given
            // department; the department ID is appended as a bare number.
            builder.Append(time.TableTimeString(DataTable.Section.TableName, context));
            builder.Append(" and ");
            builder.Append(time.TableVersionString(DataTable.Section.TableName, context));
            builder.Append(" and ").Append(DataField.DeptID.FieldName).Append(" = ").Append(deptid);
            if (FLD_ORDER != "")
            {
                builder.Append(" order by ").Append(FLD_ORDER);
            }

            IDbCommand command = context.GetCommand();
            command.CommandText = builder.ToString();
            // Fills a single table, named after the Section table, which the lookups below reach
            // as Tables[0].
            context.db.Fill(command, this, DataTable.Section.TableName);
        }
		
		/// <summary>
		/// 根据子部门的编号返回子部门的名称
		/// </summary>
		public string GetNameByID(int id)
		{
			// Returns "" when no row has this ID and the first match otherwise; a DBNull name
			// would throw InvalidCastException on the cast.
			DataRow[] rows = Tables[0].Select(FLD_ID + "=" + id);

			if(rows.Length ==0)
				return "";
			else
				return (string)rows[0][FLD_NAME];
		}

		/// <summary>
		/// 根据子部门的名称返回子部门的编号
		/// </summary>
		public int GetIDByName(string name)
		{
			// The name is trimmed and its single quotes are doubled for DataTable.Select syntax; 0
			// means no section has that name.
			DataRow[] rows = Tables[0].Select(FLD_NAME + "= '" + name.Trim().Replace("'", "''") + "'"); 

			if(rows.Length ==0)
				return 0;
			else   
				return (int)rows[0][FLD_ID];
		}

		// 单列属性
		public static string FLD_ID = DataField.SecID.FieldName;
		public static string FLD_SUPER = DataField.SuperSection.FieldName;
		/// <summary>
		/// Empty until the first Init picks a sort column; afterwards shared by all instances.
		/// </summary>
		public static string FLD_ORDER = "";
		public static string FLD_NAME = DataField.SecName.FieldName;
	}
}
