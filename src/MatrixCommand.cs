/*
 * Writes a grid of values back to records, with each grid row used as one update: the key columns
 * pick the record and the other columns give the new values. The constructors count key and value
 * columns, and they reject a grid whose keys repeat or are empty before any command is built.
 * After that there are two ways to run it. Execute builds one UpdateCommand per grid row and
 * caches each one in _Commands, so the check methods and Execute share them. ExecuteInTable copies
 * the grid into a newly created table, runs a single update joined to that table, and then drops
 * it. Every WHERE comes from the same key format, joined with the runtime clause.
 */
using System;
using Fetch.Common;
using System.Collections;
using System.Data;
using Fetch.DatabaseAccess;
using Salary.DataConfig;
using Salary.Common;
using Salary.Common.Time;
using Salary.Common.Field;
using Salary.Common.Context;
using Salary.Common.DataSqlHelper;
using Salary.Common.Exprescion;
using System.Data.Common;

namespace Salary.DataAccess
{
    public class MatrixCommand
    {
        /// <summary>
        /// Stays null when no exeInfo is passed in and the caller has no ExeInfoContainer; whatever
        /// it holds is handed to every UpdateCommand built here.
        /// </summary>
        CommandExeInformation _ExeInfo = null;
        bool hasTable = true;

        /// <summary>
        /// Column descriptions in grid order; CheckUnique uses the same index for the columns of
        /// its checking table.
        /// </summary>
        ICommandColumn[] _Cols;

        IMatrix _Matrix;
        RuntimeInfo _Info;
        ICommandCaller _Caller;
        Update _Update;

        /// <summary>
        /// A column counts as a key only when it is flagged as a key and has a ColumnField; every
        /// other column, including one with no field, adds to SetCount.
        /// </summary>
        int KeyCount = 0;
        int SetCount = 0;

        public MatrixCommand(IMatrix matrix, ICommandColumn[] cols, RuntimeInfo info,
           ICommandCaller caller,string message, Update update)
        {
            _Cols = cols;
            _Info = info;
            
            for(int i =0;i<_Cols.Length;i++)
            {
                if(_Cols[i].IsKeyColumn && _Cols[i].ColumnField != null )
                {
                    KeyCount++;
                }
                else
                {
                    SetCount++;
                }
            }
            // Both counts are required, so a grid with only keys or only values throws here.
            if (KeyCount == 0 || SetCount == 0)
                throw new Exception("至少有一个关键列和赋值列。");
            
            _Matrix = matrix;
            _Update = update;
            _Caller = caller;

            // Runs before any SQL is built, so a grid with repeated or empty keys throws from the
            // constructor itself.
            CheckUnique();

            if(_Caller.ExeInfoContainer != null)
                _ExeInfo = new CommandExeInformation(_Caller.ExeInfoContainer, message);
            hasTable = true;
            // One slot per grid row, filled lazily by LineCommand.
            _Commands =new UpdateCommand[matrix.RowCount];
        }
        public MatrixCommand(IMatrix matrix, ICommandColumn[] cols, RuntimeInfo info,
           ICommandCaller caller,  Update update,CommandExeInformation exeInfo)
        {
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

            _Matrix = matrix;
            _Update = update;
            _Caller = caller;

            CheckUnique();
            // A passed-in exeInfo takes precedence. Otherwise one with an empty message is made
            // from the caller's container, and if there is no container the field stays null.
            if (exeInfo != null)
                _ExeInfo = exeInfo;
            else if(_Caller.ExeInfoContainer != null)
                _ExeInfo = new CommandExeInformation(_Caller.ExeInfoContainer, "");
            
            hasTable = true;
            _Commands = new UpdateCommand[matrix.RowCount];
        }


        /// <summary>
        /// All database work here goes through the Update's context, which lineWhereFormat,
        /// BuildTempTable and DropTempTable all rely on.
        /// </summary>
        Context _Context
        {
            get
            {
                return _Update.Context;
            }
        }

        string _lineWhereFormat = "";

        /// <summary>
        /// Builds one numbered placeholder per key field, in column order, and caches the result.
        /// For keys emp_id and item and a runtime clause dept = 3 it yields (emp_id = {0} and item
        /// = {1}) and (dept = 3). LineCommand and TotalCommand fill the placeholders with
        /// string.Format, so their keys arrays must follow this same loop order.
        /// </summary>
        string lineWhereFormat
        {
            get
            {
                if (_lineWhereFormat == "")
                {
                    _lineWhereFormat = "";
                    int p = 0;
                    for (int i = 0; i < _Cols.Length; i++)
                    {
                        // Like the key arrays below, only key columns with a ColumnField count,
                        // and the record's side is that field.
                        if (_Cols[i].IsKeyColumn && _Cols[i].ColumnField != null)
                        {
                            if (p > 0) _lineWhereFormat += " and ";
                            _lineWhereFormat += _Cols[i].ColumnField.FieldName + " = {" + p + "}";
                            p++;
                        }
                    }
                    if (infmWhere != "")
                    {
                        _lineWhereFormat = "(" + _lineWhereFormat + ") and (" + infmWhere + ")";
                    }
                }
                return _lineWhereFormat;
            }
        }

        string _infoWhere ="";
        /// <summary>
        /// Caches the trimmed runtime clause. An empty clause is not cached, so Clause is asked
        /// again on each access.
        /// </summary>
        string infmWhere
        {
            get
            {
                if (_infoWhere == "")
                {
                    _infoWhere = _Info.Clause(_Context).Trim();
                }

                return _infoWhere;
            }
        }
        
        
        /// <summary>
        /// Builds the single update used by ExecuteInTable. Each value field is set from the temp
        /// column of the same name, and each key placeholder becomes tableName.ColumnName, giving
        /// for example emp_id = Temp….emp_id. It must run after BuildTempTable has set tableName,
        /// because AddExtTable joins that table into the update.
        /// </summary>
        UpdateCommand TotalCommand()
        {
            UpdateCommand command = new UpdateCommand(_Caller, _Info.Time, _Update,_ExeInfo);
            string[] keys = new string[KeyCount];

            int j = 0;
            for (int i = 0; i < _Cols.Length; i++)
            {
                if (_Cols[i].ColumnField != null)
                {
                    if (_Cols[i].IsKeyColumn)
                    {
                        keys[j] =tableName+"."+ _Cols[i].ColumnName;
                        j++;
                    }
                    else
                    {
                        command.Set(_Cols[i].ColumnField, new Expression(tableName+"."+_Cols[i].ColumnName));
                    }
                }
            }
            command.Where = new Expression(string.Format(lineWhereFormat,keys));
            command.AddExtTable(tableName);
            return command;
        }
        UpdateCommand[] _Commands;
        /// <summary>
        /// Builds the update for grid row index, which is matrix row index + 1 because the matrix
        /// is read from 1. Key cells become literal SQL through GenerateExpression with the column
        /// type, and a cell that yields no expression is written as null. Value cells are passed to
        /// Set as they are. Later calls with the same index return the cached command.
        /// </summary>
        UpdateCommand LineCommand(int index)
        {
            if (_Commands[index] != null)
                return _Commands[index];

            UpdateCommand command = new UpdateCommand(_Caller,_Info.Time,_Update, _ExeInfo);
            string[] keys = new string[KeyCount];

            int j = 0;
            for (int i = 0; i < _Cols.Length; i++)
            {
                if (_Cols[i].ColumnField != null)
                { 
                    if (_Cols[i].IsKeyColumn)
                    {
                        Expression exp =
                            Expression.GenerateExpression(_Matrix[index + 1, _Cols[i].ColumnName],_Cols[i].ColumnDataType);
                        if (exp == null)
                            exp = new Expression("null");

                        keys[j] = exp.Exp;
                        j++;
                    }
                    else
                    {
                        command.Set(_Cols[i].ColumnField, _Matrix[index + 1, _Cols[i].ColumnName]);
                    }
                }
            }
            command.Where =new Expression(string.Format(lineWhereFormat,keys));
            _Commands[index] = command;
            return command;
        }

        /// <summary>
        /// Sums the counts returned by each row's update, in grid order. Commands already built by
        /// CheckNoEffect or CheckMultiEffect are reused, not rebuilt.
        /// </summary>
        public long Execute()
        {
            long i = 0;
            for (int r = 0; r < _Commands.Length; r++)
            {
                LineCommand(r);
                i += _Commands[r].Execute();
            }
            return i;
        }
        /// <summary>
        /// Returns 0 without touching the database when BuildTempTable refuses. Otherwise the temp
        /// table exists only for this one update and is dropped right after it.
        /// </summary>
        public long ExecuteInTable()
        {
            if (!BuildTempTable())
                return 0;
            UpdateCommand _Command = TotalCommand();
            long i = _Command.Execute();
            DropTempTable();
            return i;
        }


        /// <summary>
        /// Returns the 0-based grid rows whose update fails Check, or an empty array when every row
        /// passes.
        /// </summary>
        public int[] CheckNoEffect()
        {
            ArrayList arr = new ArrayList();
            for (int r = 0; r < _Commands.Length; r++)
            {
                LineCommand(r);
                if (!_Commands[r].Check())
                    arr.Add(r);
            }
            return (int[])arr.ToArray(typeof(Int32));
        }
        /// <summary>
        /// Returns the 0-based grid rows whose update passes Check but reports AffectedSingle as
        /// false.
        /// </summary>
        public int[] CheckMultiEffect()
        {
            ArrayList arr = new ArrayList();
            for (int r = 0; r < _Commands.Length; r++)
            {
                LineCommand(r);
                if (_Commands[r].Check() && !_Commands[r].AffectedSingle)
                    arr.Add(r);
            }
            return (int[])arr.ToArray(typeof(Int32));
        }


        /// <summary>
        /// Loads the grid into an in-memory table whose primary key is the key columns, so
        /// DataTable enforces the rules. A repeated key raises ConstraintException and an empty key
        /// raises NoNullAllowedException; each is rethrown with the 1-based row number. Columns are
        /// named col1, col2, … and filled by position, so row[j] matches _Cols[j]. The method
        /// either throws or returns true.
        /// </summary>
        private bool CheckUnique()
        {
            DataSet set = new DataSet();
            set.Tables.Add(new System.Data.DataTable());
            DataColumn[] keys = new DataColumn[KeyCount];
            int j = 0;
            for (int i = 0; i < _Cols.Length; i++)
            {
                DataColumn col = set.Tables[0].Columns.Add("col"+(i+1).ToString(), _Cols[i].ColumnDataType.Type); 
                if (_Cols[i].IsKeyColumn && _Cols[i].ColumnField != null)
                {
                    keys[j++] = col;
                    col.AllowDBNull = false;
                }
                else
                    col.AllowDBNull = true;
            }
            set.Tables[0].PrimaryKey = keys;
            int r = 0;
            try
            {
                for (r = 0; r < _Matrix.RowCount; r++)
                {
                    DataRow row = set.Tables[0].NewRow();
                    for (j = 0; j < _Cols.Length; j++)
                    {
                        if (_Cols[j].ColumnField != null)
                        {
                            // A cell whose runtime type differs from the column type is rebuilt
                            // from its text with FromString. A null result is stored as DBNull,
                            // which on a key column counts as empty.
                            object value = _Matrix[r + 1, _Cols[j].ColumnName];
                            if (value == null)
                                row[j] = DBNull.Value;
                            else if (value.GetType().FullName == _Cols[j].ColumnDataType.Type.FullName)
                                row[j] = value;
                            else
                            {
                                value = _Cols[j].ColumnDataType.FromString(value.ToString());
                                if (value == null) value = DBNull.Value;
                                row[j] = value;
                            }
                        }
                    }
                    set.Tables[0].Rows.Add(row);
                }
            }
            catch (ConstraintException e)
            {
                throw new Exception("第" + (r+1)  + "行提供修改的数据中关键列数据有重复",e);
            }
            catch (NoNullAllowedException e)
            {
                throw new Exception("第" + (r + 1) + "行提供修改的数据中关键列数据有空",e);
            }
            

            return true;
        }


        /// <summary>
        /// Creates a table named Temp followed by the 32 hex digits of a new Guid, with the key and
        /// value columns. It then copies every grid row into that table within the context's
        /// transaction.
        /// </summary>
        bool BuildTempTable()
        {
            // Returns false if a table name is already set, so a second ExecuteInTable on the same
            // instance does nothing and returns 0.
            if (tableName != "")
                return false;
            Guid id = Guid.NewGuid();
            tableName = "Temp" + id.ToString("N");
            TableBuilder builder = new TableBuilder(tableName);

            ArrayList tps = new ArrayList();
            for(int i=0;i<_Cols.Length;i++)
            {
                if(_Cols[i].ColumnField != null )
                {
                    if (_Cols[i].IsKeyColumn)
                    {
                        builder.AddKeyColumn(
                            _Cols[i].ColumnName,
                            _Cols[i].ColumnDataType, "");
                        // tps keeps each column's type in the order the columns were added. The
                        // copy loop below reads it by the filled table's column position, so the
                        // two orders must agree.
                        tps.Add(_Cols[i].ColumnDataType);
                    }
                    else
                    {
                        builder.AddColumn(_Cols[i].ColumnName,
                            _Cols[i].ColumnDataType, "",
                            true);
                        tps.Add(_Cols[i].ColumnDataType);
                    }
                }
            }
            builder.BuildTable(_Context);


            DataSet set = new DataSet();
            IDbCommand command = _Context.GetCommand();
            _Context.db.Fill(command, set,tableName);
            for (int i = 0; i < _Matrix.RowCount; i++)
            {
                DataRow row = set.Tables[0].NewRow();
                for (int j = 0; j < set.Tables[0].Columns.Count; j++)
                {
                    string field = set.Tables[0].Columns[j].ColumnName;
                    object value = _Matrix[i + 1, field];
                    SupportedType type = (SupportedType)tps[j];
                    // Text in a non-string column is converted before storing. Empty text becomes
                    // null for DateTime and 0 for any other type, other text is parsed with
                    // FromString, and null is then stored as DBNull.
                    if (value != null && value is string && type != SupportedType.String)
                    {
                        if (((string)value) == "")
                        {
                            if (type == SupportedType.DateTime)
                                value = null;
                            else
                                value = 0;
                        }
                        else
                            value = type.FromString((string)value);
                    }
                    if (value == null)
                        value = DBNull.Value;
                    row[j] = value;

                }
                set.Tables[0].Rows.Add(row);
            }
            _Context.db.Update(_Context.Connection, set.Tables[0], _Context.GetTransaction());
            
            return true;
        }
        /// <summary>
        /// Drops only a table this instance created; the name is not cleared afterwards.
        /// </summary>
        void DropTempTable()
        {
            if (tableName != "")
            {
                _Context.ExecuteNonQuery("drop table " + tableName);
            }
        }


        /// <summary>
        /// Empty until BuildTempTable runs. Its value decides whether a temp table exists for
        /// TotalCommand and DropTempTable.
        /// </summary>
        private string tableName = "";
    }
}
