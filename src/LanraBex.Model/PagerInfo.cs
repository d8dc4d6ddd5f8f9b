namespace LanraBex.Model
{
    /// <summary>
    /// 分页信息。
    /// </summary>
    public class PagerInfo
    {
        /// <summary>
        /// 获取或设置当前页码，从1开始。
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// 获取或设置每页的记录数。
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// 获取或设置总记录数，为null时由分页查询器统计。
        /// </summary>
        public int? RecordCount { get; set; }
    }
}
