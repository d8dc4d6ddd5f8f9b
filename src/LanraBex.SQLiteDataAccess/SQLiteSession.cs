/*
 * Holds one SQLite connection, and at most one transaction on it, and hands out SQLiteQuery
 * objects linked to the session. The constructors take the connection string as given or build it
 * from a file path or from a default database file under the application base directory. They
 * create the connection without opening it. BeginTransaction opens the connection when needed.
 * CommitTransaction or RollbackTransaction ends the transaction and clears it so the next
 * BeginTransaction starts a new one, and Dispose rolls back any transaction still pending before
 * closing the connection.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SQLite;

namespace LanraBex.DataAccess.SQLite
{
    /// <summary>
    /// Sqlite数据库操作的会话和事务管理器。
    /// </summary>
    public class SQLiteSession : IDisposable
    {
        private SQLiteConnection _connection;
        private SQLiteTransaction _transaction;

        public SQLiteSession()
        {
            if (string.IsNullOrEmpty(this.ConnectionString))
            {
                // The default file is resolved against the application base directory, not the
                // current working directory.
                string defDbFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SQLiteQuery.DefaultDbFilePath);
                this.ConnectionString = "Data Source = " + defDbFile + ";";
            }
            this._connection = new SQLiteConnection(this.ConnectionString);
        }

        public SQLiteSession(string dbFilePath)
        {
            if (string.IsNullOrEmpty(this.ConnectionString))
            {
                this.ConnectionString = "Data Source = " + dbFilePath + ";";
            }
            this._connection = new SQLiteConnection(this.ConnectionString);
        }

        /// <summary>
        /// With isPath true, connString is treated as a database file path and wrapped as "Data
        /// Source = path;". Otherwise it is used as a complete connection string.
        /// </summary>
        public SQLiteSession(string connString, bool isPath)
        {
            if (string.IsNullOrEmpty(this.ConnectionString))
            {
                if (isPath)
                {
                    this.ConnectionString = "Data Source = " + connString + ";";
                }
                else
                {
                    this.ConnectionString = connString;
                }
            }
            this._connection = new SQLiteConnection(this.ConnectionString);
        }

        /// <summary>
        /// 获取或设置Sqlite的数据连接字符串。
        /// </summary>
        public string ConnectionString { get; set; }

        public SQLiteConnection Connection { get { return this._connection; } }

        public SQLiteTransaction Transaction { get { return this._transaction; } }

        public SQLiteQuery CreateQuery()
        {
            // The query gets the same connection string plus a reference back to this session.
            SQLiteQuery query = new SQLiteQuery(this.ConnectionString);
            query.Session = this;
            return query;
        }

        /// <summary>
        /// Calls do not nest: while a transaction is active, the existing one is returned and no
        /// new one is started.
        /// </summary>
        public SQLiteTransaction BeginTransaction()
        {
            if (this._transaction != null)
                return this._transaction;
            if (this._connection.State != ConnectionState.Open)
                this._connection.Open();
            this._transaction = this._connection.BeginTransaction();
            return this._transaction;
        }

        public SQLiteTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            // The isolation level has no effect when a transaction already exists.
            if (this._transaction != null)
                return this._transaction;
            if (this._connection.State != ConnectionState.Open)
                this._connection.Open();
            this._transaction = this._connection.BeginTransaction(isolationLevel);
            return this._transaction;
        }

        public void CommitTransaction()
        {
            if (this._transaction == null)
                return;
            // Disposing and clearing the field after commit lets a later BeginTransaction start
            // fresh. Calling commit or rollback with no transaction does nothing.
            this._transaction.Commit();
            this._transaction.Dispose();
            this._transaction = null;
        }

        public void RollbackTransaction()
        {
            if (this._transaction == null)
                return;
            this._transaction.Rollback();
            this._transaction.Dispose();
            this._transaction = null;
        }

        public void Dispose()
        {
            if (this._connection != null)
            {
                // Work not yet committed is rolled back, not committed, when the session is
                // disposed.
                if (this._transaction != null)
                {
                    this._transaction.Rollback();
                    this._transaction.Dispose();
                }
                if (this._connection.State != ConnectionState.Closed)
                {
                    this._connection.Close();
                    this._connection.Dispose();
                }
            }
        }

    }

}
