using Tortalor.KORM;
using Xunit;

namespace Back.Tests.Korm
{
    public class MappingSqlTests
    {
        [ClassMap("Clients")]
        public class Client
        {
            [PropertyMap(IsKeyColumn = true)]
            public int Id { get; set; }

            [PropertyMap(Rename = "FullName")]
            public string Name { get; set; }

            public string Phone { get; set; }

            [PropertyMap(Ignore = true)]
            public string Cache { get; set; }
        }

        [Fact]
        public void InsertQueryComesFromTheClassMapping()
        {
            var client = new Client { Id = 7, Name = "Ivanov" };
            var mapping = ORM.Core.GetMappingByAttributes(typeof(Client));

            var sql = ORM.Core.GetInsertQuery(client, mapping, ORM.Core.GetDefaultTableName(client), true);

            Assert.Equal("INSERT INTO Clients (FullName, Phone) VALUES (@FullName, @Phone); SELECT SCOPE_IDENTITY();", sql);
        }

        [Fact]
        public void MetaQueryExpandsNamesAndPairsWithAlias()
        {
            var sql = ORM.Core.MetaQueryToSql("SELECT {Names:c.*} FROM Clients c WHERE {NameValuePairs:c.*}", typeof(Client), new NameValuePair[0]);

            Assert.Equal("SELECT c.Id, c.FullName, c.Phone FROM Clients c WHERE c.Id = @Id, c.FullName = @FullName, c.Phone = @Phone", sql);
        }
    }
}
