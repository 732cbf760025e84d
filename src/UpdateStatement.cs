using System;
using System.Collections;
using System.Data;
using System.Text;
using Fetch.Common;
using Salary.Common.Exprescion;
using Salary.Common.Field;
using Salary.Common.Time;
using DataTable = Salary.Common.Field.DataTable;

namespace Salary.DataAccess
{
    /// <summary>
    /// The part of an UpdateCommand that changes one table (the Target): it works out the new
    /// value of each item for each record that the command's condition selects, and writes the
    /// values that differ as a new version of the record, logging each change.
    /// </summary>
    public class UpdateStatement
    {
        internal UpdateCommand _Command;
        internal UpdateItemCollection _Items = new UpdateItemCollection();
        private TimeScope _Time;
        private DataTable _Target;

        /// <summary>
        /// Set by BeUpdated: true when no record is selected, and AffectedSingle when at most one.
        /// </summary>
        public bool AffectedSingle = true;
        public bool Losted = true;

        public UpdateStatement(UpdateCommand command, TimeScope time)
        {
            _Command = command;
            _Time = time;
        }

        /// <summary>
        /// The table of the first field set.
        /// </summary>
        public DataTable Target
        {
            get { return _Target; }
        }

        /// <summary>
        /// Sets a field to an expression; a field set again takes the new expression.
        /// </summary>
        public void Set(DataField field, Expression exp)
        {
            if (_Target == null) _Target = field.Table;
            UpdateItem item = new UpdateItem();
            item.Field = field;
            item.Exp = exp;
            _Items.Remove(item);
            _Items.Add(item);
        }

        /// <summary>
        /// The selected records, by key: the key values followed by each item's new value.
        /// A record given two different sets of values throws DateUpdateAmbiguousException.
        /// </summary>
        private ArrayList Select()
        {
            UpdateCommand cmd = _Command;
            Salary.Common.Context.Context context = cmd.Context;
            StringBuilder list = new StringBuilder();
            DataField[] keys = _Target.KeyFields;
            for (int i = 0; i < keys.Length; i++)
            {
                list.Append(i > 0 ? "," : "").Append(_Target.TableName).Append('.').Append(keys[i].FieldName);
            }
            for (int i = 0; i < _Items.Count; i++)
            {
                list.Append(",(").Append(_Items[i].Exp.ToSql(context)).Append(')');
            }
            WhereBuilder wb = new WhereBuilder();
            wb.AddAnd(cmd.Where.ToSql(context));
            wb.AddAnd(cmd.TC.BuildRelationSql());
            wb.AddAnd(cmd.TC.BuildTimeSql(_Time, context));
            wb.AddAnd(cmd.TC.BuildVersionSql(_Time, context));
            StringBuilder from = new StringBuilder(cmd.TC.FromTableString());
            for (int i = 0; i < cmd._additionalTable.Count; i++)
            {
                from.Append(',').Append(cmd._additionalTable[i].Name).Append(' ').Append(cmd._additionalTable[i].Value);
            }
            string sql = cmd.TC.AttachFieldPrefix("select " + list) + " from " + from + cmd.TC.AttachFieldPrefix(wb.EndString());

            ArrayList rows = new ArrayList();
            Hashtable byKey = new Hashtable();
            using (IDataReader reader = context.GetCommand(sql).ExecuteReader())
            {
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    string key = string.Join(",", Array.ConvertAll(values, v => Convert.ToString(v)), 0, keys.Length);
                    object[] first = (object[])byKey[key];
                    if (first == null)
                    {
                        byKey[key] = values;
                        rows.Add(values);
                        continue;
                    }
                    for (int i = keys.Length; i < values.Length; i++)
                    {
                        if (!PowerTools.ObjectCompare(first[i], values[i])) throw new DateUpdateAmbiguousException(this, first, values);
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Finds the records to change without changing them.
        /// </summary>
        public void BeUpdated()
        {
            int n = Select().Count;
            Losted = n == 0;
            AffectedSingle = n <= 1;
        }

        /// <summary>
        /// Writes the new values; returns the number of record versions changed. A version
        /// implemented today is changed in place; an older one is closed yesterday and a copy
        /// with the new values is implemented today.
        /// </summary>
        public long Execute()
        {
            UpdateCommand cmd = _Command;
            Salary.Common.Context.Context context = cmd.Context;
            DateTime today = TimeController.CurrentDate(context);
            DataField[] keys = _Target.KeyFields;
            long changed = 0;
            string where = "";
            for (int i = 0; i < keys.Length; i++)
            {
                where += keys[i].FieldName + "=@p" + i + " and ";
            }
            foreach (object[] values in Select())
            {
                IDbCommand select = context.GetCommand("select * from " + _Target.TableName + " where " + where
                    + _Time.TableTimeString(_Target.TableName, context) + " and " + _Time.TableVersionString(_Target.TableName, context), values);
                DataSet ds = new DataSet();
                context.db.Fill(select, ds, _Target.TableName);
                System.Data.DataTable table = ds.Tables[_Target.TableName];
                foreach (DataRow row in table.Select())
                {
                    DataRow target = row;
                    for (int i = 0; i < _Items.Count; i++)
                    {
                        string name = _Items[i].Field.FieldName;
                        object value = values[keys.Length + i];
                        if (value != DBNull.Value && value.GetType() != table.Columns[name].DataType)
                        {
                            value = Convert.ChangeType(value, table.Columns[name].DataType, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        object old = row[name];
                        if (PowerTools.ObjectCompare(old, value)) continue;
                        if (target == row && (DateTime)row["implement_date"] != today)
                        {
                            target = table.NewRow();
                            target.ItemArray = row.ItemArray;
                            target["implement_date"] = today;
                            target["disable_date"] = TimeController.MaxDate();
                            row["disable_date"] = today.AddDays(-1);
                            table.Rows.Add(target);
                        }
                        target[name] = value;
                        Log(row, _Items[i].Field, Convert.ToString(value), Convert.ToString(old));
                    }
                    if (target != row || row.RowState == DataRowState.Modified) changed++;
                }
                context.db.Update(context.Connection, table, context.GetTransaction());
            }
            return changed;
        }

        private void Log(DataRow row, DataField field, string newValue, string oldValue)
        {
            int id1 = (int)row[row.Table.Columns.Contains("emp_id") ? "emp_id" : "dept_id"];
            int id2 = _Target == DataTable.Section ? (int)row["sec_id"] : 0;
            _Command.Update.AddLog(_Target, field, id1, id2, newValue, oldValue, _Time, _Command.Caller);
            if (_Command.ExeInformation != null)
            {
                _Command.ExeInformation.AddDetail(field, id1, id2, newValue, oldValue, _Time.FromDate, _Time.ToDate);
            }
        }
    }
}
