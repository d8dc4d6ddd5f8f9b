/*
 * Builds and runs page-by-page SELECT statements against one SQLite table through an SQLiteQuery,
 * using LIMIT clauses and the row count held in PagerInfo. The caller sets Query, PagerInfo and
 * TableName, and optionally WhereString, ResultFields, PrimaryKey and order fields, then calls one
 * of the Execute or QueryFor methods. When IsQueryCount is on and PagerInfo has no RecordCount
 * yet, those methods first run a COUNT(*) query and store the count back into PagerInfo. They then
 * build the page query and hand it to the query object. The known row count lets the last page be
 * read from the far end of the sort order instead of by offset.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

using LanraBex.Model;

namespace LanraBex.DataAccess.SQLite
{
    /// <summary>
    /// Sqlite数据库分页查询器。
    /// </summary>
    public class SQLiteQueryPager
    {

        #region Fields

        /// <summary>
        /// When true and PagerInfo.RecordCount is empty, the Execute methods first run a COUNT(*)
        /// query and store its result in PagerInfo.
        /// </summary>
        private bool _queryCount = true;
        private string _resultFields = "*";
        /// <summary>
        /// Written into the SQL as given, after any order fields, as the final sort key, so each
        /// page's rows keep the order this column gives them.
        /// </summary>
        private string _primaryKey = "[ID]";
        private DataOrderType _pkOrderType = DataOrderType.Desend;
        /// <summary>
        /// Created lazily by the OrderFields getter, so reading through the property never yields
        /// null.
        /// </summary>
        private Dictionary<string, DataOrderType> _orderFields = null;

        #endregion

        #region Constructor

        public SQLiteQueryPager()
        {
        }

        public SQLiteQueryPager(SQLiteQuery query)
        {
            this.Query = query;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Extra sort columns placed before the primary key in ORDER BY; their keys go into the SQL
        /// text as given, without the bracket wrapping applied to the table name.
        /// </summary>
        public Dictionary<string, DataOrderType> OrderFields
        {
            get
            {
                if (this._orderFields == null)
                    this._orderFields = new Dictionary<string, DataOrderType>();
                return this._orderFields;
            }
            set { this._orderFields = value; }
        }

        private string GetOrderString()
        {
            return GetOrderString(false);
        }

        /// <summary>
        /// Joins the order fields as "column direction" pairs separated by commas, in the
        /// dictionary's enumeration order. With reverse set, each direction is flipped, so {Name:
        /// Assend, Age: Desend} gives "Name ASC,Age DESC" and, reversed, "Name DESC,Age ASC". Any
        /// value other than Assend is treated as descending.
        /// </summary>
        private string GetOrderString(bool reverse)
        {
            if (this.OrderFields.Count <= 0)
                return string.Empty;

            string result = string.Empty;
            foreach (KeyValuePair<string, DataOrderType> pair in this.OrderFields)
            {
                switch (pair.Value)
                {
                    case DataOrderType.Assend:
                        result += pair.Key + (!reverse ? " ASC" : " DESC") + ",";
                        break;
                    case DataOrderType.Desend:
                    default:
                        result += pair.Key + (!reverse ? " DESC" : " ASC") + ",";
                        break;
                }
            }
            // Drops the trailing comma left by the loop.
            result = result.TrimEnd(',');
            return result;
        }

        /// <summary>
        /// Wraps a name in square brackets unless it already starts or ends with one: "Orders" and
        /// "[Orders" both become "[Orders]". Null or empty is returned unchanged.
        /// </summary>
        private string GetSafeObjectName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            string result = name;
            if (!result.StartsWith("["))
                result = "[" + result;
            if (!result.EndsWith("]"))
                result = result + "]";
            return result;
        }

        private string BuildCountSqlString()
        {
            string countSql;
            string tableName = GetSafeObjectName(TableName);
            // The WHERE keyword is added only when WhereString has text; the condition itself is
            // appended as given.
            string where = string.IsNullOrEmpty(WhereString) ? string.Empty : " WHERE " + WhereString;
            countSql = "SELECT COUNT(*) FROM " + tableName + where;
            return countSql;
        }

        /// <summary>
        /// Chooses among three shapes. The first page (index 1 or less) takes the first PageSize
        /// rows. A later page whose index reaches the last page, when the row count is known, is
        /// read in reverse sort order and then re-sorted. Any other page uses SQLite's "LIMIT
        /// offset, count".
        /// </summary>
        private string BuildSqlString()
        {
            int currentPageIndex = PagerInfo.PageIndex;
            int pageSize = PagerInfo.PageSize;
            string pk = PrimaryKey;
            bool hasTotalRecord = PagerInfo.RecordCount.HasValue;

            string pkOrder;
            string reversePkOrder;
            switch (PKOrderType)
            {
                case DataOrderType.Assend:
                    pkOrder = "ASC";
                    reversePkOrder = "DESC";
                    break;
                case DataOrderType.Desend:
                default:
                    pkOrder = "DESC";
                    reversePkOrder = "ASC";
                    break;
            }

            string tableName = GetSafeObjectName(TableName);
            string where = string.IsNullOrEmpty(WhereString) ? string.Empty : " WHERE " + WhereString;
            // The trailing comma lets the primary key follow the order fields inside one ORDER BY
            // list.
            string order = OrderFields.Count > 0 ? this.GetOrderString() + "," : string.Empty;
            string reverseOrder = OrderFields.Count > 0 ? this.GetOrderString(true) + "," : string.Empty;


            int remainRows;
            int totalPages;
            // Example: 23 records with page size 10 give remainRows 3 and totalPages 3; 20 records
            // give remainRows 0 and totalPages 2. A page size of zero throws DivideByZeroException
            // here.
            if (hasTotalRecord)
            {
                remainRows = PagerInfo.RecordCount.Value % pageSize;
                totalPages = remainRows > 0 ? PagerInfo.RecordCount.Value / pageSize + 1 : PagerInfo.RecordCount.Value / pageSize;
            }
            else
            {
                // Without a count, the last-page branch below is never taken, so every page after
                // the first uses the offset form.
                totalPages = 0;
                remainRows = 0;
            }

            string sql;
            if (currentPageIndex <= 1)
            {
                sql = string.Format(
                    "SELECT {1} "
                    + "FROM {2} {3} "
                    + "ORDER BY {4} {5} {6} "
                    + "LIMIT {0}",
                    pageSize, this.ResultFields, tableName, where, order, pk, pkOrder);
            }
            else
            {
                // Any index at or beyond totalPages is served as the last page. With 23 records
                // and size 10, page 3 takes 3 rows from the reversed order, and the outer query
                // puts them back in normal order. With 20 records remainRows is 0, so the full 10
                // are taken.
                if (hasTotalRecord && currentPageIndex >= totalPages)
                {
                    if (remainRows > 0)
                        pageSize = remainRows;

                    sql = string.Format(
                        "SELECT * FROM (SELECT {1} "
                        + "FROM {2} {3} "
                        + "ORDER BY {4} {5} {6} "
                        + "LIMIT {0}) ORDER BY {7} {5} {8}",
                        pageSize, this.ResultFields, tableName, where, reverseOrder, pk, reversePkOrder, order, pkOrder);
                }
                else
                {
                    // The offset is (index - 1) * size, so page 2 of size 10 yields "LIMIT 10,
                    // 10", which skips 10 rows and returns the next 10.
                    sql = string.Format(
                        "SELECT {2} "
                        + "FROM {3} {4} "
                        + "ORDER BY {5} {6} {7} "
                        + "LIMIT {1}, {0}",
                        pageSize, (currentPageIndex - 1) * pageSize, this.ResultFields, tableName, where, order, pk, pkOrder);
                }
            }

            return sql;
        }

        #endregion

        #region Public Properties

        public SQLiteQuery Query { get; set; }

        public PagerInfo PagerInfo { get; set; }

        public bool IsQueryCount { get { return _queryCount; } set { _queryCount = value; } }

        public string TableName { get; set; }

        public string ResultFields { get { return _resultFields; } set { _resultFields = value; } }

        public string PrimaryKey { get { return _primaryKey; } set { _primaryKey = value; } }

        public DataOrderType PKOrderType { get { return _pkOrderType; } set { _pkOrderType = value; } }

        public string WhereString { get; set; }

        #endregion

        #region Public Functions

        /// <summary>
        /// Adds a new sort column or changes the direction of an existing one; the result is true
        /// in every case.
        /// </summary>
        public bool AddOrderField(string fieldName, DataOrderType orderType)
        {
            if (OrderFields.ContainsKey(fieldName))
                OrderFields[fieldName] = orderType;
            else
                OrderFields.Add(fieldName, orderType);
            return true;
        }

        /// <summary>
        /// Removing a field that is not present does nothing.
        /// </summary>
        public void RemoveOrderField(string fieldName)
        {
            if (OrderFields.ContainsKey(fieldName))
                OrderFields.Remove(fieldName);
        }

        /// <summary>
        /// Query and PagerInfo must be set before any Execute or QueryFor call. A count stored in
        /// RecordCount by an earlier call is reused as is, even if WhereString or TableName has
        /// changed since.
        /// </summary>
        public XSQLiteDbReader ExecutePageReader()
        {
            string sql;
            if (this.IsQueryCount && !this.PagerInfo.RecordCount.HasValue)
            {
                sql = this.BuildCountSqlString();
                this.PagerInfo.RecordCount = this.Query.ExecuteScalar<int>(sql);
            }

            sql = this.BuildSqlString();
            // The caller is responsible for disposing the reader, as the QueryFor methods do with
            // a using block.
            XSQLiteDbReader result = this.Query.ExecuteReader(sql);
            return result;
        }

        public DataSet ExecutePageDataSet()
        {
            string sql;

            if (this.IsQueryCount && !this.PagerInfo.RecordCount.HasValue)
            {
                sql = this.BuildCountSqlString();
                this.PagerInfo.RecordCount = this.Query.ExecuteScalar<int>(sql);
            }

            sql = this.BuildSqlString();
            DataSet result = this.Query.ExecuteDataSet(sql);
            return result;
        }

        public DataTable ExecutePageDataTable()
        {
            string sql;

            if (this.IsQueryCount && !this.PagerInfo.RecordCount.HasValue)
            {
                sql = this.BuildCountSqlString();
                this.PagerInfo.RecordCount = this.Query.ExecuteScalar<int>(sql);
            }

            sql = this.BuildSqlString();
            DataSet resultDs = this.Query.ExecuteDataSet(sql);
            // Only the first table of the returned DataSet is used.
            DataTable result = resultDs.Tables[0];

            return result;
        }

        public List<T> QueryForPageEntityList<T>() where T : IEntitySet, new()
        {
            return this.QueryForPageEntityList<T>(DataReaderFields.All);
        }

        /// <summary>
        /// Reads every row of the current page through ExecutePageReader, creating one T per row
        /// and letting it fill itself from the reader for the requested fields. The reader is
        /// disposed when the loop ends or throws.
        /// </summary>
        public List<T> QueryForPageEntityList<T>(DataReaderFields fields) where T : IEntitySet, new()
        {
            List<T> result = new List<T>();
            using (XSQLiteDbReader reader = this.ExecutePageReader())
            {
                while (reader.Next)
                {
                    T entity = new T();
                    entity.SetProperty(reader, fields);
                    result.Add(entity);
                }
            }
            return result;
        }

        public EL QueryForPageEntityList<EL, K, T>()
            where EL : EntityCollectionBase<K, T>, new()
            where K : IComparable<K>
            where T : EntityBase<T>, IPrimaryKey<K>, new()
        {
            return this.QueryForPageEntityList<EL, K, T>(DataReaderFields.All);
        }

        /// <summary>
        /// Uses the same row loop as the list overload, but collects the entities into a new EL
        /// collection through its Add.
        /// </summary>
        public EL QueryForPageEntityList<EL, K, T>(DataReaderFields fields)
            where EL : EntityCollectionBase<K, T>, new()
            where K : IComparable<K>
            where T : EntityBase<T>, IPrimaryKey<K>, new()
        {
            EL result = new EL();
            using (XSQLiteDbReader reader = this.ExecutePageReader())
            {
                while (reader.Next)
                {
                    T entity = new T();
                    entity.SetProperty(reader, fields);
                    result.Add(entity);
                }
            }
            return result;
        }

        public Dictionary<K, T> QueryForEntityDictionary<K, T>(string keyField) where T : IEntitySet, new()
        {
            return this.QueryForEntityDictionary<K, T>(keyField, DataReaderFields.All);
        }

        /// <summary>
        /// Each row's keyField column is read as K and becomes the dictionary key. A repeated key
        /// makes Dictionary.Add throw ArgumentException, and the using block still disposes the
        /// reader.
        /// </summary>
        public Dictionary<K, T> QueryForEntityDictionary<K, T>(string keyField, DataReaderFields fields) where T : IEntitySet, new()
        {
            Dictionary<K, T> result = new Dictionary<K, T>();
            using (XSQLiteDbReader reader = this.ExecutePageReader())
            {
                while (reader.Next)
                {
                    K key = reader.Get<K>(keyField);
                    T entity = new T();
                    entity.SetProperty(reader, fields);
                    result.Add(key, entity);
                }
            }
            return result;
        }


        #endregion

    }

}
