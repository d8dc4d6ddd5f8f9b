using System;

namespace LanraBex.Common
{
    /// <summary>
    /// 全局常量。
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// 存入SQLite的最小日期，更早的日期按此存放，读出时还原为DateTime.MinValue。
        /// </summary>
        public static readonly DateTime SQLITE_MIN_DATE_TIME = new DateTime(1753, 1, 1);

        /// <summary>
        /// 存入SQLite的最大日期，更晚的日期按此存放，读出时还原为DateTime.MaxValue。
        /// </summary>
        public static readonly DateTime SQLITE_MAX_DATE_TIME = new DateTime(9999, 12, 31);
    }
}
