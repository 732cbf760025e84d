/*
 * Groups data changes made through a Context into one database transaction and records an audit
 * trail of them when it commits. BeginUpdate starts the transaction, and callers queue
 * UpdateLogItem entries with AddLog while they change data. EndUpdate commits the transaction;
 * when logging is enabled and entries exist, it first inserts one UpdateLog row under an id from
 * MAXID and one UpdateLogDetail row per entry, inside that same transaction. CancelUpdate rolls
 * everything back. _inUpdateMode makes these calls do nothing outside a session.
 */
using System;
using System.Data;
using System.Collections;
using System.Text;

using Salary.Common.Context;
using Salary.Common.Exprescion;
using Salary.Common.Field;
using Salary.Common.Etype;
using Salary.Common.DataSqlHelper;
using Salary.Common.Time;

using Salary.WorkFlow;

using Salary.SystemFramework;

using Fetch.Common;
using Fetch.DatabaseAccess;

namespace Salary.DataAccess
{
	/// <summary>
	/// 修改操作类，包括修改、删除、添加。
	/// </summary>
	public class Update
	{
        /// <summary>
        /// Stores only the context, so it skips the public constructor's transaction check and
        /// leaves EC unset.
        /// </summary>
        public class UnusableUpdate:Update
        {
            public UnusableUpdate(Context context)
            {
                this._Context = context;
            }
        }

        /// <summary>
        /// Next log ids are cached per connection string for the whole process, so the database
        /// max(id) is read only once per database; other processes writing UpdateLog are not seen
        /// after that. Access to it is locked, so two updates ending at once get different ids.
        /// </summary>
        private static Hashtable _htMaxIDs = new Hashtable();
        
        /// <summary>
        /// 返回某个会话可使用的命令的编号。
        /// </summary>
        private int MAXID()
        {
            // Returns the next id for this database. A cached value is incremented, so a stored 41
            // gives 42. Otherwise the result is max(id)+1 from UpdateLog, so a max of 10 gives 11,
            // or 1 when the table is empty. The returned id becomes the cached value.
            lock(_htMaxIDs)
            {
                int  max;
                if(_htMaxIDs.Contains(this._Context.db.DbConnectString))
                {
                    max = (int)_htMaxIDs[this._Context.db.DbConnectString];
                    _htMaxIDs[this._Context.db.DbConnectString] = ++max;
                    return max;
                }

                object o = _Context.ExecuteScalar("select max(id) from UpdateLog");
                if(o is System.DBNull)
                {
                    _htMaxIDs[this._Context.db.DbConnectString] = 1;
                    return 1;
                }
            
                max = (int)o;
                _htMaxIDs[this._Context.db.DbConnectString] = ++max;
                return max;
            }
        }

        /// <summary>
        /// Stays 0 until EndUpdate writes a log, and keeps its old value when a later session
        /// writes no log.
        /// </summary>
        private int _ID=0;
        /// <summary>
        /// 操作的序列号。
        /// </summary>
        public int ID
        {
            get
            {
                return _ID;
            }
        }
        /// <summary>
        /// Pending entries of the current session, held in memory and written only by EndUpdate.
        /// </summary>
        private ArrayList _LogItems = new ArrayList();

        protected Context _Context;



        /// <summary>
        /// True when the connection was not open at BeginUpdate, so that a successful EndUpdate or
        /// CancelUpdate closes it again; those paths leave an already open connection open.
        /// </summary>
        private bool _openConnection = false;
        private bool _inUpdateMode    = false;

        internal Update(){}

		/// <summary>
		/// 新建一个修改会话。
		/// </summary>
        /// <param name="context">会话。</param>
		public Update(Context context,EtypeCollection ec)
		{
            EC = ec;

            // The session owns its transaction, so a context that is already inside one is
            // refused.
            if(context.CurrentTransaction!=null)
            {
                throw new Exception("开始一个修改操作提供的上下文对象已在事务中。");
            }
            this._Context = context;
		}
		/// <summary>
		/// 上下文会话。
		/// </summary>
        public Context Context
        {
            get
            {
                return _Context;
            }
        }

        /// <summary>
        /// 添加操作。
        /// </summary>
        public void AddLog(Salary.Common.Field.DataTable table,DataField field,int id1,int id2,string newValue,string oldValue,TimeScope time,ICommandCaller caller)
        {

            // Only queues the entry. time is read here, so it must not be null. Caller is read in
            // EndUpdate, so it must be non-null whenever logs are written.
            UpdateLogItem item = new UpdateLogItem();
            item.Caller   = caller;
            item.Field    = field;
            item.FromDate = time.FromDate;
            item.ToDate   = time.ToDate;
            item.Table    = table;
            item.ID1      = id1;
            item.ID2      = id2;
            item.OldValue = oldValue;
            item.NewValue = newValue;
            _LogItems.Add(item);
        }

        /// <summary>
        /// Workflow state, set by the public constructor and read by UpdateCommand.Set to decide
        /// which fields may change.
        /// </summary>
        internal EtypeCollection EC;
        /// <summary>
        /// 作为一个操作集开始这个会话。执行这些操作作为一个事务的一部分。
        /// </summary>
        public void BeginUpdate()
        {
            // Repeated calls are ignored; nesting does not create a second transaction. A new
            // session starts with no log items, so those of an ended or cancelled one are not
            // written again.
            if(this._inUpdateMode)return;
            _LogItems.Clear();

            // 打开会话。
            if(this._Context.Connection.State != ConnectionState.Open)
            {
                this._openConnection = true;
            }

            this._Context.BeginTrans();
            this._inUpdateMode = true;

        }
        /// <summary>
        /// 放弃所有更新操作。
        /// 
        /// 操作中所有的结果都会还原。
        /// </summary>
        public void CancelUpdate()
        {
            if(_inUpdateMode)
            {
                this._Context.Rollback();
                this._inUpdateMode = false;

                if(this._openConnection)
                {
                    this._Context.Close();
                    this._openConnection = false;
                }

            }
        }
        /// <summary>
        /// 结束修改动作。
        /// </summary>
        public void EndUpdate()
        {
            if(!_inUpdateMode)return;

            // Cleared before any database work, so a failure below still ends the session, and a
            // later EndUpdate or CancelUpdate does nothing.
            this._inUpdateMode = false;

            // With no entries, or with UpdateLogInDB off, the transaction commits without a log
            // and ID keeps its previous value.
            if(_LogItems.Count==0 || !ApplicationConfiguration.UpdateLogInDB)
            {
                this._Context.Commit();
                
                if(this._openConnection)
                {
                    this._Context.Close();
                    this._openConnection = false;
                }

                return;
            }

            this._ID  = MAXID();
            //记录日志
            StringBuilder sql = new StringBuilder("insert into UpdateLog(id,update_date,update_logon)values(");
            sql.Append(_Context.db.DBString(this._ID));
            sql.Append(",");
            sql.Append(_Context.db.DBString(DateTime.Now));
            sql.Append(",");
            sql.Append(_Context.db.DBString(_Context.Logon.LoginName));
            sql.Append(")");
            
            try
            {
                this._Context.ExecuteNonQuery(sql.ToString());
                sql.Length = 0;

                // The twelve placeholders are filled in order from data, and each value is
                // formatted by db.DBString before it goes into the text.
                string s = "Insert into UpdateLogDetail(id,sort_index,table_name,field_name,id1,id2,old_value,new_value,from_date,to_date,caller_id,caller_style)values({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11})";
                string[] data;

                data = new string[12];
                for(int i=0;i<this._LogItems.Count;i++)
                {
                    UpdateLogItem item = (UpdateLogItem)_LogItems[i];
                    data[0]= _Context.db.DBString(this._ID);
                    // sort_index numbers entries from 1 in the order AddLog queued them, so the
                    // third entry gets 3.
                    data[1]= _Context.db.DBString(i+1);
                    data[2]= _Context.db.DBString(item.Table.TableName);
                    data[3]= _Context.db.DBString(item.Field.FieldName);
                    data[4]= _Context.db.DBString(item.ID1);
                    data[5]= _Context.db.DBString(item.ID2);
                    data[6]= _Context.db.DBString(item.OldValue);
                    data[7]= _Context.db.DBString(item.NewValue);
                    data[8]= _Context.db.DBString(item.FromDate);
                    data[9]= _Context.db.DBString(item.ToDate);
                    // caller_id is written as 0 for every entry; only the caller's CallerStyle is
                    // recorded.
                    data[10]=_Context.db.DBString(0);
                    data[11]=_Context.db.DBString(item.Caller.CallerStyle);

                    this._Context.ExecuteNonQuery(string.Format(s,data));
                }

                this._Context.Commit();

                if(this._openConnection)
                {
                    this._Context.Close();
                    this._openConnection = false;
                }
            }
            catch(Exception exp)
            {
                // On failure the whole transaction, data changes included, is rolled back and the
                // connection is closed. The original exception becomes the inner exception of the
                // one thrown.
                this._Context.Rollback();
                this._Context.Close();
                throw new Exception("",exp);

            }

        }
	}
}
