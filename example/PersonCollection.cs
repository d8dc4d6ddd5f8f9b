using LanraBex.Model;

namespace LanraBex.Example
{
    /// <summary>
    /// 按ID索引的Person集合。
    /// </summary>
    public class PersonCollection : EntityCollectionBase<long, Person>
    {
    }
}
