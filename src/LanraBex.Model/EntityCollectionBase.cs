/*
 * A KeyedCollection keyed by each entity's PrimaryKey, so on a long-keyed collection [3] finds the
 * entity with key 3; a duplicate key makes Add throw.
 */
using System;
using System.Collections.ObjectModel;

namespace LanraBex.Model
{
    /// <summary>
    /// 按主键索引的实体集合的基类。
    /// </summary>
    /// <typeparam name="K">主键的类型</typeparam>
    /// <typeparam name="T">实体的类型</typeparam>
    public abstract class EntityCollectionBase<K, T> : KeyedCollection<K, T>
        where K : IComparable<K>
        where T : EntityBase<T>, IPrimaryKey<K>, new()
    {
        protected override K GetKeyForItem(T item)
        {
            return item.PrimaryKey;
        }
    }
}
