/*
 * Restores employees for a span of months by writing two new records for each id. The records
 * cover the first day of fromDate's month to the last day of toDate's month, take effect on the
 * current date and run to the maximum date. The fixed record is a copy of the employee's latest
 * fixed row. The unfixed record is built in SQL from the latest unfixed row that was in force over
 * the whole span, with each non-fixed field either copied, taken from another expression, or
 * reset. The SQL for each employee type is built once and reused for later ids of the same type.
 */
namespace Salary.DataAccess
{
    using Fetch.Common;
    using Salary.Common;
    using Salary.Common.Context;
    using Salary.Common.Exprescion;
    using Salary.Common.Field;
    using Salary.Common.Etype;
    using Salary.Common.Time;
    using Salary.DataConfig.Field;
    using System;
    using System.Collections.Specialized;
    using System.Data;
    /// <summary>
    /// 对象恢复
    /// </summary>
    public class ObjectRestore
    {
        /// <summary>
        /// 恢复
        /// </summary>
        public static bool Restore(DataTableCategoryEnum c,int []empids,  DateTime fromDate, DateTime toDate,Context context)
        {
            // For the Employee category the array needs at least two ids and a nonzero second id,
            // or the method throws before anything is written.
            if (c == DataTableCategoryEnum.Employee )
            {
                if (empids.Length < 2 || empids[1] == 0)
                    throw new Exception("单位ID为空");
            }

            fromDate = PowerTools.FirstDayOfMonth(fromDate);
            toDate = PowerTools.LastDayOfMonth(toDate);
            System.DateTime earliestDate = TimeController.CurrentDate(context);

            string	employeefixbyDate= "select etype_id from employeefix where end_date>=bgn_date and implement_date<=" + context.db.DBString(fromDate) +
                          " and emp_id={0} order by bgn_date desc";
            // Maps each employee type to its insert SQL and select SQL joined by |, so neither
            // string may contain that character.
            ListDictionary entpids = new ListDictionary();
            for (int i = 0; i < empids.Length; i++)
            {
                object obj1 = context.ExecuteScalar(string.Format(employeefixbyDate, empids[i]));
                // Ids handled earlier stay written when a later id has no fixed record and false
                // is returned.
                if (obj1 == null)
                    return false;
                int etype = (int)obj1;
                string strDeleteSQl;
                string strSQL;
                if (!entpids.Contains(etype))
                {
                     strSQL = "select * from employeefix where end_date>=bgn_date and implement_date<=" + context.db.DBString(fromDate) +
                        " and emp_id={0} order by bgn_date desc";

                    FieldCollection fds = FieldDictionary.GetFields(Salary.Common.Field.DataTable.EmployeeUnFix, new EtypeData(etype), new TimeScope(context), context);
                    
                    strDeleteSQl = "insert into employeeUnfix (emp_id";
                    strDeleteSQl += ",bgn_date,end_date,implement_date,disable_date";

                    for (int j = 0; j < fds.Count; j++)
                    {
                        if (fds[j].IsFix)
                            continue;
                            
                        strDeleteSQl += ","+fds[j].FieldName ;
                    }
                    strDeleteSQl += ")";
                    // Checked branch by branch, each non-fixed field adds exactly one select item.
                    // A field in use with a TransferFrom that is set and not 0 adds that
                    // expression. A field not in use, or with TransferFrom 0, adds 0, empty text
                    // or null depending on its type. A field in use with no TransferFrom adds the
                    // field itself. This keeps the select list aligned with the insert column
                    // list.
                    string sqlstr = "Select top 1 emp_id";
                    sqlstr += "," + context.db.DBString(fromDate) +"," + context.db.DBString(toDate) + "," + context.db.DBString(earliestDate) + "," + context.db.DBString(TimeController.MaxDate());
                    for (int j = 0; j < fds.Count; j++)
                    {
                        if (fds[j].IsFix)
                            continue;
                        if (fds[j].InUse && fds[j].TransferFrom != null && fds[j].TransferFrom != "" && fds[j].TransferFrom != "0")
                        {
                            sqlstr += ","+ fds[j].TransferFrom.Trim();
                        }
                        if (!fds[j].InUse || fds[j].TransferFrom == "0")
                        {
                            if (fds[j].DataType == SupportedType.Decimal || fds[j].DataType == SupportedType.Int)
                            {
                                sqlstr +=",0" ;
                            }
                            else if (fds[j].DataType == SupportedType.String)
                            {
                                sqlstr += ",''" ;
                            }
                            else
                            {
                                sqlstr += ",null";
                            }


                        }
                        if (fds[j].InUse)
                            if (fds[j].TransferFrom == null || fds[j].TransferFrom == "")
                                sqlstr += ","+ fds[j].FieldName ;


                    }
                    // Takes the latest unfixed row that began and was implemented by fromDate and
                    // is still enabled after toDate; if none matches, the insert adds no row.
                    sqlstr +=" from employeeunfix where emp_id={0} and bgn_date<=" + context.db.DBString(fromDate) + " and implement_date<=" + context.db.DBString(fromDate)   +
                        " and disable_date>" + context.db.DBString(toDate) + " order by bgn_date desc"; 
                    strDeleteSQl +=sqlstr;
                    entpids[etype] = strDeleteSQl + "|" + strSQL;
                }
                else
                {
                    strDeleteSQl =((string)entpids[etype]).Split("|".ToCharArray())[0];
                    strSQL =((string)entpids[etype]).Split("|".ToCharArray())[1]; 
                }
                strSQL  =     string.Format(strSQL, empids[i]);
                DataSet data = new DataSet();
                IDbCommand cmd = context.GetCommand();
                // Only the schema of the fixed table is loaded, so the DataSet starts empty and
                // the copied row is saved as an insert.
                context.db.FillSchema(cmd,  SchemaType.Source,
                    data, Salary.Common.Field.DataTable.EmployeeFix.TableName);

                DataRow row = null;
                context.ExecuteReader(strSQL );
                if (context.Reader.Read())
                {
                    row = data.Tables[Salary.Common.Field.DataTable.EmployeeFix.TableName].NewRow();
                    // The array is sized from the schema, so select * must return the table's
                    // columns in the same order.
                    object[] objs=new object[data.Tables[Salary.Common.Field.DataTable.EmployeeFix.TableName].Columns.Count];
                    context.Reader.GetValues(objs);
                    row.ItemArray = objs;
                    context.Reader.Close();
                }
                else
                {
                    context.Reader.Close();
                    return false;
                }
                row["bgn_date"] = fromDate;
                row["end_date"] = toDate;
                row["implement_date"] = TimeController.CurrentDate(context);
                row["disable_date"] = TimeController.MaxDate();
                data.Tables[Salary.Common.Field.DataTable.EmployeeFix.TableName].Rows.Add(row);
                // The fixed record is saved before the unfixed insert runs, and both go through
                // the context's transaction.
                context.db.Update(context.Connection, data, context.GetTransaction());
                context.ExecuteNonQuery(string.Format(strDeleteSQl,empids[i]));

            }
            return true;
        }
    }
}
