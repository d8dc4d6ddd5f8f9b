namespace LanraBex.Model
{
    /// <summary>
    /// 从数据读取器填充实体时读取的字段。
    /// </summary>
    public enum DataReaderFields
    {
        /// <summary>
        /// 所有字段。
        /// </summary>
        All
    }
}
