namespace LanraBex.Common
{
    /// <summary>
    /// 数据库查询次数计数器。
    /// </summary>
    public static class QueryCounter
    {
        /// <summary>
        /// 获取或设置已执行的查询次数。
        /// </summary>
        public static int QueryTimes { get; set; }
    }
}
