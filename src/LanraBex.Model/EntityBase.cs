/*
 * Base for entities that fill themselves from a reader's current row, constrained to their own
 * type.
 */
namespace LanraBex.Model
{
    /// <summary>
    /// 实体的基类。
    /// </summary>
    /// <typeparam name="T">实体自身的类型</typeparam>
    public abstract class EntityBase<T> : IEntitySet where T : EntityBase<T>
    {
        public abstract void SetProperty(DataReaderWrap reader, DataReaderFields fields);
    }
}
