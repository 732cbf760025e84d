/*
 * Builds a readable Chinese change message from the values stored in this item: the changed field,
 * one or two IDs, the start period, and the new and old values. The field's table decides which
 * name columns to query: employee, department or section. The code then looks up the field's
 * description for that period. The composed text goes to Set before the base Translate runs. An
 * item whose TranslatedMessage is already non-empty is left untouched.
 */
namespace Salary.DataAccess
{
    /// <summary>
    /// 这个类是为CommandExecuteInformation所作的
    /// </summary>
    public class CommandExeInformationItemTranslator : Salary.Common.ExecuteInfo.ExecuteInfoTranslator
    {
        public CommandExeInformationItemTranslator(System.Xml.XmlElement xml):base(xml)
        {
        }

        public override void Translate(Salary.Common.Context.Context context)
        {
            // The clone is used only for the field dictionary lookup, which happens while the
            // reader on context is still open.
            Salary.Common.Context.Context fixContext=context.Clone();
            //如果已经转换过了
            if(this.Get("TranslatedMessage")!=string.Empty)
                return;
            #region //得到修改的情况
            System.Text.StringBuilder str_InnerMessage=new System.Text.StringBuilder();
            Fetch.Common.WhereBuilder where=new Fetch.Common.WhereBuilder();
            //被修改的字段
            string fld_name=this.Get("Field");
            //之一ID（如：EmpID、DepID、SectionID）
            int id=int.Parse(this.Get("ID1"));
            //部门ID
            int id2=int.Parse(this.Get("ID2"));
            Salary.Common.Field.DataField fld=new Salary.Common.Field.DataField(fld_name,"");
            //修改时期
            System.DateTime fromdate=Fetch.Common.DateFormat.Format(this.Get("FromDate"),"yyyy-MM");
            Salary.Common.Time.TimeScope ts=new Salary.Common.Time.TimeScope(fromdate,context);

            Salary.Common.DataSqlHelper.TableClause tableClause=new Salary.Common.DataSqlHelper.TableClause();
            System.Text.StringBuilder sbSelect=new System.Text.StringBuilder("Select ");
            // Only one of the three branches below can match, because each tests different table
            // values; a field in any other table adds no columns and no ID filter.
            if(fld.Table==Salary.Common.Field.DataTable.EmployeeFix || fld.Table==Salary.Common.Field.DataTable.EmployeeUnFix)
            {
                tableClause.AddTable(Salary.Common.Field.DataField.EmpName);
                // The employee branch is the only one that puts the type ID in column 1, which is
                // read later when the table is type related.
                tableClause.AddTable(Salary.Common.Field.DataField.EtypeID);
                sbSelect.Append(Salary.Common.Field.DataField.EmpName.FieldName).Append(",");
                sbSelect.Append(Salary.Common.Field.DataField.EtypeID.FieldName);
                where.AddAnd(string.Format("{0}={1}",Salary.Common.Field.DataField.EmpID.FieldName,id));
            }
            if(fld.Table==Salary.Common.Field.DataTable.DepartmentFix || fld.Table==Salary.Common.Field.DataTable.DepartmentUnFix)
            {
                tableClause.AddTable(Salary.Common.Field.DataField.DeptName);
                sbSelect.Append(Salary.Common.Field.DataField.DeptName.FieldName);
                where.AddAnd(string.Format("{0}={1}",Salary.Common.Field.DataField.DeptID.FieldName,id));
            }
            if(fld.Table==Salary.Common.Field.DataTable.Section)
            {
                tableClause.AddTable(Salary.Common.Field.DataField.DeptName);
                tableClause.AddTable(Salary.Common.Field.DataField.SecName);
                sbSelect.Append(Salary.Common.Field.DataField.DeptName.FieldName).Append(",");
                sbSelect.Append(Salary.Common.Field.DataField.SecName.FieldName);
                where.AddAnd(string.Format("{0}={1} and {2}={3}",Salary.Common.Field.DataField.DeptID.FieldName,id,Salary.Common.Field.DataField.SecID.FieldName,id2));
            }
            where.AddAnd(tableClause.BuildRelationSql());
            where.AddAnd(tableClause.BuildTimeSql(ts,context));
            where.AddAnd(tableClause.BuildVersionSql(ts,context)); 
            sbSelect.Append(" From ").Append(tableClause.FromTableString());
            sbSelect.Append(where.EndString());
            context.ExecuteReader(tableClause.AttachFieldPrefix(sbSelect.ToString()));
            // Only the first row is used; when no row comes back, Set is not called but the base
            // Translate still runs.
            if(context.Reader.Read())
            {
                string EmpName=context.Reader.GetString(0).Trim(); 
                // A section's name is the department name followed by the section name, with no
                // separator between them.
                if(fld.Table==Salary.Common.Field.DataTable.Section )
                    EmpName+=context.Reader.GetString(1).Trim();
                Salary.Common.Etype.EtypeData etype=new Salary.Common.Etype.EtypeData();
                if(fld.Table.EtypeRelated)
                    etype.ID=(int)context.Reader[1];
                else
                    etype.ID=0;
                // Uses the type ID so a type-dependent field resolves to the description defined
                // for that employee type.
                Salary.DataConfig.Field.Field FldDefine=Salary.DataConfig.Field.FieldDictionary.GetField(fld,etype,ts,fixContext);     
                fixContext.Close();

                //修改：XXX（人名） +Fromdate+的 字段名+为：新值+；原值：+旧值
                str_InnerMessage.Append("修改：").Append(EmpName.Trim()).Append(this.Get("FromDate")).Append("的").Append(FldDefine.FieldDesc.Trim());
                str_InnerMessage.Append("为：").Append(this.Get("NewValue")).Append("；原值：").Append(this.Get("OldValue"));
                this.Set(str_InnerMessage.ToString());
            }
            // The reader is closed whether or not a row was found.
            context.Reader.Close();
            #endregion
            base.Translate (context);

        }
    }
}
