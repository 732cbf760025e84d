/*
 * Builds a department tree on the DbTree base from rows loaded by SecDS.GenerateSecDS. Rows are
 * linked through the FLD_SUPER parent field and the FLD_ID key, and siblings are ordered by
 * FLD_ORDER. Two constructors load a department and its subordinates, optionally at a given time,
 * through Init. The third keeps only departments whose name contains a given text. Each path sets
 * the table, the fields and the root key before it calls GenerateTree.
 */
using System;
using System.Data;

using Fetch.Common;
using Fetch.DatabaseAccess;

using Salary.Common.Context;
using Salary.Common.Time;


namespace Salary.DataAccess
{
	/// <summary>
	/// 部门树。
	/// </summary>
	public class SecTree:Fetch.Common.DbTree
	{
		/// <summary>
		/// 从数据库中获取指定部门及其下级部门的树。
		/// </summary>
		/// <param name="deptid">指定部门ID。</param>
        /// <param name="context">会话。</param>
		public SecTree(int deptid,Context context)
		{
			Init(deptid,null,context);
		}


        /// <summary>
        /// 获取某个时间的部门树。
        /// </summary>
        public SecTree(int deptid,TimeScope time,Context context)
		{
			Init(deptid,time,context);
		}

        /// <summary>
        /// Matching rows are copied into a schema-only clone, so the loaded SecDS is not changed.
        /// Each kept row gets parent 0 and the root key is 0, so every matching department becomes
        /// a direct child of the root and no hierarchy is kept between matches.
        /// </summary>
        public SecTree(int deptid,Context context,string secName)
        {
            SecDS sec = SecDS.GenerateSecDS(deptid,context);
            DataSet ds = new DataSet();
            ds.Tables.Add(sec.Tables[0].Clone());

            for(int i=0;i<sec.Tables[0].Rows.Count;i++)
            {
                string s = (string)sec.Tables[0].Rows[i][SecDS.FLD_NAME];
                if(s.IndexOf(secName)>=0)
                {
                    DataRow dr = ds.Tables[0].NewRow();
                    dr.ItemArray = sec.Tables[0].Rows[i].ItemArray;
                    dr[SecDS.FLD_SUPER] = 0;
                    ds.Tables[0].Rows.Add(dr);
                   
                }
            }
            this.Table = ds.Tables[0];
            
            this.ParentField = SecDS.FLD_SUPER;
            this.KeyField    = SecDS.FLD_ID;
            this.SortField = SecDS.FLD_ORDER;

            this.RootKey   = 0;   
            GenerateTree();

        }

		private void  Init(int deptid,TimeScope time,Context context)
        {
            SecDS dataSource = SecDS.GenerateSecDS(deptid,time,context);
            
            this.ParentField = SecDS.FLD_SUPER;
            this.KeyField    = SecDS.FLD_ID;
            this.SortField = SecDS.FLD_ORDER;

            this.RootKey   = 0;
            // Copy takes both schema and rows, so the placeholder row added below never reaches
            // the SecDS source.
            this.Table     = dataSource.Tables[0].Copy();
            // When the source has no row with key 0, a placeholder "---" row is added to this copy
            // with parent -1, so the root key below can be -1 and every top-level department
            // (parent 0) hangs under it.
            if(Table.Select("sec_id=0").Length==0)
            {
                DataRow dr = Table.NewRow();
                dr["sec_id"] = 0;
                dr["sec_name"] = "---";
                dr["sec_super"] = -1;
                dr["dept_id"] = deptid;
                Table.Rows.Add(dr);
                // Marks the placeholder row as unchanged rather than added.
                dr.AcceptChanges();
            }

            RootKey = -1;

            GenerateTree();
        }
	}
}
