using LanraBex.Model;

namespace LanraBex.SQLiteDataAccess.Tests
{
    /// <summary>
    /// 调用方自己的实体，测试用。
    /// </summary>
    public class Person : EntityBase<Person>, IPrimaryKey<long>
    {
        public long ID { get; set; }

        public string Name { get; set; }

        public int? Age { get; set; }

        /// <summary>
        /// Collections key entities by this value, so collection[3] is the row with ID 3.
        /// </summary>
        public long PrimaryKey { get { return this.ID; } }

        /// <summary>
        /// Age is read as int? so that the NULL age on seeded row 2 stays null instead of becoming
        /// 0.
        /// </summary>
        public override void SetProperty(DataReaderWrap reader, DataReaderFields fields)
        {
            this.ID = reader.Get<long>("ID");
            this.Name = reader.Get<string>("Name");
            this.Age = reader.Get<int?>("Age");
        }
    }

    public class PersonCollection : EntityCollectionBase<long, Person>
    {
    }
}
