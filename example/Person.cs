/*
 * Fills a Person from the reader's ID and Name columns by name; ID also serves as the primary key
 * that PersonCollection indexes by.
 */
using LanraBex.Model;

namespace LanraBex.Example
{
    /// <summary>
    /// 示例的实体：Person表的一行。
    /// </summary>
    public class Person : EntityBase<Person>, IPrimaryKey<long>
    {
        public long ID { get; set; }

        public string Name { get; set; }

        public long PrimaryKey { get { return this.ID; } }

        public override void SetProperty(DataReaderWrap reader, DataReaderFields fields)
        {
            this.ID = reader.Get<long>("ID");
            this.Name = reader.Get<string>("Name");
        }
    }
}
