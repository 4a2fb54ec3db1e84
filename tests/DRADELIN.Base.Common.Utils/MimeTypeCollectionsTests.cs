/*
 * Checks that both macro-enabled Word types, document and template, are recognised by IsWord.
 */
using DRADELIN.Base.Common.Utils.MimeTypes;
using Xunit;

namespace Back.Tests.Utils
{
    public class MimeTypeCollectionsTests
    {
        [Fact]
        public void MacroEnabledWordTypesAreWord()
        {
            Assert.True(MimeTypeCollections.WordMacro.IsWord());
            Assert.True(MimeTypeCollections.WordMacroTemplate.IsWord());
        }
    }
}
