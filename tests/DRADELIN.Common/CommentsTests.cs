/*
 * Checks that a contract comment's HtmlText escapes HTML-special characters and turns line breaks
 * into br tags.
 */
using System;
using RennoLio;
using Xunit;

namespace Back.Tests.CommonXL
{
    /// <summary>
    /// A contract comment shown as HTML.
    /// </summary>
    public class CommentsTests
    {
        [Fact]
        public void HtmlText_ShowsTheTypedTextAsText()
        {
            var comment = new Comments.Comment("Петров", new DateTime(2024, 3, 1), "Сумма <1000 & без залога\nперезвонить", "1", false, 0);

            // "<" and "&" become entities and "\n" becomes "<br />", so the typed text shows as
            // written and is not read as markup.
            Assert.Equal("Сумма &lt;1000 &amp; без залога<br />перезвонить", comment.HtmlText);
        }
    }
}
