/*
 * Creates the Person table if it is absent, inserts every command-line argument as a Name in one
 * transaction, then counts the rows and prints them page by page in ascending ID order.
 */
using System;
using System.Data;
using System.Linq;
using LanraBex.DataAccess.SQLite;
using LanraBex.Model;

namespace LanraBex.Example
{
    /// <summary>
    /// 示例：把命令行给出的名字存入App.config中SQLiteDbFile指定的数据库，再分页列出所有的行。
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (SQLiteQuery query = new SQLiteQuery())
            {
                query.ExecuteNonQuery("CREATE TABLE IF NOT EXISTS Person (ID INTEGER PRIMARY KEY, Name TEXT)");
            }

            using (SQLiteSession session = new SQLiteSession())
            {
                session.BeginTransaction();
                SQLiteQuery insert = session.CreateQuery();
                foreach (string name in args)
                {
                    // The tests show that re-creating a parameter with the same name replaces its
                    // value, so the query keeps a single @name parameter across iterations.
                    insert.CreateParameter("@name", name, DbType.String);
                    insert.ExecuteNonQuery("INSERT INTO Person (Name) VALUES (@name)");
                }
                session.CommitTransaction();
            }

            using (SQLiteQuery query = new SQLiteQuery())
            {
                int count = query.ExecuteScalar<int>("SELECT COUNT(*) FROM Person");
                Console.WriteLine("rows: " + count);

                SQLiteQueryPager pager = query.QueryPager;
                pager.TableName = "Person";
                // Without this the pager orders by primary key descending, as PagerTests expects.
                pager.PKOrderType = DataOrderType.Assend;
                pager.PagerInfo = new PagerInfo { PageSize = 2 };
                // Stops once a page would start past the last row: with 5 rows and page size 2,
                // pages 1 to 3 run and page 4 would start at row 7; with no rows nothing is
                // printed.
                for (int page = 1; (page - 1) * pager.PagerInfo.PageSize < count; page++)
                {
                    pager.PagerInfo.PageIndex = page;
                    PersonCollection people = pager.QueryForPageEntityList<PersonCollection, long, Person>();
                    Console.WriteLine("page " + page + ": " + string.Join(", ", people.Select(p => p.ID + " " + p.Name)));
                }
            }
        }
    }
}
