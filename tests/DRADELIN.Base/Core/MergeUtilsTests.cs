/*
 * Tests reading a client's living and registry addresses out of a request's grouped fields: each
 * address field is found by its own code, and its display address comes from the JSON value.
 */
using System.Collections.Generic;
using DRADELIN.Base.Requests.Processor;
using LANBEREX.Fields;
using Xunit;

namespace Back.Tests.Base.Core
{
    /// <summary>
    /// A step holding both a registry and a living address gives each one back by its own field code.
    /// </summary>
    public class MergeUtilsTests
    {
        /// <summary>
        /// The value JSON holds the same text as source and result, so either could supply the
        /// display address.
        /// </summary>
        private static Field AddressField(string code, int order, string text) =>
            new Field { Code = code, Order = order, FieldType = "complex_DRADELIN.Base|Classes.Address", Value = "{\"source\":\"" + text + "\",\"result\":\"" + text + "\"}" };

        [Fact]
        public void LivingAndRegistryAddressesAreReadFromTheirOwnFields()
        {
            var list = new GroupsList();
            // The field orders are the reverse of their list positions, so only lookup by code
            // gives the expected pairing.
            list.Steps.Add(new FieldGroup
            {
                Code = "client", Order = 0, Fields = new List<Field>
                {
                    AddressField("client-address-register", 1, "Тверь, ул. Советская, 1"),
                    AddressField("client-address-leaving", 0, "Клин, ул. Ленина, 2")
                }
            });

            Assert.Equal("Клин, ул. Ленина, 2", list.GetLivingPlace(null, out _, out _).DisplayAddress);
            Assert.Equal("Тверь, ул. Советская, 1", list.GetRegistryAddress(null, out _, out _, out _).DisplayAddress);
        }
    }
}
