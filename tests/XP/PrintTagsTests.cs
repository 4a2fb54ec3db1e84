/*
 * Tests that the global Print tag builders fill cash order and legal client tags as expected. The
 * KO1 and KO2 tests read tags from returned dictionaries. The legal test builds an Item, wraps it
 * in ClientInfo and reads the tag written into a supplied dictionary.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Clients;
using Tortalor.Aquilon2.Core;
using Xunit;

namespace Back.Tests.XP
{
    /// <summary>
    /// The cash order tags of the global Print.
    /// </summary>
    public class PrintTagsTests
    {
        [Fact]
        public void KO1InnerWithoutPaymentOrderGivesEmptyContractAndUserTags()
        {
            var tags = global::Print.GetTagsForKO1_Inner(0, -1, new DateTime(2026, 2, 1), 0, "", "50.01:КАССА", 1500, "Взнос", "", "ООО Пример", "Пример", "Касса",
                "", "", "", "123", new DateTime(2026, 2, 1));

            Assert.Equal("", tags["contractNumber"]);
            // The tag is expected to keep only the part of "50.01:КАССА" before the colon, giving
            // "50.01".
            Assert.Equal("50.01", tags["ka"]);
            Assert.Equal("", tags["puFIO"]);
            Assert.Equal("", tags["suFIO"]);
        }

        [Fact]
        public void KO2InnerWithoutPaymentOrderGivesAnEmptyContractNumber()
        {
            var tags = global::Print.GetTagsForKO2_Inner(0, -1, new DateTime(2026, 2, 1), 0, "", "50.01:КАССА", 1500, "Выдача", "ООО Пример", "Пример", "Касса",
                "", "", "", "123", new DateTime(2026, 2, 1));

            Assert.Equal("", tags["contractNumber"]);
        }

        [Fact]
        public void LegalTagsOfACompanyCarryItsCompanyOgrn()
        {
            var item = new Item { Properties = new Dictionary<long, Property>() };
            // Local helper that stores each TextProperty under its own ID, so a repeated ID would
            // throw from Dictionary.Add.
            void Add(long id, string alias, string value) => item.Properties.Add(id, new TextProperty { ID = id, Alias = alias, StringValue = value });
            // Property 15 has no alias; its value is expected to come back as l_Ogrn.
            Add(15, "", "1027700000001");
            Add(100, "ClietntLegalType", "1");
            Add(101, "CompanyName", "Пример");
            Add(102, "CompanyFactAddress", "{}");
            Add(103, "CompanyPostalAddress", "{}");
            // AddTagsForLegal returns nothing here; it writes into this dictionary.
            var tags = new Dictionary<string, string>();

            global::Print.AddTagsForLegal(tags, new ClientInfo(item), "");

            Assert.Equal("1027700000001", tags["l_Ogrn"]);
        }
    }
}
