/*
 * Checks the SQL that ORM.Core builds from attribute mappings: the insert statement and the
 * {Names:...} and {NameValuePairs:...} placeholders of meta-queries. The part after the colon
 * picks the columns. * means all mapped columns, alias.* means the same columns prefixed with the
 * alias, and any other name means a set declared with PropertyMap.Set.
 */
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

            // The key column Id is left out of the insert, and its value is read back with
            // SCOPE_IDENTITY. Name is written as FullName, Phone is mapped by default and Cache is
            // ignored.
            Assert.Equal("INSERT INTO Clients (FullName, Phone) VALUES (@FullName, @Phone); SELECT SCOPE_IDENTITY();", sql);
        }

        [Fact]
        public void MetaQueryExpandsNamesAndPairsWithAlias()
        {
            var sql = ORM.Core.MetaQueryToSql("SELECT {Names:c.*} FROM Clients c WHERE {NameValuePairs:c.*}", typeof(Client), new NameValuePair[0]);

            // Pairs are joined with commas wherever the placeholder stands, including after WHERE.
            Assert.Equal("SELECT c.Id, c.FullName, c.Phone FROM Clients c WHERE c.Id = @Id, c.FullName = @FullName, c.Phone = @Phone", sql);
        }

        [Fact]
        public void MetaQueryExpandsNamesAfterAnotherPlaceholder()
        {
            var sql = ORM.Core.MetaQueryToSql("UPDATE Clients SET {NameValuePairs:*} WHERE Id = @Id; SELECT {Names:*} FROM Clients", typeof(Client), new NameValuePair[0]);

            // The second placeholder still expands after the first has already changed the text
            // before it.
            Assert.Equal("UPDATE Clients SET Id = @Id, FullName = @FullName, Phone = @Phone WHERE Id = @Id; SELECT Id, FullName, Phone FROM Clients", sql);
        }

        public class Branch
        {
            public class Office
            {
                [PropertyMap(Set = "Short", Rename = "BranchCode")]
                public string Code { get; set; }
            }
        }

        public class Depot
        {
            public class Office
            {
                [PropertyMap(Set = "Short", Rename = "DepotCode")]
                public string Code { get; set; }
            }
        }

        [Fact]
        public void NamedSetOfEachSameNamedClassKeepsItsOwnColumns()
        {
            // Both nested classes are named Office. Branch.Office is mapped first, so its Short
            // set already exists when Depot.Office is mapped.
            ORM.Core.MetaQueryToSql("SELECT {Names:Short} FROM Branches", typeof(Branch.Office), new NameValuePair[0]);
            var sql = ORM.Core.MetaQueryToSql("SELECT {Names:Short} FROM Depots", typeof(Depot.Office), new NameValuePair[0]);

            // Depot.Office gets its own DepotCode, not the BranchCode of the same-named class.
            Assert.Equal("SELECT DepotCode FROM Depots", sql);
        }
    }
}
