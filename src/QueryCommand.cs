/*
 * Updates records from the result of a caller's query: the query's key columns pick the record and
 * its other columns give the new values. The constructor requires a current-version time scope and
 * at least one key and one value column. It also runs the query once to match its result columns
 * against the descriptions. Execute joins the query as derived table q, adds a list of ids as t
 * when a runtime clause exists, and runs one UpdateCommand.
 */
using System;
using System.Text;
using Fetch.Common;
using System.Data;
using Salary.Common.Field;
using Salary.Common.Time;
using Salary.Common;
using Salary.Common.Exprescion;
using Salary.Common.Context;

namespace Salary.DataAccess
{
    public class QueryCommand
    {
        ICommandColumn[] _Cols;
        TimeScope _Time;
        string _SQL;


        RuntimeInfo _Info;
        ICommandCaller _Caller;
        Update _Update;

        int KeyCount = 0;
        int SetCount = 0;

        public QueryCommand(string sql,ICommandColumn[] cols, TimeScope time,RuntimeInfo info, 
            ICommandCaller caller, Update update,string message)
        {
            if (!time.IsCurrentVersion(update.Context))
                throw new Exception("必须提供当前版本时间范围");

            _Time = time;
            _Cols = cols;
            _Info = info;

            for (int i = 0; i < _Cols.Length; i++)
            {
                if (_Cols[i].IsKeyColumn && _Cols[i].ColumnField != null)
                {
                    KeyCount++;
                }
                else
                {
                    SetCount++;
                }
            }
            if (KeyCount == 0 || SetCount == 0)
                throw new Exception("至少有一个关键列和赋值列。");

            _SQL = sql;
            _Update = update;
            _Caller = caller;

            if (_Caller.ExeInfoContainer != null)
                _ExeInfo = new CommandExeInformation(_Caller.ExeInfoContainer, message);

            // Runs the query against the database during construction, and may overwrite the
            // descriptions' column names.
            CheckCol();
        }
        CommandExeInformation _ExeInfo = null;

        Context _Context
        {
            get
            {
                return _Update.Context;
            }
        }


        /// <summary>
        /// Compares the result's schema with the descriptions by position: the count and each type
        /// must agree, and each description takes the query's column name. A query that returns no
        /// rows is not checked at all.
        /// </summary>
        void CheckCol()
        {
            _Context.ExecuteReader(_SQL);
            // The reader is closed before the checks, so a refused query leaves the context usable.
            System.Data.DataTable table = _Context.Reader.Read() ? _Context.Reader.GetSchemaTable() : null;
            _Context.Reader.Close();
            if (table != null)
            {
                if (table.Rows.Count != _Cols.Length)
                    throw new Exception("提供的查询与列说明不符。");
                for (int i = 0; i < _Cols.Length; i++)
                {
                    if (_Cols[i].ColumnDataType.Type != (Type)table.Rows[i]["DataType"])
                        throw new Exception("提供的查询列的数据类型与列说明的数据类型不符。");
                    if (table.Rows[i]["ColumnName"] != null)
                        _Cols[i].ColumnName = (string)table.Rows[i]["ColumnName"];
                }
            }
        }
        UpdateCommand _Command;

        /// <summary>
        /// Builds a fresh update on each call. For key emp_id and value salary it produces the
        /// condition emp_id=q.emp_id and sets salary from q.salary. A description with no name uses
        /// q.col followed by its 1-based position.
        /// </summary>
        public long Execute()
        {

            _Command = new UpdateCommand(_Caller, _Time, _Update, _ExeInfo);
            _Command.AddExtTable("(" + _SQL + ")","q");


            StringBuilder cmdSQL = new StringBuilder();
            string s = "";
            for (int i = 0; i < _Cols.Length; i++)
            {
                string str = "q."+ _Cols[i].ColumnName;
                if (string.IsNullOrEmpty(_Cols[i].ColumnName))
                    str = "q.col" + (i + 1).ToString();
                if (_Cols[i].ColumnField != null)
                {
                    if (_Cols[i].IsKeyColumn)
                    {
                        cmdSQL.Append(s);
                        cmdSQL.Append(_Cols[i].ColumnField.FieldName);
                        cmdSQL.Append("=");
                        cmdSQL.Append(str);
                        s = " and ";
                    }
                    else
                    {
                        _Command.Set(_Cols[i].ColumnField, new Expression(str));
                    }
                }
            }
            string strWhere = _Info.Clause(_Update.Context);
            // With a runtime clause, the ids it selects are joined as t on every EmployeeUnFix key
            // field. These conditions are appended after the key conditions, which are always
            // present because KeyCount is at least one.
            if (strWhere != "")
            {
                string p = "(" + _Info.QuickIDsSQL(Salary.Common.Field.DataTable.EmployeeUnFix, _Context, false)+")";
                for (int j = 0; j < Salary.Common.Field.DataTable.EmployeeUnFix.KeyFields.Length; j++)
                {

                    cmdSQL.Append(" and ");
                    cmdSQL.Append(Salary.Common.Field.DataTable.EmployeeUnFix.KeyFields[j].FieldName);
                    cmdSQL.Append("=t.");
                    cmdSQL.Append(Salary.Common.Field.DataTable.EmployeeUnFix.KeyFields[j].FieldName);

                }
                _Command.AddExtTable(p, "t");
            }
            _Command.Where = new Expression(cmdSQL.ToString());
            long rev =_Command.Execute();
            return rev;
        }

    }
}
