using System;
using System.Data;
using Fetch.DatabaseAccess;

namespace Salary.Common.Context
{
    /// <summary>
    /// One user's session with the database: its connection, its current transaction and the
    /// reader of the last query.
    /// </summary>
    public class Context
    {
        public DB db;
        public Logon Logon;

        private IDbConnection _Connection;
        private IDbTransaction _Transaction;
        private IDataReader _Reader;

        public Context(string connectString, Logon logon)
        {
            db = new DB(connectString);
            Logon = logon == null ? new Logon(null) : logon;
        }

        /// <summary>
        /// The connection, opened on first use and again after Close.
        /// </summary>
        public IDbConnection Connection
        {
            get
            {
                if (_Connection == null)
                {
                    _Connection = db.CreateConnection();
                }
                if (_Connection.State != ConnectionState.Open)
                {
                    _Connection.Open();
                }
                return _Connection;
            }
        }

        public IDataReader Reader
        {
            get { return _Reader; }
        }

        public IDbTransaction CurrentTransaction
        {
            get { return _Transaction; }
        }

        public IDbTransaction GetTransaction()
        {
            return _Transaction;
        }

        /// <summary>
        /// A command on this connection, inside the current transaction if there is one.
        /// </summary>
        public IDbCommand GetCommand()
        {
            IDbCommand cmd = Connection.CreateCommand();
            cmd.Transaction = _Transaction;
            return cmd;
        }

        /// <summary>
        /// A command whose values are passed as the parameters @p0, @p1, ... of the text.
        /// </summary>
        public IDbCommand GetCommand(string sql, params object[] values)
        {
            IDbCommand cmd = GetCommand();
            cmd.CommandText = db.ToDialect(sql);
            for (int i = 0; i < values.Length; i++)
            {
                IDbDataParameter p = cmd.CreateParameter();
                p.ParameterName = "p" + i;
                p.Value = values[i] == null ? DBNull.Value : values[i];
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        public object ExecuteScalar(string sql)
        {
            return GetCommand(sql).ExecuteScalar();
        }

        public int ExecuteNonQuery(string sql)
        {
            return GetCommand(sql).ExecuteNonQuery();
        }

        public IDataReader ExecuteReader(string sql)
        {
            _Reader = GetCommand(sql).ExecuteReader();
            return _Reader;
        }

        public void BeginTrans()
        {
            _Transaction = Connection.BeginTransaction();
        }

        public void Commit()
        {
            _Transaction.Commit();
            _Transaction = null;
        }

        public void Rollback()
        {
            _Transaction.Rollback();
            _Transaction = null;
        }

        public void Close()
        {
            if (_Reader != null && !_Reader.IsClosed)
            {
                _Reader.Close();
            }
            if (_Connection != null)
            {
                _Connection.Close();
            }
        }

        /// <summary>
        /// A context with the same settings and user, on a connection of its own.
        /// </summary>
        public Context Clone()
        {
            return new Context(db.DbConnectString, Logon);
        }
    }
}
