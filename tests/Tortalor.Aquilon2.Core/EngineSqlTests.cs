/*
 * Tests the Aquilon2 engine's SQL building and property handling with no database reachable. The
 * constructor sets the static default language, the language list and a connection string to a
 * port where nothing listens, so every query execution throws. The SQL and parameters that the
 * filter manager built before failing stay readable through LastExecQuery and SqlParameters. The
 * remaining tests cover the catalog schema script, file deletion, date text round trips, cloning,
 * the catalog cache after a failed load, and transliteration.
 */
using System;
using System.Collections.Generic;
using Tortalor.Aquilon2.Core;
using Tortalor.KORM;
using Xunit;

namespace Back.Tests.Aquilon2
{
    // One class: the engine keeps its languages and connection in statics.
    public class EngineSqlTests
    {
        /// <summary>
        /// Language id 1 is what gives per-language columns the "_1" suffix, as in Title_1.
        /// </summary>
        private static readonly ContentLanguage Rus = new ContentLanguage(1, "Русский", "rus");

        /// <summary>
        /// xUnit constructs the class again for each test, so the statics are reset before every
        /// test.
        /// </summary>
        public EngineSqlTests()
        {
            BaseInfo.ConfigSettings.DefaultLanguage = Rus;
            BaseInfo.ContentLanguages = new Dictionary<long, ContentLanguage> { { 1, Rus }, { 2, new ContentLanguage(2, "English", "eng") } };
            // SQL Server is not on this machine: nothing listens on this port.
            ORM.SetDefaultConnection("Data Source=127.0.0.1,1;Initial Catalog=back;Connect Timeout=1;User ID=sa;Password=x");
            Logs.LoggingType = Logs.LogsType.ThrowOut;
        }

        [Fact]
        public void QueryWithConditionsSortAndPagingBecomesItsSql()
        {
            // Catalog 5 selects the table Items_5.
            var q = new Query(Rus, 5)
                .Condition(DbItemField.Title, SearchSign.LIKE, "Ford*")
                .Or().Condition(DbItemField.OwnerId, 7L)
                .OrderBy(DbItemField.CreationDate, SortModes.DESC)
                .ConstrainPageSize(10).ConstrainPageNumber(2);

            // Execution fails at the connection, but only after the SQL has been built and stored.
            Assert.ThrowsAny<Exception>(() => q.QueryItems(3, HolderStatus.Active, LoadingType.None));

            // Worked through: page size 10 and page 2 give rows 11 to 20; group 3 and Active
            // status give GroupId = 3 and Status = 1; Or joins the two conditions with OR inside a
            // bracket opened by 1=1.
            Assert.Equal(
                "select * from (select ROW_NUMBER() over (order by maintable.CreationDate  DESC) as RowNumber, maintable.* " +
                "from Items_5 maintable with (readpast) where 1=1 and maintable.GroupId = 3 and maintable.Status = 1 and (1=1" +
                "\n\tAND maintable.Title_1 LIKE @value_Title_1_i1 \n\tOR maintable.OwnerId = @value_OwnerId_i2 )) paged " +
                "where paged.RowNumber between 11 and 20 order by paged.RowNumber",
                q.GetFilterManager().LastExecQuery);
            var parameters = q.GetFilterManager().SqlParameters;
            // The "*" wildcard in "Ford*" is turned into SQL's "%".
            Assert.Equal("Ford%", parameters[0].Value);
            Assert.Equal(7L, parameters[1].Value);
        }

        [Fact]
        public void SubgroupSearchRunAgainLooksOnlyInTheNewGroup()
        {
            var q = new Query(Rus, 5);

            // The final true asks for a subgroup search, which goes through
            // GetAllSubGroups_5(group). Running it again with group 4 must replace group 3, not
            // add to it.
            Assert.ThrowsAny<Exception>(() => q.QueryItems(3, HolderStatus.Active, LoadingType.None, true));
            Assert.ThrowsAny<Exception>(() => q.QueryItems(4, HolderStatus.Active, LoadingType.None, true));

            Assert.Contains("GetAllSubGroups_5(4)", q.GetFilterManager().LastExecQuery);
            Assert.DoesNotContain("GetAllSubGroups_5(3)", q.GetFilterManager().LastExecQuery);
        }

        [Fact]
        public void PageSizeAloneAsksForTheFirstPage()
        {
            var q = new Query(Rus, 5).ConstrainPageSize(20);

            // Setting only a page size makes the page number 1.
            Assert.Equal(1, q.PageNumber);
        }

        [Fact]
        public void InConditionWithAnEmptyListMatchesNoRowInItsSql()
        {
            var q = new Query(Rus, 5).Condition(DbItemField.ID, SearchSign.In, new List<long>());

            Assert.ThrowsAny<Exception>(() => q.QueryItems(3, HolderStatus.Active, LoadingType.None));

            // An empty IN list becomes a subquery that returns no rows, so the SQL stays valid and
            // matches nothing.
            Assert.Contains("maintable.ID IN (select null where 1=0)", q.GetFilterManager().LastExecQuery);
        }

        [Fact]
        public void DescriptionComparedWithTheIdFieldTakesTheLanguageSuffixOnlyOnDescription()
        {
            var q = new Query(Rus, 5).Condition(DbItemField.Description, SearchSign.Equal,
                new SearchField((long)DbItemField.ID, new SearchTable { Alias = "maintable", CatalogId = 5 }));

            Assert.ThrowsAny<Exception>(() => q.QueryItems(3, HolderStatus.Active, LoadingType.None));

            // Only the language-dependent Description column gets the _1 suffix; the compared ID
            // column keeps its plain name.
            Assert.Contains("maintable.Description_1 = (maintable.ID)", q.GetFilterManager().LastExecQuery);
        }

        [Fact]
        public void CatalogSchemaHasItsTablesWithColumnsPerLanguage()
        {
            // The schema script for catalog 7 names every table with the suffix _7.
            string sql = Catalog.CreateTablesSql(7);

            Assert.Contains(" alter Table DictionariesValues add ItemsCount_7 bigint not null default (0) ", sql);
            foreach (var table in new[] { "Groups_7", "Items_7", "PropertiesGroups_7", "Properties_7", "ItemData_7", "PropertyGroupsToGroups_7", "RolePermissions_7", "ItemsLinks_7" })
                Assert.Contains(" CREATE TABLE [" + table + "] (", sql);
            // Cuts out the Items_7 section, from its CREATE TABLE up to the next table's, so the
            // column checks look only at that table.
            string items = sql.Substring(sql.IndexOf("CREATE TABLE [Items_7]"), sql.IndexOf("CREATE TABLE [PropertiesGroups_7]") - sql.IndexOf("CREATE TABLE [Items_7]"));
            // One Title column is created per configured language: ids 1 and 2 from the
            // constructor.
            Assert.Contains("[Title_1] [nvarchar] (255)", items);
            Assert.Contains("[Title_2] [nvarchar] (255)", items);
            Assert.Contains("[RevisionId] bigint NOT NULL DEFAULT (-1)", items);
            Assert.Contains("CONSTRAINT [FK_ItemData_Items_7] FOREIGN KEY     (        [ItemId]    ) REFERENCES [Items_7] (", sql);
        }

        [Fact]
        public void DeletingAStoredFileRemovesItFromDisk()
        {
            // A unique temporary root keeps runs apart; the finished test deletes it.
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var p = new FileProperty(Rus, 5, 7);
            p.InitFileProperty(null, "contract.pdf");
            // The stored path in TypedValue lies under catalog_5/FileData, so that folder has to
            // exist before the file is written there.
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, "catalog_5", "FileData"));
            string stored = System.IO.Path.Combine(root, p.TypedValue);
            System.IO.File.WriteAllText(stored, "x");

            Assert.True(p.DeleteFile(root));

            Assert.False(System.IO.File.Exists(stored));
            System.IO.Directory.Delete(root, true);
        }

        [Fact]
        public void DateTimeValueKeepsItsAfternoonHourThroughItsText()
        {
            var at = new DateTime(2024, 3, 5, 15, 30, 0);

            string text = Property.GetStringValue<DateTimeProperty>(at);

            // The text is dd.MM.yyyy with a 24-hour clock, so 15:30 does not come back as 3:30.
            Assert.Equal("05.03.2024 15:30:00", text);
            Assert.Equal(at, Property.GetObjectValue<DateTimeProperty>(text));
        }

        [Fact]
        public void ClonedDecimalPropertyKeepsItsValue()
        {
            var amount = new DecimalProperty(Rus, 5) { TypedValue = 1234.56m };

            // The clone carries the same decimal value.
            Assert.Equal(1234.56m, ((DecimalProperty)amount.Clone()).TypedValue);
        }

        [Fact]
        public void CatalogsCacheFailingToLoadDoesNotHangTheNextReader()
        {
            // The first load fails: nothing listens on the configured port.
            Assert.ThrowsAny<Exception>(() => CatalogsCache.IsActual);

            // A foreground thread is the kind that waits while a load is under way.
            var reader = new System.Threading.Thread(() => { try { bool actual = CatalogsCache.IsActual; } catch (Exception) { } });
            reader.Start();

            // Join returns false only if the reader is still waiting after 20 seconds, meaning the
            // failed first load has left readers blocked.
            Assert.True(reader.Join(TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public void TitlesAreTransliteratedForAliases()
        {
            // "Ё" becomes "YO", the space becomes "_" and "!" is dropped; a language code without
            // a transliteration table returns the text unchanged.
            Assert.Equal("YOlka_2", TranslitizationManager.TransliterizeIt("Ёлка 2!", "rus"));
            Assert.Equal("Ёлка", TranslitizationManager.TransliterizeIt("Ёлка", "deu"));
        }
    }
}
