namespace LanraBex.Model
{
    /// <summary>
    /// 有主键的实体。
    /// </summary>
    /// <typeparam name="K">主键的类型</typeparam>
    public interface IPrimaryKey<K>
    {
        /// <summary>
        /// 获取实体的主键。
        /// </summary>
        K PrimaryKey { get; }
    }
}
