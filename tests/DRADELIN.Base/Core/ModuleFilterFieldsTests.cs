/*
 * Tests the SMS module's filter DTO as built by its factory from BaseDtoModuleManager. The filial
 * dropdown comes from a list of the user's filials, and the current values and smart-filter text
 * come from the posted values. For saved filters, filial choices are converted to list indexes and
 * back, and a saved filter can be chosen by ID. Field lookups search the primary fields and one
 * level of their sub-items.
 */
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Filials;
using DRADELIN.Base.ModuleFilter;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using Xunit;

namespace Back.Tests.Base.Core
{
    /// <summary>
    /// The SMS module's filter as its DtoFactory builds it: the user's filials, nested date fields, saved filters.
    /// </summary>
    public class ModuleFilterFieldsTests
    {
        /// <summary>
        /// Filial 6 is hidden from lists, yet it still takes a position when filials are turned
        /// into indexes.
        /// </summary>
        private static readonly List<FilialSimpleDTO> Filials = new List<FilialSimpleDTO>
        {
            new FilialSimpleDTO { ID = 5, Title = "North" },
            new FilialSimpleDTO { ID = 6, Title = "Hidden", NotViewFilialInLists = true },
            new FilialSimpleDTO { ID = 7, Title = "South" }
        };

        private static BaseDtoFactory SmsFactory() => new BaseDtoModuleManager().GetFactory("SMSModule");

        /// <summary>
        /// Single fails if the ID is missing or appears more than once in that flattened set.
        /// </summary>
        private static FilterFieldDto Field(FilterDto filter, string id) =>
            filter.PrimaryFields.SelectMany(f => new[] { f }.Concat(f.SubItems ?? new List<FilterFieldDto>())).Single(f => f.FieldId == id);

        [Fact]
        public void FilterOffersTheUsersVisibleFilialsWithTheCurrentChoice()
        {
            var values = new Dictionary<string, string> { { "ddlFilial", "7" }, { BaseDtoFactory.SmartFilterKey, "+7900" } };

            var filter = SmsFactory().GetFilter(values, Filials, null);

            var filial = Field(filter, "ddlFilial");
            // The choices start with "-1", which is also the default, followed by the visible
            // filials; 6 is absent.
            Assert.Equal(new[] { "-1", "5", "7" }, filial.Values.Select(v => v.Value));
            Assert.Equal("-1", filial.DefaultValue);
            Assert.Equal("7", filial.CurrentValue);
            Assert.Equal("+7900", filter.SmartFilterValue);
            Assert.True(Field(filter, "dateSMSBegin").Disabled);
        }

        [Fact]
        public void SavedFilterKeepsFilialsAsIndexesAndRestoresThem()
        {
            var factory = SmsFactory();
            var values = new Dictionary<string, string> { { "ddlFilial", "7,-2,99" }, { "ddlKindOfSend", "1" } };

            factory.FixFilterValuesToIndexes(values, Filials, null);
            // 7 is at position 2 (5 at 0, 6 at 1), -2 is kept as it is, and 99 matches no filial
            // and is dropped; other fields are untouched.
            Assert.Equal("2,-2", values["ddlFilial"]);
            Assert.Equal("1", values["ddlKindOfSend"]);

            factory.FixFilterIndexesToValues(values, Filials, null);
            // Position 2 maps back to 7, and -2 survives the round trip.
            Assert.Equal("7,-2", values["ddlFilial"]);
        }

        [Fact]
        public void ChosenSavedFilterSetsNestedValuesAndDisabledFields()
        {
            var factory = SmsFactory();
            var module = new ModuleTableDto
            {
                Filter = factory.GetFilter(null, Filials, null),
                ModuleFilters = new List<ModuleFilterDto>
                {
                    new ModuleFilterDto
                    {
                        Id = 3, FilterName = "mine",
                        FilterValues = new Dictionary<string, string> { { "dateSMSBegin", "01.12.2026" } },
                        DisabledControls = new List<string> { "ddlKindOfSend" }
                    }
                }
            };

            // Choosing ID 3 copies the saved name, values and disabled controls into the module's
            // filter.
            factory.SetCurrentFilterForModule(module, 3);
            Assert.Equal("mine", module.Filter.FilterName);
            Assert.Equal("01.12.2026", Field(module.Filter, "dateSMSBegin").CurrentValue);
            Assert.True(Field(module.Filter, "ddlKindOfSend").Disabled);

            // 4 matches no saved filter, so the filter ID becomes -1 and the current values are
            // cleared.
            factory.SetCurrentFilterForModule(module, 4);
            Assert.Equal(-1, module.Filter.FilterId);
            Assert.Empty(module.CurrentFilterValues);
        }
    }
}
