/*
 * Wraps an IDataReader so callers step through rows with Next and read fields by column name as
 * typed values, while subclasses supply the ordinal-based Get that converts values and maps DBNull
 * to the default. Reading Next advances the reader, so each access consumes a row. Dispose closes
 * the wrapped reader.
 */
using System;
using System.Data;

namespace LanraBex.Model
{
    /// <summary>
    /// 数据读取器的包装类，按类型读取字段的值。
    /// </summary>
    public abstract class DataReaderWrap : IDisposable
    {
        private IDataReader _innerReader;

        protected DataReaderWrap(IDataReader reader)
        {
            this._innerReader = reader;
        }

        /// <summary>
        /// 获取被包装的数据读取器。
        /// </summary>
        public IDataReader InnerReader { get { return this._innerReader; } }

        /// <summary>
        /// 前进到下一条记录，没有记录时返回false。
        /// </summary>
        public bool Next { get { return this._innerReader.Read(); } }

        /// <summary>
        /// 读取指定序号的字段的值，值为DBNull时返回默认值。
        /// </summary>
        /// <param name="index">字段的序号</param>
        /// <param name="defaultValue">默认值</param>
        /// <param name="resultType">结果的类型</param>
        /// <returns>字段的值</returns>
        public abstract object Get(int index, object defaultValue, Type resultType);

        /// <summary>
        /// 读取指定名称的字段的值，值为DBNull时返回default(T)；可空类型按其基础类型读取。
        /// </summary>
        /// <typeparam name="T">结果的类型</typeparam>
        /// <param name="name">字段名</param>
        /// <returns>字段的值</returns>
        public T Get<T>(string name)
        {
            // Asking for int? passes int to the subclass with a null default, so a NULL column
            // reads as null while a stored value reads as an int.
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)this.Get(this._innerReader.GetOrdinal(name), default(T), type);
        }

        public void Dispose()
        {
            this._innerReader.Close();
        }
    }
}
