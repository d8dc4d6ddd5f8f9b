namespace LanraBex.Model
{
    /// <summary>
    /// 能从数据读取器填充自身的实体。
    /// </summary>
    public interface IEntitySet
    {
        /// <summary>
        /// 从数据读取器的当前记录填充实体的属性。
        /// </summary>
        /// <param name="reader">数据读取器</param>
        /// <param name="fields">要填充的字段</param>
        void SetProperty(DataReaderWrap reader, DataReaderFields fields);
    }
}
