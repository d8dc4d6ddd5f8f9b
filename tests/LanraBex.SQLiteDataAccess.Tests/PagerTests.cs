/*
 * Checks the SQLite pager against small in-memory Person tables: default primary-key order, full
 * and partial pages, filtering and extra order fields, record counting, and the reader, DataSet,
 * DataTable, collection and dictionary result forms. Each test sets up one pager and moves through
 * pages by changing only PageIndex.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LanraBex.DataAccess.SQLite;
using LanraBex.Model;
using Xunit;

namespace LanraBex.SQLiteDataAccess.Tests
{
    public class PagerTests
    {
        /// <summary>
        /// Table, order and page size stay on the pager between calls; the IDs come back in result
        /// order.
        /// </summary>
        private static long[] Page(SQLiteQueryPager pager, int pageIndex)
        {
            pager.PagerInfo.PageIndex = pageIndex;
            return pager.QueryForPageEntityList<Person>().Select(p => p.ID).ToArray();
        }

        [Fact]
        public void PagesByPrimaryKeyDescending()
        {
            using (SQLiteQuery query = QueryTests.Memory(5))
            {
                SQLiteQueryPager pager = query.QueryPager;
                pager.TableName = "Person";
                pager.PagerInfo = new PagerInfo { PageSize = 2 };
                // No PKOrderType is set, so with 5 rows and page size 2 the first page holds the
                // highest IDs.
                Assert.Equal(new long[] { 5, 4 }, Page(pager, 1));
                // RecordCount started as null and the first page query filled it.
                Assert.Equal(5, pager.PagerInfo.RecordCount);
                Assert.Equal(new long[] { 3, 2 }, Page(pager, 2));
                Assert.Equal(new long[] { 1 }, Page(pager, 3));
            }
        }

        [Fact]
        public void FullLastPageKeepsItsOrder()
        {
            using (SQLiteQuery query = QueryTests.Memory(4))
            {
                SQLiteQueryPager pager = new SQLiteQueryPager(query) { TableName = "Person", PagerInfo = new PagerInfo { PageSize = 2 } };
                // Four rows make page 2 the last and a full page: 2, 1 descending, then 3, 4 once
                // the order is ascending.
                Assert.Equal(new long[] { 2, 1 }, Page(pager, 2));
                pager.PKOrderType = DataOrderType.Assend;
                Assert.Equal(new long[] { 3, 4 }, Page(pager, 2));
            }
        }

        [Fact]
        public void FiltersAndOrdersByFields()
        {
            using (SQLiteQuery query = QueryTests.Memory(5))
            {
                query.ExecuteNonQuery("UPDATE Person SET Name = 'B' WHERE ID IN (1, 4); UPDATE Person SET Name = 'A' WHERE ID = 5");
                // The bracketed table name is accepted, and the filter leaves IDs 2 to 5, so
                // RecordCount becomes 4.
                SQLiteQueryPager pager = new SQLiteQueryPager(query) { TableName = "[Person]", WhereString = "ID > 1", PKOrderType = DataOrderType.Assend };
                pager.PagerInfo = new PagerInfo { PageSize = 2 };
                pager.AddOrderField("Name", DataOrderType.Desend);
                // Names are now 2=P2, 3=P3, 4=B, 5=A; the expected pages A, B, P2, P3 are
                // ascending, so re-adding Name replaced its descending direction.
                pager.AddOrderField("Name", DataOrderType.Assend);
                Assert.Equal(new long[] { 5, 4 }, Page(pager, 1));
                Assert.Equal(4, pager.PagerInfo.RecordCount);
                Assert.Equal(new long[] { 2, 3 }, Page(pager, 2));
                pager.RemoveOrderField("Name");
                // With counting off and RecordCount cleared it stays null after the query, and
                // without the Name order page 2 is IDs 4, 5 by primary key.
                pager.IsQueryCount = false;
                pager.PagerInfo.RecordCount = null;
                Assert.Equal(new long[] { 4, 5 }, Page(pager, 2));
                Assert.Null(pager.PagerInfo.RecordCount);
            }
        }

        [Fact]
        public void PageReaderDataSetDataTableAndEntityForms()
        {
            using (SQLiteQuery query = QueryTests.Memory(3))
            {
                // ResultFields limits the result to three columns; with the default descending
                // order page 1 holds IDs 3 and 2.
                SQLiteQueryPager pager = new SQLiteQueryPager(query) { TableName = "Person", ResultFields = "ID, Name, Age" };
                pager.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 2 };
                using (XSQLiteDbReader reader = pager.ExecutePageReader())
                {
                    Assert.True(reader.Next);
                    Assert.Equal("P3", reader.Get<string>("Name"));
                }
                Assert.Equal(2, pager.ExecutePageDataSet().Tables[0].Rows.Count);
                DataTable table = pager.ExecutePageDataTable();
                Assert.Equal(3, table.Columns.Count);
                Assert.Equal(2L, table.Rows[1]["ID"]);
                PersonCollection collection = pager.QueryForPageEntityList<PersonCollection, long, Person>();
                Assert.Equal(new long[] { 3, 2 }, collection.Select(p => p.ID));
                Dictionary<long, Person> byId = pager.QueryForEntityDictionary<long, Person>("ID");
                Assert.Equal(new long[] { 3, 2 }, byId.Keys);
            }
        }
    }
}
