/*
 * Resolves employees, units and sections to integer database IDs from caller-supplied key values,
 * and keeps an in-memory cache in front of the database. DataObjectMatch first searches the
 * matchedObject DataSet, whose three tables the constructor creates. On a hit it returns that ID
 * at once with IsMatch true. On a miss it calls a query helper chosen by object type and
 * MatchMode, and it caches the ID only when exactly one row comes back. Each helper builds a
 * SELECT through TableClause and WhereBuilder, adds relation, time and version conditions for the
 * context's TimeScope, and fills a DataSet through the context's command. IsMatch describes only
 * the most recent call.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using Salary.Common;
using Salary.Common.Field;
using Salary.Common.DataSqlHelper;
using Salary.Common.Time;
using Salary.Common.Context;
using Salary.WorkFlow;
using Fetch.Common;
using Fetch.DatabaseAccess;

namespace Salary.DataAccess
{
    /// <summary>
    /// 对象匹配，对外接口
    /// </summary>
    public class ObjectMatch
    {
        #region 私有属性

        /// <summary>
        /// The cache lives as long as this ObjectMatch instance and is never cleared, so repeated
        /// lookups of the same keys skip the database. It holds the tables employee, department and
        /// section.
        /// </summary>
        private DataSet matchedObject;
        private Context context;
        /// <summary>
        /// Reset to false at the start of every DataObjectMatch call.
        /// </summary>
        private bool ismatch;
        
        #endregion

        #region 公共属性
        /// <summary>
        /// Employee parameter indexes used per mode: Para4 and Default use 0-3 (unit code, number,
        /// name, ID card); Para3_name uses 0-2; Para3_sfzhm uses 0, 1 and 3; Para2 uses 2 and 3; ID
        /// uses 4.
        /// </summary>
        public enum MatchMode { Para4, Para3_name, Para3_sfzhm, Para2, ID, Default }
        /// <summary>
        /// True after a cache hit, or after a query that returned exactly one row. It is false for
        /// zero rows, several rows or an unknown object type.
        /// </summary>
        public bool IsMatch
        {
            get
            {
                return ismatch;
            }
        }
        #endregion

        #region 构造方法
        /// <summary>
        /// ObjectMatch构造方法
        /// </summary>
        /// <param name="context"></param>
        public ObjectMatch(Context context)
        {
            this.context = context;

            //Matcher 中保存已经匹配的人员和部门信息。
            matchedObject = new DataSet();

            // Column order matters because setObjectMatch adds rows by position: the ID comes
            // first, then the key values in the order the callers pass them.
            System.Data.DataTable dt = matchedObject.Tables.Add("employee");
            dt.Columns.Add("人员ID",typeof(int));
            dt.Columns.Add("单位代码", typeof(string));
            dt.Columns.Add("人员编号", typeof(string));
            dt.Columns.Add("姓名", typeof(string));
            dt.Columns.Add("身份证号码",typeof(string));

            dt = matchedObject.Tables.Add("department");
            dt.Columns.Add("单位ID",typeof(int));
            dt.Columns.Add("单位代码",typeof(string));

            dt = matchedObject.Tables.Add("section");
            dt.Columns.Add("部门ID",typeof(int));
            dt.Columns.Add("单位代码",typeof(string));
            dt.Columns.Add("部门名称",typeof(string));
        }
        #endregion

        #region 公共方法
        /// <summary>
        /// 按照不同的匹配模式进行对象匹配
        /// </summary>
        /// <param name="objtype">对象类型</param>
        /// <param name="matchmode">匹配模式</param>
        /// <param name="matchpara">匹配参数</param>
        /// <returns>匹配得到的对象ID</returns>
        public int[] DataObjectMatch(string objtype, MatchMode matchmode, params string[] matchpara)
        {
            // Cleared first so that a miss, or an unknown object type, leaves IsMatch false.
            ismatch = false;
            int[] result = null;
            // An objtype other than the three cases falls through to return null.
            switch (objtype)
            {
                case "employee":
                    // The employee cache is always keyed on elements 0-3, whatever the mode.
                    // Callers must therefore pass at least four values, and five for ID mode, or
                    // indexing throws.
                    DataRow[] match = matchedObject.Tables["employee"].Select(string.Format("单位代码='{0}' and 人员编号 = '{1}' and 姓名 = '{2}' and 身份证号码 = '{3}'",
                        EscapeFilter(matchpara[0]), EscapeFilter(matchpara[1]), EscapeFilter(matchpara[2]), EscapeFilter(matchpara[3])));
                    if (match != null && match.Length > 0)
                    {
                        ismatch = true;
                        // A cache hit returns a new one-element array and skips the database
                        // entirely.
                        return new int[]{Convert.ToInt32(match[0]["人员ID"])};
                    }
                    switch (matchmode) 
                    {
                        case MatchMode.Para4:
                            result = EmpMatch_Para4(matchpara[0], matchpara[1], matchpara[2],matchpara[3]);
                            break;
                        case MatchMode.Para3_name:
                            result = EmpMatch_Para3_name(matchpara[0], matchpara[1], matchpara[2]);
                            break;
                        case MatchMode.Para3_sfzhm:
                            // Element 2, the name, is skipped here; the ID card at index 3 is used
                            // instead.
                            result = EmpMatch_Para3_sfzhm(matchpara[0], matchpara[1], matchpara[3]);
                            break;
                        case MatchMode.Para2:
                            // Only name and ID card are used, with no unit code, so a person can
                            // match across units and several rows become more likely.
                            result = EmpMatch_Para2(matchpara[2], matchpara[3]);
                            break;
                        case MatchMode.ID:
                            // Only ID mode reads element 4.
                            result = EmpMatch_ID(matchpara[4]);
                            break;
                        case MatchMode.Default:
                            result = EmpMatch_Para4(matchpara[0], matchpara[1], matchpara[2],matchpara[3]);
                            break;
                    }
                    // In every mode only a single row counts as a match. Zero rows give null, and
                    // several rows are returned with IsMatch left false.
                    if (result != null && result.Length == 1)
                    {
                        // All four key values are stored even when the mode queried with fewer. A
                        // later call with the same four values is answered from the cache,
                        // whatever its mode.
                        setObjectMatch(result[0], "employee", matchpara[0], matchpara[1], matchpara[2], matchpara[3]);
                        ismatch = true;
                    }
                    break;
                case "department":
                    // Department entries are cached by unit code alone.
                    match = matchedObject.Tables["department"].Select(string.Format("单位代码='{0}'", EscapeFilter(matchpara[0])));
                    if (match != null && match.Length > 0)
                    {
                        ismatch = true;
                        return new int[] { Convert.ToInt32(match[0]["单位ID"]) };
                    }
                    // DeptMatch can return several unit IDs for one code; only a single result is
                    // cached.
                    result = DeptMatch(matchpara[0]);
                    if (result != null && result.Length == 1)
                    {
                        setObjectMatch(result[0], "department", matchpara[0]);
                        ismatch = true;
                    }
                    break;
                case "section":
                    // Section entries are keyed on unit code plus section name.
                    match = matchedObject.Tables["section"].Select(string.Format("单位代码='{0}' and 部门名称 = '{1}'", EscapeFilter(matchpara[0]), EscapeFilter(matchpara[1])));
                    if (match != null && match.Length > 0)
                    {
                        ismatch = true;
                        return new int[] { Convert.ToInt32(match[0]["部门ID"]) };
                    }
                    // Both values are passed on unchanged. SecMatch compares the first one against
                    // the unit code.
                    result = SecMatch(matchpara[0], matchpara[1]);
                    if (result != null && result.Length == 1)
                    {
                        setObjectMatch(result[0], "section", matchpara[0], matchpara[1]);
                        ismatch = true;
                    }
                    break;
            }
            // The result is null when nothing matched, one ID when matched, or several IDs with
            // IsMatch false, so callers must check IsMatch or the length.
            return result;
        }
        /// <summary>
        /// 记录匹配结果
        /// </summary>
        /// <param name="object_id">匹配的ID</param>
        /// <param name="objtype">对象类型</param>
        /// <param name="matchpara">匹配参数</param>
        private void setObjectMatch(int object_id, string objtype, params string[] matchpara)
        {
            // Works as an upsert: an existing row with the same keys gets its ID overwritten,
            // otherwise a new row is added. DataObjectMatch calls it only after a cache miss, so
            // it normally adds.
            switch (objtype)
            {
                case "employee":
                    DataRow[] match = matchedObject.Tables["employee"].Select(string.Format("单位代码='{0}' and 人员编号 = '{1}' and 姓名 = '{2}' and 身份证号码 = '{3}'",
                        EscapeFilter(matchpara[0]), EscapeFilter(matchpara[1]), EscapeFilter(matchpara[2]), EscapeFilter(matchpara[3])));
                    if (match != null && match.Length > 0)
                        match[0]["人员ID"] = object_id;
                    else
                        matchedObject.Tables["employee"].Rows.Add(object_id, matchpara[0], matchpara[1], matchpara[2], matchpara[3]);
                    break;
                case "department":
                    match = matchedObject.Tables["department"].Select(string.Format("单位代码='{0}'", EscapeFilter(matchpara[0])));
                    if (match != null && match.Length > 0)
                        match[0]["单位ID"] = object_id;
                    else
                        matchedObject.Tables["department"].Rows.Add(object_id, matchpara[0]);
                    break;
                case "section":
                     match = matchedObject.Tables["section"].Select(string.Format("单位代码='{0}' and 部门名称 = '{1}'", EscapeFilter(matchpara[0]), EscapeFilter(matchpara[1])));
                    if (match != null && match.Length > 0)
                        match[0]["部门ID"] = object_id;
                    else
                        matchedObject.Tables["section"].Rows.Add(object_id, matchpara[0], matchpara[1]);
                    break;
            }
        }
        #endregion

        #region 私有方法
        //转义筛选表达式中的单引号
        private static string EscapeFilter(string value)
        {
            // DataTable.Select filters put values inside single quotes, so each quote is doubled.
            // For example, O'Neil becomes O''Neil and still compares as one literal. Null passes
            // through, and string.Format renders it as nothing.
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Looks up employees by their ID value; it returns every matching row's ID, or null when
        /// there are none.
        /// </summary>
        private int[] EmpMatch_ID(string emp_id)
        {
            TimeScope ts = new TimeScope(context);
            TableClause tc = new TableClause();
            #region  构造sql语句
            string p_dwmc = DataField.EmpID + " = " + context.db.DBString(emp_id);
            // The condition and the selected field go into the TableClause before the FROM,
            // relation, time and version text is read from it.
            tc.AddTable(p_dwmc);

            string s = DataField.EmpID.FieldName;

            tc.AddTable(s);

            string sqlWhere = "Select " + s + " From " + tc.FromTableString();

            WhereBuilder wb = new WhereBuilder();
            wb.AddAnd(p_dwmc);
            wb.AddAnd(tc.BuildRelationSql());
            // Time and version conditions come from the TimeScope built for this context, so the
            // match is limited by that scope.
            wb.AddAnd(tc.BuildTimeSql(ts,context));
            wb.AddAnd(tc.BuildVersionSql(ts,context));

            sqlWhere += wb.EndString();
            // The prefix step runs on the fully assembled statement, so it reaches the WHERE
            // conditions as well as the select list.
            sqlWhere = tc.AttachFieldPrefix(sqlWhere);
            #endregion
            #region  取得符合条件的员工集合
            DataSet ds = new DataSet();

            int[] result = null;

            // The command comes from the context; Fill places the rows in ds.Tables[0].
            IDbCommand cmd = context.GetCommand();
            cmd.CommandText = sqlWhere;
            context.db.Fill(cmd, ds);

            int i = ds.Tables[0].Rows.Count;
            // Zero rows yield null rather than an empty array; DataObjectMatch's null-and-length
            // check depends on this.
            if (i > 0)
            {
                result = new int[i];
                for (int ii = 0; ii < i; ii++)
                    result[ii] = (int)ds.Tables[0].Rows[ii][0];
            }
            #endregion

            return result;
        }
        /// <summary>
        /// 依据单位代码、人员编号、姓名、身份证号码4个匹配参数，进行人员匹配
        /// 如果人员编号为空，则表示没有编号系统
        /// </summary>
        /// <param name="dwdm">单位代码</param>
        /// <param name="rybm">人员编号</param>
        /// <param name="name">姓名</param>
        /// <param name="sfzhm">身份证号码</param>
        /// <returns>DAL_INFO_BASE表中的Emp_id</returns>
        private int[] EmpMatch_Para4(string dwdm, string rybm, string name, string sfzhm)
        {
            TimeScope ts = new TimeScope(context);
            TableClause tc = new TableClause();
            #region  构造sql语句
            // All four fields must be equal. The ID-card number is passed through
            // ConvertSfzhm18To15 before the comparison.
            string p_dwmc = "dfc00 = " + context.db.DBString(dwdm)
                + " and efc02 =" + context.db.DBString(rybm) + " and "
                + DataField.EmpName.FieldName + " = " + context.db.DBString(name)
                + " and efc05 = " + context.db.DBString(ConvertSfzhm18To15(sfzhm));
            // dfc00, efc02 and efc05 are raw column names; the values are quoted through DBString.
            tc.AddTable(p_dwmc);

            string s = DataField.EmpID.FieldName;

            tc.AddTable(s);

            string sqlWhere = "Select " + s + " From " + tc.FromTableString();

            WhereBuilder wb = new WhereBuilder();
            wb.AddAnd(p_dwmc);
            wb.AddAnd(tc.BuildRelationSql());
            wb.AddAnd(tc.BuildTimeSql(ts, context));
            wb.AddAnd(tc.BuildVersionSql(ts, context));

            sqlWhere += wb.EndString();
            sqlWhere = tc.AttachFieldPrefix(sqlWhere);
            #endregion
            #region  取得符合条件的员工集合
            DataSet ds = new DataSet();

            int[] result = null;

            IDbCommand cmd = context.GetCommand();
            cmd.CommandText = sqlWhere;
            context.db.Fill(cmd, ds);

            int i = ds.Tables[0].Rows.Count;
            if (i > 0)
            {
                result = new int[i];
                for (int ii = 0; ii < i; ii++)
                    result[ii] = (int)ds.Tables[0].Rows[ii][0];
            }
            #endregion

            return result;
        }
        /// <summary>
        /// Same as EmpMatch_Para4 without the ID-card condition, so no ID-card conversion is done.
        /// </summary>
        private int[] EmpMatch_Para3_name(string dwdm, string rybm, string name)
        {
            TimeScope ts = new TimeScope(context);
            TableClause tc = new TableClause();
            #region  构造sql语句
            string p_dwmc = "dfc00 = " + context.db.DBString(dwdm)
                + " and efc02 =" + context.db.DBString(rybm) + " and "
                + DataField.EmpName.FieldName + " = " + context.db.DBString(name);

            tc.AddTable(p_dwmc);

            string s = DataField.EmpID.FieldName;

            tc.AddTable(s);

            string sqlWhere = "Select " + s + " From " + tc.FromTableString();

            WhereBuilder wb = new WhereBuilder();
            wb.AddAnd(p_dwmc);
            wb.AddAnd(tc.BuildRelationSql());
            wb.AddAnd(tc.BuildTimeSql(ts, context));
            wb.AddAnd(tc.BuildVersionSql(ts, context));

            sqlWhere += wb.EndString();
            sqlWhere = tc.AttachFieldPrefix(sqlWhere);
            #endregion

            #region  取得符合条件的员工集合
            DataSet ds = new DataSet();

            int[] result = null;

            IDbCommand cmd = context.GetCommand();
            cmd.CommandText = sqlWhere;
            context.db.Fill(cmd, ds);

            int i = ds.Tables[0].Rows.Count;
            if (i > 0)
            {
                result = new int[i];
                for (int ii = 0; ii < i; ii++)
                    result[ii] = (int)ds.Tables[0].Rows[ii][0];
            }
            #endregion

            return result;
        }
        /// <summary>
        /// Same as EmpMatch_Para4 without the name condition; the ID card is still reduced to its
        /// short form before comparison.
        /// </summary>
        private int[] EmpMatch_Para3_sfzhm(string dwdm, string rybm, string sfzhm)
        {
            TimeScope ts = new TimeScope(context);
            TableClause tc = new TableClause();
            #region  构造sql语句
            string p_dwmc = "dfc00 = " + context.db.DBString(dwdm)
                + " and efc02 =" + context.db.DBString(rybm) 
                + " and efc05 = " + context.db.DBString(ConvertSfzhm18To15(sfzhm));
            tc.AddTable(p_dwmc);

            string s = DataField.EmpID.FieldName;

            tc.AddTable(s);

            string sqlWhere = "Select " + s + " From " + tc.FromTableString();

            WhereBuilder wb = new WhereBuilder();
            wb.AddAnd(p_dwmc);
            wb.AddAnd(tc.BuildRelationSql());
            wb.AddAnd(tc.BuildTimeSql(ts, context));
            wb.AddAnd(tc.BuildVersionSql(ts, context));

            sqlWhere += wb.EndString();
            sqlWhere = tc.AttachFieldPrefix(sqlWhere);
            #endregion
            #region  取得符合条件的员工集合
            DataSet ds = new DataSet();

            int[] result = null;

            IDbCommand cmd = context.GetCommand();
            cmd.CommandText = sqlWhere;
            context.db.Fill(cmd, ds);


            int i = ds.Tables[0].Rows.Count;
            if (i > 0)
            {
                result = new int[i];
                for (int ii = 0; ii < i; ii++)
                    result[ii] = (int)ds.Tables[0].Rows[ii][0];
            }
            #endregion

            return result;
        }
        /// <summary>
        /// Matches on name and converted ID card only, with no unit-code condition.
        /// </summary>
        private int[] EmpMatch_Para2(string name, string sfzhm)
        {
            TimeScope ts = new TimeScope(context);
            TableClause tc = new TableClause();
            #region  构造sql语句
            string p_dwmc = DataField.EmpName.FieldName + " = " + context.db.DBString(name)
               + " and efc05 = " + context.db.DBString(ConvertSfzhm18To15(sfzhm));
            tc.AddTable(p_dwmc);

            string s = DataField.EmpID.FieldName;

            tc.AddTable(s);

            string sqlWhere = "Select " + s + " From " + tc.FromTableString();

            WhereBuilder wb = new WhereBuilder();
            wb.AddAnd(p_dwmc);
            wb.AddAnd(tc.BuildRelationSql());
            wb.AddAnd(tc.BuildTimeSql(ts, context));
            wb.AddAnd(tc.BuildVersionSql(ts, context));

            sqlWhere += wb.EndString();
            sqlWhere = tc.AttachFieldPrefix(sqlWhere);
            #endregion
            #region  取得符合条件的员工集合
            DataSet ds = new DataSet();

            int[] result = null;

            IDbCommand cmd = context.GetCommand();
            cmd.CommandText = sqlWhere;
            context.db.Fill(cmd, ds);

            int i = ds.Tables[0].Rows.Count;
            if (i > 0)
            {
                result = new int[i];
                for (int ii = 0; ii < i; ii++)
                    result[ii] = (int)ds.Tables[0].Rows[ii][0];
            }
            #endregion

            return result;
        }
        /// <summary>
        /// Matches units on unit code and selects DeptID.
        /// </summary>
        private int[] DeptMatch(string dwdm)
        {
            TimeScope ts = new TimeScope(context);
            TableClause tc = new TableClause();
            #region  构造sql语句
            string p_dwmc = "dfc00 = " + context.db.DBString(dwdm);
            tc.AddTable(p_dwmc);

            string s = DataField.DeptID.FieldName;

            tc.AddTable(s);

            string sqlWhere = "Select " + s + " From " + tc.FromTableString();

            WhereBuilder wb = new WhereBuilder();
            wb.AddAnd(p_dwmc);
            wb.AddAnd(tc.BuildRelationSql());
            wb.AddAnd(tc.BuildTimeSql(ts, context));
            wb.AddAnd(tc.BuildVersionSql(ts, context));

            sqlWhere += wb.EndString();
            sqlWhere = tc.AttachFieldPrefix(sqlWhere);
            #endregion
            #region  取得符合条件的部分集合
            DataSet ds = new DataSet();

            int[] result = null;

            IDbCommand cmd = context.GetCommand();
            cmd.CommandText = sqlWhere;
            context.db.Fill(cmd, ds);


            int i = ds.Tables[0].Rows.Count;
            if (i > 0)
            {
                result = new int[i];
                for (int ii = 0; ii < i; ii++)
                    result[ii] = (int)ds.Tables[0].Rows[ii][0];
            }
            #endregion

            return result;
        }
        /// <summary>
        /// Matches sections on unit code plus section name and selects SecID.
        /// </summary>
        private int[] SecMatch(string dwdm, string bmmc)
        {
            TimeScope ts = new TimeScope(context);
            TableClause tc = new TableClause();
            #region  构造sql语句
            string p_dwmc = "dfc00 = " + context.db.DBString(dwdm)
                + " and " + DataField.SecName + " = " + context.db.DBString(bmmc);
            tc.AddTable(p_dwmc);

            string s = DataField.SecID.FieldName;

            tc.AddTable(s);

            string sqlWhere = "Select " + s + " From " + tc.FromTableString();

            WhereBuilder wb = new WhereBuilder();
            wb.AddAnd(p_dwmc);
            wb.AddAnd(tc.BuildRelationSql());
            wb.AddAnd(tc.BuildTimeSql(ts, context));
            wb.AddAnd(tc.BuildVersionSql(ts, context));

            sqlWhere += wb.EndString();
            sqlWhere = tc.AttachFieldPrefix(sqlWhere);
            #endregion
            #region  取得符合条件的部门集合
            DataSet ds = new DataSet();

            int[] result = null;

            IDbCommand cmd = context.GetCommand();
            cmd.CommandText = sqlWhere;
            context.db.Fill(cmd, ds);


            int i = ds.Tables[0].Rows.Count;
            if (i > 0)
            {
                result = new int[i];
                for (int ii = 0; ii < i; ii++)
                    result[ii] = (int)ds.Tables[0].Rows[ii][0];
            }
            #endregion

            return result;
        }
        //将18位身份证转成15位身份证
        private static string ConvertSfzhm18To15(string sfzhm)
        {
            // A match needs 6 digits, 19 or 20, two year digits, a month from 01 to 12, a day from
            // 01 to 31, 3 digits and a final digit or x/X, 18 in all. The result keeps characters
            // 0-5 and 8-16: the first six digits, the two-digit year, month, day and the three
            // digits, 15 characters. The century and the final character are dropped. Any value
            // that does not match, including a 15-character one, is returned unchanged.
            if (Regex.IsMatch(sfzhm, "^[0-9]{6}(19|20)[0-9]{2}((0[1-9])|(1[0-2]))((0[1-9])|([12][0-9])|(3[01]))[0-9]{3}[0-9xX]$"))
                return sfzhm.Substring(0, 6) + sfzhm.Substring(8, 9);
            else
                return sfzhm;
        }
        #endregion
    }
}
