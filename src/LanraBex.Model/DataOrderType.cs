namespace LanraBex.Model
{
    /// <summary>
    /// 数据排序方式。
    /// </summary>
    public enum DataOrderType
    {
        /// <summary>
        /// 升序。
        /// </summary>
        Assend,

        /// <summary>
        /// 降序。
        /// </summary>
        Desend
    }
}
