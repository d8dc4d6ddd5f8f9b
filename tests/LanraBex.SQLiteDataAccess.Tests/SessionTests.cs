/*
 * Checks SQLiteSession transactions and connection ownership against a temporary file, counting
 * committed rows through a separate query. Rollback, commit and running without a transaction are
 * checked in turn, then which object closes the connection when a query or a session is disposed.
 */
using System;
using System.Data;
using System.IO;
using LanraBex.DataAccess.SQLite;
using Xunit;

namespace LanraBex.SQLiteDataAccess.Tests
{
    public class SessionTests
    {
        /// <summary>
        /// A fresh query on its own connection sees only what has been committed.
        /// </summary>
        private static int Count(string path)
        {
            using (SQLiteQuery query = new SQLiteQuery(path))
            {
                return query.ExecuteScalar<int>("SELECT COUNT(*) FROM Person");
            }
        }

        [Fact]
        public void RollbackUndoesAndCommitKeeps()
        {
            string path = QueryTests.TempFile();
            QueryTests.Seed(new SQLiteQuery(path), 1).Dispose();
            using (SQLiteSession session = new SQLiteSession(path))
            {
                // Committing or rolling back with no transaction begun is expected not to throw.
                session.CommitTransaction();
                session.RollbackTransaction();

                session.BeginTransaction();
                SQLiteQuery query = session.CreateQuery();
                query.ExecuteNonQuery("INSERT INTO Person (Name) VALUES ('rolled back')");
                // Reassigning a query's session while its transaction is open throws.
                Assert.Throws<Exception>(() => query.Session = session);
                session.RollbackTransaction();
                Assert.Equal(1, Count(path));

                session.BeginTransaction(IsolationLevel.Serializable);
                query.ExecuteNonQuery("INSERT INTO Person (Name) VALUES ('committed')");
                session.CommitTransaction();
                Assert.Equal(2, Count(path));
                // After the commit, statements run outside any transaction and are visible at
                // once.
                query.ExecuteNonQuery("INSERT INTO Person (Name) VALUES ('no transaction')");
                Assert.Equal(3, Count(path));
            }
            File.Delete(path);
        }

        [Fact]
        public void DisposeClosesOwnConnectionAndRollsBackOpenTransaction()
        {
            string path = QueryTests.TempFile();
            SQLiteQuery own = QueryTests.Seed(new SQLiteQuery(path), 1);
            ConnectionState state = ConnectionState.Open;
            own.Session.Connection.StateChange += (sender, e) => state = e.CurrentState;
            own.Dispose();
            // A query built from its own path closes its connection on Dispose.
            Assert.Equal(ConnectionState.Closed, state);

            SQLiteSession session = new SQLiteSession(path);
            session.BeginTransaction();
            SQLiteQuery query = session.CreateQuery();
            query.ExecuteNonQuery("INSERT INTO Person (Name) VALUES ('rolled back')");
            query.Dispose();
            state = session.Connection.State;
            // A query created by a session leaves the session's connection open.
            Assert.Equal(ConnectionState.Open, state);
            session.Connection.StateChange += (sender, e) => state = e.CurrentState;
            session.Dispose();
            Assert.Equal(ConnectionState.Closed, state);
            // Disposing the session closed the connection and dropped the uncommitted insert,
            // leaving the 1 seeded row.
            Assert.Equal(1, Count(path));
            File.Delete(path);
        }
    }
}
