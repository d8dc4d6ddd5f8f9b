/*
 * Exercises SQLiteQuery against in-memory and temporary-file databases: opening by path,
 * connection string and default file, parameter reuse, DateTime clamping, scalar and reader
 * conversions, DataSet and schema reads, mapping rows onto plain objects and entities, and query
 * counting. Seed builds the shared Person table, Memory pairs it with a private in-memory
 * database, and TempFile supplies a file path that each test deletes itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using LanraBex.Common;
using LanraBex.DataAccess.SQLite;
using Xunit;

// QueryCounter是静态的，执行查询的测试不能并行。
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanraBex.SQLiteDataAccess.Tests
{
    public class QueryTests
    {
        /// <summary>
        /// 在查询的数据库上建Person表，ID为1..count，第2行的Age为NULL。
        /// </summary>
        internal static SQLiteQuery Seed(SQLiteQuery query, int count)
        {
            // Born stays NULL in seeded rows; only the DateTime test writes it.
            query.ExecuteNonQuery("CREATE TABLE Person (ID INTEGER PRIMARY KEY, Name TEXT, Age INTEGER, Born DATETIME)");
            for (int i = 1; i <= count; i++)
            {
                // For count 3 this inserts (P1, 10), (P2, NULL), (P3, 30); the INTEGER PRIMARY KEY
                // column assigns IDs 1, 2, 3.
                query.ExecuteNonQuery("INSERT INTO Person (Name, Age) VALUES ('P" + i + "', " + (i == 2 ? "NULL" : (i * 10).ToString()) + ")");
            }
            return query;
        }

        internal static SQLiteQuery Memory(int count)
        {
            // In SQLite every connection to ":memory:" gets its own empty database, so the seeded
            // rows exist only for this query's connection.
            return Seed(new SQLiteQuery(":memory:"), count);
        }

        internal static string TempFile()
        {
            // Only builds a unique path from a GUID in the temp folder; tests delete the file when
            // done.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
        }

        [Fact]
        public void OpensByPathSessionConnectionStringAndDefaultFile()
        {
            string path = TempFile();
            // The same file is reached three ways here: a query by path, a session by path, and a
            // session given a full "Data Source=" connection string.
            using (SQLiteQuery query = Seed(new SQLiteQuery(path), 3))
            using (SQLiteSession byPath = new SQLiteSession(path))
            using (SQLiteSession byConnString = new SQLiteSession("Data Source=" + path, false))
            {
                Assert.Equal(3, byPath.CreateQuery().ExecuteScalar<int>("SELECT COUNT(*) FROM Person"));
                Assert.Equal(3, byConnString.CreateQuery().ExecuteScalar<int>("SELECT COUNT(*) FROM Person"));
                // Parameterless constructors of both query and session use this static default
                // path from here on.
                SQLiteQuery.DefaultDbFilePath = path;
                using (SQLiteQuery byDefault = new SQLiteQuery())
                using (SQLiteSession sessionByDefault = new SQLiteSession())
                {
                    Assert.Equal(3, byDefault.ExecuteScalar<int>("SELECT COUNT(*) FROM Person"));
                    Assert.Equal(3, sessionByDefault.CreateQuery().ExecuteScalar<int>("SELECT COUNT(*) FROM Person"));
                }
            }
            // Runs after every using block has closed its connection to the file.
            File.Delete(path);
        }

        [Fact]
        public void ParametersAreReusedByName()
        {
            using (SQLiteQuery query = Memory(3))
            {
                query.CreateParameter("@name", "Dan", DbType.String);
                Assert.Equal(1, query.ExecuteNonQuery("INSERT INTO Person (Name) VALUES (@name)"));
                // Re-creating @name with a new value and a size replaces the existing parameter
                // instead of adding a second one.
                query.CreateParameter("@name", "Eve", DbType.String, 10);
                Assert.Single(query.Command.Parameters);
                Assert.Equal(1, query.ExecuteNonQuery("INSERT INTO Person (Name) VALUES (@name)"));
                // Three seeded rows plus the two inserts give 5 updated rows, and Eve got ID 5.
                Assert.Equal(5, query.ExecuteNonQuery("UPDATE Person SET Age = 1"));
                // The untyped ExecuteScalar returns SQLite integers as long, hence 5L.
                Assert.Equal(5L, query.ExecuteScalar("SELECT MAX(ID) FROM Person WHERE Name = 'Eve'"));
            }
        }

        [Fact]
        public void DateTimeMinAndMaxAreClampedAndReadBack()
        {
            using (SQLiteQuery query = Memory(0))
            {
                query.CreateParameter("@min", DateTime.MinValue, DbType.DateTime);
                query.CreateParameter("@max", DateTime.MaxValue, DbType.DateTime);
                query.CreateParameter("@day", new DateTime(2020, 5, 6), DbType.DateTime);
                query.ExecuteNonQuery("INSERT INTO Person (ID, Born) VALUES (1, @min), (2, @max), (3, @day)");
                // Read raw through a DataTable, MinValue and MaxValue come back as the stored
                // SQLite bounds; the typed ExecuteScalar and reader Get below restore MinValue and
                // MaxValue, while an ordinary date round-trips unchanged.
                Assert.Equal(Globals.SQLITE_MIN_DATE_TIME, Convert.ToDateTime(query.ExecuteDataTable("SELECT Born FROM Person WHERE ID = 1").Rows[0][0]));
                Assert.Equal(Globals.SQLITE_MAX_DATE_TIME, Convert.ToDateTime(query.ExecuteDataTable("SELECT Born FROM Person WHERE ID = 2").Rows[0][0]));
                Assert.Equal(DateTime.MinValue, query.ExecuteScalar<DateTime>("SELECT Born FROM Person WHERE ID = 1"));
                Assert.Equal(DateTime.MaxValue, query.ExecuteScalar<DateTime>("SELECT Born FROM Person WHERE ID = 2"));
                using (XSQLiteDbReader reader = query.ExecuteReader("SELECT Born FROM Person ORDER BY ID"))
                {
                    Assert.True(reader.Next);
                    Assert.Equal(DateTime.MinValue, reader.Get<DateTime>("Born"));
                    Assert.True(reader.Next);
                    Assert.Equal(DateTime.MaxValue, reader.Get<DateTime>("Born"));
                    Assert.True(reader.Next);
                    Assert.Equal(new DateTime(2020, 5, 6), reader.Get<DateTime>("Born"));
                }
            }
        }

        [Fact]
        public void ScalarsConvertAndNullGivesDefault()
        {
            using (SQLiteQuery query = Memory(3))
            {
                // COUNT comes back as long untyped but converts to int? when asked.
                Assert.Equal(3L, query.ExecuteScalar("SELECT COUNT(*) FROM Person"));
                Assert.Equal(3, query.ExecuteScalar<int?>("SELECT COUNT(*) FROM Person"));
                Assert.Equal("P3", query.ExecuteScalar<string>("SELECT Name FROM Person WHERE ID = 3"));
                // Age of row 2 is NULL, so the supplied default -1 is returned.
                Assert.Equal(-1, query.ExecuteScalar("SELECT Age FROM Person WHERE ID = 2", -1));
            }
        }

        [Fact]
        public void ReaderReadsTypedColumnsAndNullAsDefault()
        {
            using (SQLiteQuery query = Memory(2))
            using (XSQLiteDbReader reader = query.ExecuteReader("SELECT * FROM Person ORDER BY ID"))
            {
                Assert.True(reader.Next);
                Assert.Equal("P1", reader.Get<string>("Name"));
                Assert.Equal(10, reader.Get<int>("Age"));
                Assert.Equal(10, reader.Get<int?>("Age"));
                Assert.True(reader.Next);
                // Row 2's NULL Age reads as 0 for int but as null for int?.
                Assert.Equal(0, reader.Get<int>("Age"));
                Assert.Null(reader.Get<int?>("Age"));
                // Only two rows were seeded, so a third Next returns false.
                Assert.False(reader.Next);
            }
        }

        [Fact]
        public void DataSetDataTableAndSchema()
        {
            using (SQLiteQuery query = Memory(3))
            {
                DataSet dataSet = query.ExecuteDataSet("SELECT * FROM Person");
                Assert.Equal(3, dataSet.Tables[0].Rows.Count);
                DataTable table = query.ExecuteDataTable("SELECT Name FROM Person WHERE ID > 1 ORDER BY ID");
                Assert.Equal(new[] { "P2", "P3" }, table.Rows.Cast<DataRow>().Select(r => (string)r["Name"]));
                // The schema query returns the four columns in table order but no rows.
                DataSet schema = query.ExecuteSchemaDataSet("SELECT * FROM Person");
                Assert.Equal(new[] { "ID", "Name", "Age", "Born" }, schema.Tables[0].Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Empty(schema.Tables[0].Rows);
            }
        }

        /// <summary>
        /// Plain class mapped by matching property names to column names; Missing has no column in
        /// Person and serves the unconvertible-value case.
        /// </summary>
        public class PersonRow
        {
            public long ID { get; set; }

            public string Name { get; set; }

            public int? Age { get; set; }

            public int Missing { get; set; }
        }

        [Fact]
        public void MapsRowsToObjectsByColumnName()
        {
            using (SQLiteQuery query = Memory(3))
            {
                // Row 2 has a NULL Age, which maps to a null int?.
                PersonRow row = query.QueryForObject<PersonRow>("SELECT ID, Name, Age FROM Person WHERE ID = 2");
                Assert.Equal(2L, row.ID);
                Assert.Equal("P2", row.Name);
                Assert.Null(row.Age);
                // No matching row gives null instead of throwing.
                Assert.Null(query.QueryForObject<PersonRow>("SELECT * FROM Person WHERE ID = 9"));
                // 'x' cannot become an int, and the test expects Missing to keep its default 0.
                Assert.Equal(0, query.QueryForObject<PersonRow>("SELECT 'x' AS Missing").Missing);

                List<PersonRow> list = query.QueryForList<PersonRow>("SELECT * FROM Person ORDER BY ID");
                Assert.Equal(new int?[] { 10, null, 30 }, list.Select(p => p.Age));

                Dictionary<long, PersonRow> byId = query.QueryForDictionary<long, PersonRow>("SELECT * FROM Person", "ID");
                Assert.Equal("P3", byId[3].Name);
                // Keying by a property PersonRow lacks yields an empty dictionary.
                Assert.Empty(query.QueryForDictionary<long, PersonRow>("SELECT * FROM Person", "NoSuchProperty"));
            }
        }

        [Fact]
        public void QueriesEntities()
        {
            using (SQLiteQuery query = Memory(3))
            {
                Assert.Equal("P2", query.QueryForEntity<Person>("SELECT * FROM Person WHERE ID = 2").Name);
                Assert.Null(query.QueryForEntity<Person>("SELECT * FROM Person WHERE ID = 9"));
                Assert.Equal(new[] { 1L, 2L, 3L }, query.QueryForEntityList<Person>("SELECT * FROM Person ORDER BY ID").Select(p => p.ID));
                // The collection indexer takes the primary key, so collection[3] is the entity
                // with ID 3 and Age 30.
                PersonCollection collection = query.QueryForEntityList<PersonCollection, long, Person>("SELECT * FROM Person");
                Assert.Equal(30, collection[3].Age);
                // Any column can key the dictionary; here Name maps P1 to ID 1.
                Dictionary<string, Person> byName = query.QueryForEntityDictionary<string, Person>("SELECT * FROM Person", "Name");
                Assert.Equal(1L, byName["P1"].ID);
            }
        }

        [Fact]
        public void CountsQueriesWhileRecording()
        {
            using (SQLiteQuery query = Memory(1))
            {
                // Measures a delta because other tests also add to the static counter.
                int before = QueryCounter.QueryTimes;
                query.ExecuteScalar("SELECT 1");
                query.ExecuteDataTable("SELECT 1");
                Assert.Equal(before + 2, QueryCounter.QueryTimes);
                // With recording off the DELETE leaves the counter unchanged.
                query.RecordQueryTimes = false;
                query.ExecuteNonQuery("DELETE FROM Person");
                Assert.Equal(before + 2, QueryCounter.QueryTimes);
            }
        }
    }
}
