/*
 * Builds and runs one change to current-version data at a target time. Set turns each field value
 * into an Expression, and SetExp groups the pairs into one UpdateStatement per target table,
 * adding new tables to TC. sbTC collects field names and expression text. Whenever _dirty is set,
 * sbTC and the Where text are scanned together for related fields, and those tables join TC before
 * Execute or Check. Execute runs the statements in order and sums their row counts; Check only
 * asks each statement about its effect.
 */
using System;
using System.Collections;
using System.Text;


using Salary.Common.Context;
using Salary.Common.Exprescion;
using Salary.Common.Field;
using Salary.Common.DataSqlHelper;
using Salary.Common.Time;

using Salary.WorkFlow;


using Fetch.Common;

using Salary.SystemFramework;

namespace Salary.DataAccess
{
	/// <summary>
	/// 修改命令。
	/// </summary>
	public class UpdateCommand
	{
        private Update                    _Update;
        private ICommandCaller            _Caller;
        private TimeScope                 _TargetTime;
		/// <summary>
		/// The default text is an always-true condition, used until Where is set.
		/// </summary>
		private Expression                _Where      = new Expression(" 1 = 1 ");
        public Expression                 Having;

        /// <summary>
        /// 表数据更新单元。
        /// </summary>
		private ArrayList                 _Statements;

        internal CommandExeInformation ExeInformation;

        public Update Update
        {
            get
            {
                return _Update;
            }
        }
        public ICommandCaller Caller
        {
            get
            {
                return _Caller;
            }
        }

        /// <summary>
        /// 会话。
        /// </summary>
        public Context Context
        {
            get
            {
                return this.Update.Context;
            }
        }

        
		/// <summary>
		/// 获取和设置更新条件。
        /// 设置条件以后，才能执行操作。
        /// 设置条件以后又修改，需要再进行重新操作。
		/// </summary>
		public Expression Where
		{
            get{return this._Where;}
			set
			{
				_Where = value;
				// Marks TC to be rebuilt from the new condition on the next Execute or Check.
				_dirty = true;
			}
        }


        public TableClause TC = new TableClause(); 

        public Fetch.Common.NameValueCollection _additionalTable = new Fetch.Common.NameValueCollection();

        /// <summary>
        /// Holds field names and expression text run together, one field followed by its
        /// expression. It is used only as text in which to find related fields.
        /// </summary>
        public StringBuilder sbTC = new StringBuilder();
        /// <summary>
        /// A pair that is already present is not added again; the one-argument form uses the table
        /// name as its own alias.
        /// </summary>
        public void AddExtTable(string table,string alias)
        {
            NameValue nv = new NameValue(table,alias);
            if(!this._additionalTable.Contains(nv))
            {
                this._additionalTable.Add(nv);
            }
        }
        public void AddExtTable(string table)
        {
            this.AddExtTable(table,table);
        }


        bool _dirty = false;
		/// <summary>
		/// 构造修改其，允许针对若干字段对进行联合修改。
		/// </summary>
		/// <param name="caller">调用者。</param>
		/// <param name="message">执行信息。</param>
        /// <param name="targetTime">目标时间。</param>
        /// <param name="update">修改会话。</param>
        public UpdateCommand(ICommandCaller caller,string message,TimeScope targetTime,Update update)
		{
            // Both constructors refuse a time scope that is not the current version for the
            // update's context.
            if(!targetTime.IsCurrentVersion(update.Context))
            {
                throw new Exception("只能修改当前版本数据");
            }

            if(caller!=null && caller.ExeInfoContainer!=null)
            {
                this.ExeInformation = new CommandExeInformation(caller.ExeInfoContainer,message);
            }

			this._Caller     = caller;
            this._Update   = update;
            this._TargetTime = targetTime;
            this._Statements = new ArrayList();
        }

        public UpdateCommand(ICommandCaller caller,TimeScope targetTime,Update update,CommandExeInformation exeInfo)
        {
            if(!targetTime.IsCurrentVersion(update.Context))
            {
                throw new Exception("只能修改当前版本数据");
            }

            this.ExeInformation = exeInfo;
            this._Caller     = caller;
            this._Update   = update;
            this._TargetTime = targetTime;
            this._Statements = new ArrayList();
        }

		/// <summary>
		/// 修改指定的字段。
		/// </summary>
		/// <param name="field">字段。</param>
		/// <param name="o">值。</param>
		/// <returns>成功返回真，否则返回假。</returns>
		public bool Set(DataField field,object o)
		{
            // Permission is checked against the workflow state before anything is recorded, so a
            // refused field throws rather than returning false.
            if(!WorkFlow.WorkFlow.Allow(this._Update.EC,"Field",field.FieldName,this._Update.Context))
            {
                throw new Exception("当前状态下不能修改项目：" + field.FieldName);
            }

            // Set before conversion, so a value that later fails to convert still marks the
            // command for rebuilding.
            _dirty = true;

			Expression exp = null;


            if(o is System.DBNull)
                o = null;

            // Missing values get type defaults: a string field gets an empty string, and an Int or
            // Decimal field gets 0. Any other type gets an Expression of null, so DBNull for a
            // date field becomes Expression("null") and goes straight to SetExp.
            if(o == null)
            {
                if(field.DataType == SupportedType.String)
                {
                    o = "";
                }
                else if(field.DataType == SupportedType.Int || field.DataType == SupportedType.Decimal)
                {
                    o = 0;
                }
                else
                {
                    o = new Expression("null");
                }

            }


            if(o is Expression)
            {
                this.SetExp(field,(Expression)o);
                return true;
            }
			
			// A value of a compatible type is converted directly, and a string is parsed for the
			// field type. Anything else leaves exp null, so Set returns false and records nothing.
			if(field.DataType.Compatible(o.GetType().FullName))
			{
				exp = Expression.GenerateExpression(o,field.DataType);
			}
            else if(o is string)
            {
                exp = Expression.GenerateExpression((string)o,field.DataType);
            }
			
			if(exp==null)
				return false;

			SetExp(field,exp);
				
			return true;
        }




        private void SetExp(DataField field,Expression exp)
        {

            this.sbTC.Append(field.FieldName);
            this.sbTC.Append(exp.Exp);

            // 加入操作单元数组。
            bool found = false;
            // A field joins the first statement whose Target is its Table or any of its Tables, so
            // several fields of one table share one statement.
            for (int i=0;i< this._Statements.Count && !found;i++)
            {
                UpdateStatement us = (UpdateStatement)this._Statements[i];
                if(us.Target == field.Table)
                {
                    us.Set(field,exp);
                    found = true;
                    break;
                }

                for(int j=0;j<field.Tables.Length;j++)
                {
                    if(us.Target == field.Tables[j])
                    {
                        us.Set(field,exp);
                        found = true;
                        break;
                    }
                }

            }

            // 没有找到
            if(!found)
            {
                UpdateStatement us = new UpdateStatement(this,
                    this._TargetTime);

                this.TC.AddTable(field);

                us.Set(field,exp);

                this._Statements.Add(us);

			}
		}

        /// <summary>
        /// Starts true, and Check only ANDs into it, so once it is false it stays false for this
        /// command.
        /// </summary>
        public bool AffectedSingle  = true;
        public int TotalUpdatedCount = 0;
        public Guid  BackgroundTaskID = Guid.Empty;

        /// <summary>
        /// 执行修改操作。
        /// </summary>
        public long Execute()
        {
            long rowCount = 0;
            if(_dirty)
            {
                // Related fields are recomputed only when Set or Where has changed something since
                // the last Execute or Check.
                DataFieldCollection dfc =FieldFilter.RelatedFields(this.sbTC.ToString()+this.Where.Exp);
                this.TC.AddTable(dfc);

                _dirty = false;
            }

            for(int i=0;i<_Statements.Count;i++)
            {
                // Each statement gets an equal share of the task's 0 to 100 progress, using
                // integer division. With 3 statements, the second runs from 33 to 66.
                BackgroundTaskContainer.EnterSubTask(this.BackgroundTaskID,100*i/this._Statements.Count,100*(i+1)/this._Statements.Count);

                UpdateStatement us = (UpdateStatement)_Statements[i];
                rowCount += us.Execute();

                BackgroundTaskContainer.ExitSubTask(this.BackgroundTaskID);
            }
            
            return rowCount;
        }

        /// <summary>
        /// 检验当前执行过程是否合法，不执行实际操作。
        /// 
        /// 返回 假 表示公式不合法。
        /// </summary>
        public bool Check()
        {
            if(_dirty)
            {
                DataFieldCollection dfc =FieldFilter.RelatedFields(this.sbTC.ToString()+this.Where.Exp);
                this.TC.AddTable(dfc);

                _dirty = false;
            }
            int i;
            // The loop stops at the first statement whose Losted is false. The method returns true
            // only in that case, and returns false when every statement reports Losted.
            for(i =0;i<this._Statements.Count;i++)
            {
                UpdateStatement u = (UpdateStatement)this._Statements[i];
                // AffectedSingle stays true only if every checked statement affects a single row.
                u.BeUpdated();

                this.AffectedSingle = this.AffectedSingle && u.AffectedSingle;
                if(!u.Losted)break;
            }
            
            if(i==this._Statements.Count)
                // 完整的修改
                return false;

            // 不完整的修改
            return true;
            
        }
    }
}
