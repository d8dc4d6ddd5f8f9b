/*
 * Wraps a SQLite session and a single reused SQLiteCommand so callers can run SQL text and get
 * back scalars, readers, data sets, tables, row counts or mapped objects. Every Execute method
 * goes through CreateCommand, which binds the shared command to the session's connection, opens it
 * when needed, attaches the session transaction if there is one, and optionally prepares it.
 * Parameters made by CreateParameter are added to that same command, so they must be created
 * before the Execute call and stay attached for later calls until Dispose clears them. The typed
 * QueryFor helpers build either on ExecuteDataTable with reflection mapping or on ExecuteReader
 * with the entity's own SetProperty. When RecordQueryTimes is true, each finished execution adds
 * one to the static QueryCounter.QueryTimes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using LanraBex.Common;
using LanraBex.Model;

namespace LanraBex.DataAccess.SQLite
{
    /// <summary>
    /// SQLite数据库连接类
    /// </summary>
    public class SQLiteQuery : IDisposable
    {
        /// <summary>
        /// Set once the shared command has been prepared, so Prepare runs at most once per instance
        /// even when several queries are executed.
        /// </summary>
        private bool _prepared = false;

        /// <summary>
        /// True only when the Session getter created the session itself; Dispose reads it to decide
        /// whether this instance must dispose the session.
        /// </summary>
        private bool _ownSession;

        /// <summary>
        /// Created lazily by the Session getter or assigned once from outside through the setter.
        /// </summary>
        private SQLiteSession _session;

        /// <summary>
        /// Defaults to true, so every execution is counted unless a caller turns it off.
        /// </summary>
        private bool _recordQueryTimes = true;

        /// <summary>
        /// One command object reused by every execution and every CreateParameter call; its
        /// Parameters collection carries over between queries.
        /// </summary>
        private SQLiteCommand _command;

        private CommandType _commandType = CommandType.Text;

        /// <summary>
        /// Timeout in seconds, copied onto the command each time CreateCommand runs.
        /// </summary>
        private int _commandTimeout = 20;

        private bool _isPrepare = false;

        /// <summary>
        /// Created lazily by the QueryPager getter, which hands it this query.
        /// </summary>
        private SQLiteQueryPager _queryPager;

        /// <summary>
        /// 默认数据文件的存放位置
        /// </summary>
        private static string _defaultDbFilePath;

        /// <summary>
        /// SQLiteQuery构造函数
        /// </summary>
        public SQLiteQuery()
        {
            // ConnectionString is an auto-property with no initializer, so here it is still unset
            // and the default file path is used.
            if (string.IsNullOrEmpty(ConnectionString))
            {
                // Path.Combine joins the application base directory with the configured relative
                // path, for example a base of C:\app\ and a path of data\main.db gives "Data
                // Source = C:\app\data\main.db;"; a rooted path is used as it stands, and a null
                // path makes Path.Combine throw.
                ConnectionString = "Data Source = " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultDbFilePath) + ";";
            }
        }

        /// <summary>
        /// Uses the given path verbatim in the connection string, with no base-directory
        /// resolution.
        /// </summary>
        public SQLiteQuery(string dbFilePath)
        {
            ConnectionString = "Data Source = " + dbFilePath + ";";
        }

        /// <summary>
        /// Controls whether each Execute method increments the shared QueryCounter.QueryTimes after
        /// it completes.
        /// </summary>
        public bool RecordQueryTimes
        {
            get
            {
                return _recordQueryTimes;
            }
            set
            {
                _recordQueryTimes = value;
            }
        }

        /// <summary>
        /// 默认数据文件的存放位置，如果没有指定，那么就默认为配置文件中SQLiteDbFile指定的那个路径
        /// </summary>
        public static string DefaultDbFilePath
        {
            // The value is static and shared by every instance; it is read from the SQLiteDbFile
            // app setting whenever the cached value is null or empty, so assigning an empty value
            // makes the next read fall back to configuration again.
            get
            {
                if (string.IsNullOrEmpty(_defaultDbFilePath))
                {
                    _defaultDbFilePath = ConfigurationManager.AppSettings["SQLiteDbFile"];
                }

                return _defaultDbFilePath;
            }
            set
            {
                _defaultDbFilePath = value;
            }
        }
        
        /// <summary>
        /// 数据库连接
        /// </summary>
        public SQLiteSession Session
        {
            // The first read creates a session from ConnectionString and marks it as owned, which
            // also makes any later attempt to assign a session throw.
            get
            {
                if (_session == null)
                {
                    _session = new SQLiteSession(ConnectionString, false);
                    _ownSession = true;
                }

                return _session;
            }
            set
            {
                // A session may only be supplied before one exists; a supplied session leaves
                // _ownSession false, so Dispose does not dispose it.
                if (_session != null)
                {
                    throw new Exception("当前SQLiteSession已经存在！");
                }

                _session = value;
            }
        }

        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public string ConnectionString
        {
            get;
            set;
        }

        /// <summary>
        /// SQLiteCommand实例
        /// </summary>
        public SQLiteCommand Command
        {
            // Created lazily so CreateParameter can add parameters before the first execution sets
            // up connection and text.
            get
            {
                if(_command == null)
                {
                    _command = new SQLiteCommand();
                }

                return _command;
            }
            set
            {
                _command = value;
            }
        }

        /// <summary>
        /// SQLiteCommandType实例
        /// </summary>
        public CommandType CommandType
        {
            get
            {
                return _commandType;
            }
            set
            {
                _commandType = value;
            }
        }

        /// <summary>
        /// SQLiteCommand的超时时间，默认是20秒
        /// </summary>
        public int CommandTimeout
        {
            get
            {
                return _commandTimeout;
            }
            set
            {
                _commandTimeout = value;
            }
        }

        /// <summary>
        /// SQLiteCommand对象是否进行Prepare
        /// </summary>
        public bool IsPrepare
        {
            get
            {
                return _isPrepare;
            }
            set
            {
                _isPrepare = value;
            }
        }

        /// <summary>
        /// The pager is built around this instance, so it shares the same session and command.
        /// </summary>
        public SQLiteQueryPager QueryPager
        {
            get
            {
                if (_queryPager == null) _queryPager = new SQLiteQueryPager(this);

                return _queryPager;
            }
            set
            {
                _queryPager = value;
            }
        }

        /// <summary>
        /// 创建SQLiteCommand对象
        /// </summary>
        /// <param name="commandText">SQL语句</param>
        /// <returns></returns>
        private SQLiteCommand CreateCommand(string commandText)
        {
            // Reuses the shared command rather than creating a new one, which keeps parameters
            // already added through CreateParameter.
            SQLiteCommand cmdDb = Command;

            // Reading Session here creates an owned session if none was set or supplied.
            cmdDb.Connection = Session.Connection;
            cmdDb.CommandText = commandText;
            cmdDb.CommandType = CommandType;
            cmdDb.CommandTimeout = CommandTimeout;

            // Opens the connection only when it is not already open, so consecutive executions
            // share one open connection.
            if (cmdDb.Connection.State != ConnectionState.Open)
                cmdDb.Connection.Open();

            // The command joins the session's transaction when one exists, so statements run
            // inside it.
            if (Session.Transaction != null)
                cmdDb.Transaction = Session.Transaction;

            // Prepare needs an open connection and the command text, so it is done after both are
            // set; the _prepared flag keeps it to the first call.
            if (IsPrepare == true
                && _prepared == false)
            {
                cmdDb.Prepare();
                _prepared = true;
            }

            return cmdDb;
        }

        /// <summary>
        /// 创建参数
        /// </summary>
        /// <typeparam name="T">参数的类型</typeparam>
        /// <param name="name">参数名</param>
        /// <param name="value">参数的值</param>
        /// <param name="type">参数的类型</param>
        /// <returns>参数对象</returns>
        public SQLiteParameter CreateParameter<T>(string name, T value, DbType type)
        {
            // Passes null size and direction, which the worker treats as leaving those settings
            // unchanged.
            return CreateParameter(name, value, type, null, null);
        }

        /// <summary>
        /// 创建参数
        /// </summary>
        /// <typeparam name="T">参数的类型</typeparam>
        /// <param name="name">参数名</param>
        /// <param name="value">参数的值</param>
        /// <param name="type">参数的类型</param>
        /// <param name="size">参数的大小，用于Bit、NChar、NVarChar等类型。</param>
        /// <returns>参数对象</returns>
        public SQLiteParameter CreateParameter<T>(string name, T value, DbType type, int size)
        {
            return CreateParameter(name, value, type, size, null);
        }

        /// <summary>
        /// 创建参数
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="type">参数的类型</param>
        /// <param name="direction">参数的输入输出方向</param>
        /// <returns>参数对象</returns>
        public SQLiteParameter CreateParameter<T>(string name, DbType type, ParameterDirection direction)
        {
            // The value is default(T): null for reference and nullable types, which becomes
            // DBNull, or zero-like for value types, for example CreateParameter<int>("@id",
            // DbType.Int32, ParameterDirection.Output) gives Value 0.
            return CreateParameter(name, default(T), type, null, direction);
        }

        /// <summary>
        /// 创建参数
        /// </summary>
        /// <param name="name">参数名</param>
        /// <param name="type">参数的类型</param>
        /// <param name="direction">参数的输入输出方向</param>
        /// <returns>参数对象</returns>
        public SQLiteParameter CreateParameter<T>(string name, DbType type, int size, ParameterDirection direction)
        {
            return CreateParameter(name, default(T), type, size, direction);
        }


        /// <summary>
        /// 创建参数
        /// </summary>
        /// <typeparam name="T">参数的类型</typeparam>
        /// <param name="name">参数名</param>
        /// <param name="value">参数的值</param>
        /// <param name="type">参数的类型</param>
        /// <param name="size">参数的大小，用于Bit、NChar、NVarChar等类型。</param>
        /// <param name="direction">参数的输入输出方向</param>
        /// <returns>参数对象</returns>
        private SQLiteParameter CreateParameter<T>(string name, T value, DbType? type, int? size, ParameterDirection? direction)
        {
            // Shared worker for the public overloads; null size or direction means that property
            // is not touched.
            SQLiteParameter parameter;

            if (type == null)
                throw new ArgumentNullException("type", "必须指定DbType");

            // An existing parameter with the same name is reused and overwritten, so calling this
            // again for a later query updates the value instead of adding a second parameter.
            if (Command.Parameters.Contains(name))
            {
                parameter = Command.Parameters[name];
            }
            else
            {
                parameter = new SQLiteParameter();
                parameter.ParameterName = name;
                Command.Parameters.Add(parameter);
            }

            if (type != null)
                parameter.DbType = type.Value;

            // A null value, including a null nullable, is stored as DBNull so the provider sends
            // SQL NULL.
            if (value == null)
            {
                parameter.Value = DBNull.Value;
            }
            else
            {
                // DateTime values are clamped into the range Globals.SQLITE_MIN_DATE_TIME to
                // Globals.SQLITE_MAX_DATE_TIME; for example DateTime.MinValue is stored as
                // SQLITE_MIN_DATE_TIME, and ExecuteScalar<T> maps that year back to
                // DateTime.MinValue on reading.
                if (value is DateTime || value is DateTime?)
                {
                    if (Convert.ToDateTime(value) < Globals.SQLITE_MIN_DATE_TIME)
                        parameter.Value = Globals.SQLITE_MIN_DATE_TIME;
                    else if (Convert.ToDateTime(value) > Globals.SQLITE_MAX_DATE_TIME)
                        parameter.Value = Globals.SQLITE_MAX_DATE_TIME;
                    else
                        parameter.Value = value;
                }
                else
                    parameter.Value = value;
            }

            // Size and direction are set only when given, so a reused parameter keeps any size or
            // direction it had from an earlier call.
            if (size != null)
                parameter.Size = size.Value;

            if (direction != null)
                parameter.Direction = direction.Value;

            return parameter;
        }

        /// <summary>
        /// 提供基本数据操作
        /// </summary>
        #region 数据操作

        /// <summary>
        /// Executes the query, and returns the first column of the first row in the result set returned by the query.
        /// Additional columns or rows are ignored.
        /// </summary>
        /// <param name="commandText">The SQL command.</param>
        /// <returns>The first column of the first row in the result set returned by the query.</returns>
        public object ExecuteScalar(string commandText)
        {
            object result;
            // CreateCommand opens the connection and applies text, type, timeout, transaction and
            // parameters before running.
            var command = CreateCommand(commandText);
            result = command.ExecuteScalar();
            // The counter is incremented only after the command returns; an execution that throws
            // is not counted.
            if (_recordQueryTimes)
            {
                QueryCounter.QueryTimes += 1;
            }

            return result;
        }


        public T ExecuteScalar<T>(string commandText)
        {
            // Passes default(T) as the fallback, so no row or a NULL value yields null, zero or
            // false depending on T.
            return ExecuteScalar(commandText, default(T));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="commandText"></param>
        /// <param name="defaultValue">T默认值</param>
        /// <returns></returns>
        public T ExecuteScalar<T>(string commandText, T defaultValue)
        {
            // No row gives a null result and a NULL column gives DBNull; both return defaultValue
            // before any conversion.
            object result = ExecuteScalar(commandText);
            if (result == null || result == DBNull.Value) return defaultValue;
           
            // 比较常见的也放到上面，一般就只有这些类型吧
            switch (Type.GetTypeCode(Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T)))
            {
                case TypeCode.Boolean:
                    return (T)(object)Convert.ToBoolean(result);
                case TypeCode.Byte:
                    return (T)(object)Convert.ToByte(result);
                case TypeCode.Char:
                    return (T)(object)Convert.ToChar(result);
                case TypeCode.DateTime:
                    // SQLite中的最小、最大日期要转化为DateTime的最小、最大值
                    DateTime time = Convert.ToDateTime(result);

                    // Only the year is compared, so any stored date in the same year as a SQLite
                    // bound is mapped back to DateTime.MinValue or DateTime.MaxValue.
                    if (time.Year == Globals.SQLITE_MIN_DATE_TIME.Year)
                        time = DateTime.MinValue;
                    else if (time.Year == Globals.SQLITE_MAX_DATE_TIME.Year)
                        time = DateTime.MaxValue;

                    return (T)(object)time;
                case TypeCode.Decimal:
                    return (T)(object)Convert.ToDecimal(result);
                case TypeCode.Double:
                    return (T)(object)Convert.ToDouble(result);
                case TypeCode.Int16:
                    return (T)(object)Convert.ToInt16(result);
                case TypeCode.Int32:
                    return (T)(object)Convert.ToInt32(result);
                case TypeCode.Int64:
                    return (T)(object)Convert.ToInt64(result);
                case TypeCode.SByte:
                    return (T)(object)Convert.ToSByte(result);
                case TypeCode.Single:
                    return (T)(object)Convert.ToSingle(result);
                case TypeCode.String:
                    return (T)(object)Convert.ToString(result);
                case TypeCode.UInt16:
                    return (T)(object)Convert.ToUInt16(result);
                case TypeCode.UInt32:
                    return (T)(object)Convert.ToUInt32(result);
                case TypeCode.UInt64:
                    return (T)(object)Convert.ToUInt64(result);
                // Types without a case, such as byte arrays or Guid, are cast directly and throw
                // InvalidCastException when the stored type differs.
                default:
                    return (T)result;
            }
        }

        /// <summary>
        /// Executes the query, and returns a reader over the result set returned by the query.
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public XSQLiteDbReader ExecuteReader(string commandText)
        {
            // The returned reader keeps the shared command's connection busy until it is disposed;
            // the QueryFor entity methods wrap it in using for that reason.
            XSQLiteDbReader result;
            var command = CreateCommand(commandText);
            var reader = command.ExecuteReader();
            result = new XSQLiteDbReader(reader);
            // Counted once the reader is created, not after the rows have been read.
            if (_recordQueryTimes)
            {
                QueryCounter.QueryTimes += 1;
            }

            return result;
        }

        /// <summary>
        /// Executes the query, and returns a data set holding only the schema of the result.
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public DataSet ExecuteSchemaDataSet(string commandText)
        {
            DataSet dataset = new DataSet();
            var command = this.CreateCommand(commandText);

            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
            {
                // FillSchema reads only column metadata into the data set, so the tables it
                // returns hold no rows.
                adapter.FillSchema(dataset, SchemaType.Mapped);
            }
            if (_recordQueryTimes)
            {
                QueryCounter.QueryTimes += 1;
            }

            return dataset;
        }

        /// <summary>
        /// Executes the query, and returns the data set.
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public DataSet ExecuteDataSet(string commandText)
        {
            DataSet result = new DataSet();
            var command = this.CreateCommand(commandText);

            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
            {
                // Fill adds one table per result set returned by the command text.
                adapter.Fill(result);
            }
            if (_recordQueryTimes)
            {
                QueryCounter.QueryTimes += 1;
            }

            return result;
        }

        /// <summary>
        /// Executes the query, and returns the data table.
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public DataTable ExecuteDataTable(string commandText)
        {
            DataTable result = new DataTable();
            var command = CreateCommand(commandText);

            // The adapter is disposed after filling, while the shared command stays available for
            // later queries.
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(command))
            {
                adapter.Fill(result);
            }
            if (_recordQueryTimes)
            {
                QueryCounter.QueryTimes += 1;
            }

            return result;
        }

        /// <summary>
        /// Executes the query, and returns the number of row
        /// </summary>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public int ExecuteNonQuery(string commandText)
        {
            int result;
            var command = CreateCommand(commandText);
            // Returns the number of rows changed by the statement.
            result = command.ExecuteNonQuery();
            if (_recordQueryTimes)
            {
                QueryCounter.QueryTimes += 1;
            }

            return result;
        }

        /// <summary>
        /// 把结果集的第一行按列名映射到对象的同名属性上。如果结果集为空，那么返回默认值。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="commandText">查询的SQL语句</param>
        /// <returns></returns>
        [Obsolete("使用了反射机制，尽可能避免使用")]
        public T QueryForObject<T>(string commandText)
        {
            // Rows beyond the first are ignored, and with no rows the result is default(T), which
            // is null for classes.
            T result;

            object value = null;
            DataTable dataTable = ExecuteDataTable(commandText);

            if (dataTable != null && dataTable.Rows.Count > 0)
            {
                DataRow row = dataTable.Rows[0];
                Type type = typeof(T);

                // Activator.CreateInstance<T> requires T to have a public parameterless
                // constructor.
                result = Activator.CreateInstance<T>();

                foreach (DataColumn column in dataTable.Columns)
                {
                    // GetProperty matches the column name to a public property with the exact,
                    // case-sensitive name; columns without a matching property are skipped.
                    var property = type.GetProperty(column.ColumnName);

                    if (property != null)
                    {
                        Type propertyType = property.PropertyType;
                        object rowValue = row[column.ColumnName];

                        // A DBNull cell is not null, so its empty-string form is also handed to
                        // StringHelper.TryParse.
                        if (rowValue != null)
                        {
                            // Values go through their string form and StringHelper.TryParse into
                            // the property type; when TryParse returns false the property keeps
                            // its default value.
                            if (StringHelper.TryParse(rowValue.ToString(), propertyType, out value))
                            {
                                property.SetValue(result, value, null);
                            }
                        }
                    }
                }
            }
            else
            {
                result = default(T);
            }

            return result;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="commandText"></param>
        /// <returns>返回实体集合的列表</returns>
        [Obsolete("使用了反射机制，尽可能避免使用")]
        public List<T> QueryForList<T>(string commandText)
        {
            // An empty result produces an empty list rather than null.
            List<T> result = new List<T>();

            object value = null;
            DataTable dataTable = ExecuteDataTable(commandText);
            Type type = typeof(T);

            // Each row gets a new instance populated with the same name-based mapping as
            // QueryForObject.
            foreach (DataRow row in dataTable.Rows)
            {
                T model = Activator.CreateInstance<T>();

                foreach (DataColumn column in dataTable.Columns)
                {
                    var property = type.GetProperty(column.ColumnName);

                    if (property != null)
                    {
                        Type propertyType = property.PropertyType;
                        object rowValue = row[column.ColumnName];

                        if (rowValue != null)
                        {
                            if (StringHelper.TryParse(rowValue.ToString(), propertyType, out value))
                            {
                                property.SetValue(model, value, null);
                            }
                        }
                    }
                }

                result.Add(model);
            }

            return result;
        }

        [Obsolete("使用了反射机制，尽可能避免使用")]
        public Dictionary<K, V> QueryForDictionary<K, V>(string commandText, string keyField)
        {
            Dictionary<K, V> result = new Dictionary<K, V>();

            object value = null;
            DataTable dataTable = ExecuteDataTable(commandText);
            Type type = typeof(V);
            // The key field must name a property on V; when none exists the query still runs but
            // an empty dictionary is returned.
            var keyProperty = type.GetProperty(keyField);

            if (keyProperty != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    V model = Activator.CreateInstance<V>();
                    // Indexing the row by keyField throws ArgumentException if the result has no
                    // column with that name.
                    object keyVar = row[keyField];
                    // The key is converted from its string form by StringHelper.TryParse, with
                    // default(K) passed as the second argument.
                    K keyValue = StringHelper.TryParse(keyVar.ToString(), default(K));

                    foreach (DataColumn column in dataTable.Columns)
                    {
                        var property = type.GetProperty(column.ColumnName);

                        if (property != null)
                        {
                            Type propertyType = property.PropertyType;
                            object rowValue = row[column.ColumnName];

                            if (rowValue != null)
                            {
                                if (StringHelper.TryParse(rowValue.ToString(), propertyType, out value))
                                {
                                    property.SetValue(model, value, null);
                                }
                            }
                        }
                    }

                    // Dictionary.Add throws ArgumentException when two rows produce the same key.
                    result.Add(keyValue, model);
                }

            }

            return result;
        }


        /// <summary>
        /// Executes the query, and returns the first row in the result set returned by the query.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public T QueryForEntity<T>(string commandText) where T : IEntitySet, new()
        {
            // DataReaderFields.All asks the entity to populate every field it knows.
            return QueryForEntity<T>(commandText, DataReaderFields.All);
        }

        /// <summary>
        /// Executes the query, and returns the first row in the result set returned by the query.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <param name="commandText"></param>
        /// <param name="fields">The fields by which the resulting object will be populated. If not all fields are 
        /// to be populated, choose <b>RequireFields</b> and apply the required DataFields to the enumeration.</param>
        /// <returns></returns>
        public T QueryForEntity<T>(string commandText, DataReaderFields fields) where T : IEntitySet, new()
        {
            T result;

            // The using block disposes the reader even if SetProperty throws, which releases the
            // connection for the next query.
            using (XSQLiteDbReader reader = ExecuteReader(commandText))
            {
                // Next advances to the first row; when it is false the result is default(T), null
                // for class entities.
                if (reader.Next)
                {
                    result = new T();
                    // The entity fills itself from the reader's current row, limited to the
                    // requested fields.
                    result.SetProperty(reader, fields);
                }
                else
                {
                    result = default(T);
                }
            }

            return result;
        }


        /// <summary>
        /// Executes the query, and returns an entity list of result.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public List<T> QueryForEntityList<T>(string commandText) where T : IEntitySet, new()
        {
            // Same as the overload below with every field populated.
            return QueryForEntityList<T>(commandText, DataReaderFields.All);
        }
        
        /// <summary>
        /// Executes the query, and returns an entity list of result.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public List<T> QueryForEntityList<T>(string commandText, DataReaderFields fields) where T : IEntitySet, new()
        {
            List<T> result = new List<T>();

            T entity;

            using (XSQLiteDbReader reader = ExecuteReader(commandText))
            {
                // One entity is created and filled per row, in the order the reader returns them.
                while (reader.Next)
                {
                    entity = new T();
                    entity.SetProperty(reader, fields);
                    result.Add(entity);
                }
            }

            return result;
        }

        /// <summary>
        /// Executes the query, and returns an entity collection of result.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <param name="commandText"></param>
        /// <returns></returns>
        public EL QueryForEntityList<EL, K, T>(string commandText)
            where EL : EntityCollectionBase<K, T>, new()
            where K : System.IComparable<K>
            where T : EntityBase<T>, IPrimaryKey<K>, new()
        {
            // Same as the overload below with every field populated.
            return QueryForEntityList<EL, K, T>(commandText, DataReaderFields.All);
        }

        /// <summary>
        /// Executes the query, and returns an entity collection of result.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <param name="commandText"></param>
        /// <param name="fields"></param>
        /// <returns></returns>
        public EL QueryForEntityList<EL, K, T>(string commandText, DataReaderFields fields)
            where EL : EntityCollectionBase<K, T>, new()
            where K : System.IComparable<K>
            where T : EntityBase<T>, IPrimaryKey<K>, new()
        {
            // The collection type is created through its parameterless constructor and entities
            // are added through its own Add.
            EL result = new EL();

            T entity;

            using (XSQLiteDbReader reader = ExecuteReader(commandText))
            {
                while (reader.Next)
                {
                    entity = new T();
                    entity.SetProperty(reader, fields);
                    result.Add(entity);
                }
            }

            return result;
        }


        /// <summary>
        /// Same as the overload below with every field populated.
        /// </summary>
        public Dictionary<K, T> QueryForEntityDictionary<K, T>(string commandText, string keyField) where T : IEntitySet, new()
        {
            return QueryForEntityDictionary<K, T>(commandText, keyField, DataReaderFields.All);
        }

        public Dictionary<K, T> QueryForEntityDictionary<K, T>(string commandText, string keyField, DataReaderFields fields) where T : IEntitySet, new()
        {
            Dictionary<K, T> result = new Dictionary<K, T>();

            T entity;

            using (XSQLiteDbReader reader = ExecuteReader(commandText))
            {
                while (reader.Next)
                {
                    // The key is read from the current row before the entity is filled, so
                    // keyField must be a column in the result set.
                    K key = reader.Get<K>(keyField);
                    entity = new T();
                    entity.SetProperty(reader, fields);
                    // Dictionary.Add throws ArgumentException on a duplicate key; the using block
                    // still disposes the reader.
                    result.Add(key, entity);
                }
            }

            return result;
        }

        #endregion

        #region IDisposable 成员

        public void Dispose()
        {
            // Parameters are cleared before the command is disposed, so none are left attached to
            // it.
            if (Command != null)
            {
                Command.Parameters.Clear();
                Command.Dispose();
            }

            // Only a session created by the Session getter is disposed here; a session supplied
            // through the setter remains the caller's to dispose.
            if (_ownSession)
            {
                _session.Dispose();
            }
        }

        #endregion

    }
}
