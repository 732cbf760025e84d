using System;
using System.Data;
using Salary.Common.Time;
using DataTable = Salary.Common.Field.DataTable;

namespace Salary.DataAccess
{
    public partial class DataObject
    {
        /// <summary>
        /// Saves the object: a new one is inserted, taking the next free key when its key is 0 or
        /// int.MaxValue; for a loaded one the changes gathered since BeginUpdate are run.
        /// Objects that load only some fields save nothing.
        /// </summary>
        public virtual void EndUpdate()
        {
            if (NeededFields != null) return;
            if (_DS.Tables[_FixTable.TableName].Rows[0].RowState == DataRowState.Added)
            {
                if (ids[0] == 0 || ids[0] == int.MaxValue)
                {
                    ids[0] = MAXID(_FixTable, ids, _Context);
                    _DS.Tables[_FixTable.TableName].Rows[0][_FixTable.KeyFields[0].FieldName] = ids[0];
                    if (_UnFixTable != null)
                    {
                        _DS.Tables[_UnFixTable.TableName].Rows[0][_UnFixTable.KeyFields[0].FieldName] = ids[0];
                    }
                }
                _Context.db.Update(_Context.Connection, _DS, _Context.GetTransaction());
            }
            else if (_Command != null)
            {
                _Command.Execute();
                _Command = null;
            }
        }

        /// <summary>
        /// Ends the record in the current version, in both tables: a version implemented today is
        /// deleted, an older one is closed yesterday.
        /// </summary>
        public virtual void Delete()
        {
            DateTime today = TimeController.CurrentDate(_Context);
            TimeScope current = new TimeScope(_Time.FromDate, _Time.ToDate, _Context);
            foreach (DataTable table in new DataTable[] { _FixTable, _UnFixTable })
            {
                if (table == null) continue;
                string where = "";
                object[] values = new object[table.KeyFields.Length + 2];
                for (int i = 0; i < table.KeyFields.Length; i++)
                {
                    where += table.KeyFields[i].FieldName + "=@p" + i + " and ";
                    values[i] = ids[i];
                }
                where += current.TableTimeString(table.TableName, _Context) + " and " + current.TableVersionString(table.TableName, _Context);
                values[values.Length - 2] = today;
                values[values.Length - 1] = today.AddDays(-1);
                int n = table.KeyFields.Length;
                _Context.GetCommand("delete from " + table.TableName + " where " + where + " and implement_date=@p" + n, values).ExecuteNonQuery();
                _Context.GetCommand("update " + table.TableName + " set disable_date=@p" + (n + 1) + " where " + where + " and implement_date<@p" + n, values).ExecuteNonQuery();
            }
        }
    }
}
