/*
 * Checks how DependencyResolver sorts the tables of a set of transfer items into an ordered list
 * and a cyclic list, both holding lower-cased table names. ProcessTables is called once on a fresh
 * resolver, and the results are read afterwards from OrderedTables and CyclicTables.
 */
using System.Collections.Generic;
using DRADELIN.Base.Common.TransferData;
using Xunit;

namespace Back.Tests.Base.TransferData
{
    /// <summary>
    /// The data import orders its tables so that each one is loaded after the tables it depends on.
    /// </summary>
    public class DependencyResolverTests
    {
        [Fact]
        public void TableDependingOnATableOutsideTheImportIsOrderedAlone()
        {
            var items = new List<TransferItem>
            {
                new TransferItem
                {
                    TableName = "Items_15", ItemId = 1,
                    DependentProperties = new List<DependentProperty> { new DependentProperty { Property = "ClientId", TableName = "Items_14" } }
                }
            };
            var resolver = new DependencyResolver();

            resolver.ProcessTables(items);

            // Items_15 depends on Items_14, which no item in the list belongs to, and that does
            // not hold it back; its name comes out lower-cased.
            Assert.Equal(new[] { "items_15" }, resolver.OrderedTables);
            Assert.Empty(resolver.CyclicTables);
        }

        [Fact]
        public void AnItemWithoutADependencyListIsOrderedWithItsCyclicTable()
        {
            var items = new List<TransferItem>
            {
                new TransferItem { TableName = "A", ItemId = 1, DependentProperties = new List<DependentProperty> { new DependentProperty { Property = "BId", TableName = "B" } } },
                new TransferItem { TableName = "B", ItemId = 2, DependentProperties = new List<DependentProperty> { new DependentProperty { Property = "AId", TableName = "A" } } },
                new TransferItem { TableName = "A", ItemId = 3, DependentProperties = null }
            };
            var resolver = new DependencyResolver();

            resolver.ProcessTables(items);

            // A and B point at each other, so both land in CyclicTables. The third item of table A
            // has a null dependency list, and that does not move A into OrderedTables.
            Assert.Empty(resolver.OrderedTables);
            Assert.Equal(new[] { "a", "b" }, resolver.CyclicTables);
        }
    }
}
