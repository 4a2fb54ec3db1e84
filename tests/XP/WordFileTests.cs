/*
 * Builds a one-run template .docx in a temporary folder, fills it with OpenXML.CreteWordFile, then
 * runs InsertBreak on the result. Both calls return a bool and report failure through the error
 * out value, which the assertions print when they fail.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using XP.Srv.Printer;
using Xunit;

namespace Back.Tests.XP
{
    /// <summary>
    /// The print handler's Word file: the template copied with its %tag% places filled, then "###" made a line break.
    /// </summary>
    public class WordFileTests
    {
        [Fact]
        public void TemplateTagsAreFilledAndMarkersBecomeBreaks()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wordfile-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string template = Path.Combine(dir, "template.docx"), result = Path.Combine(dir, "result.docx");
            using (var doc = WordprocessingDocument.Create(template, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                doc.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(
                    new Run(new Text("Договор %dogNumber% от %dogDate%###Клиент: %clientFio%") { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }))));
            }
            // Keys are written without the percent signs, and each %name% place takes the value
            // under name.
            var tags = new Dictionary<string, string> { { "dogNumber", "XL-15" }, { "dogDate", "01.02.2026" }, { "clientFio", "Иванов И. И." } };

            Assert.True(OpenXML.CreteWordFile(template, result, tags, out string error), error);
            Assert.True(OpenXML.InsertBreak(result, true, out error), error);

            using (var doc = WordprocessingDocument.Open(result, false))
            {
                var run = doc.MainDocumentPart.Document.Body.Descendants<Run>().Single();
                // The single text is split at ### into two Text elements with one Break between
                // them, and the run also gains one TabChar.
                Assert.Equal(new[] { "Договор XL-15 от 01.02.2026", "Клиент: Иванов И. И." }, run.Elements<Text>().Select(t => t.Text));
                Assert.Single(run.Elements<Break>());
                Assert.Single(run.Elements<TabChar>());
            }
            // A missing template gives false and a non-empty error rather than an exception.
            Assert.False(OpenXML.CreteWordFile(Path.Combine(dir, "missing.docx"), result, tags, out error));
            Assert.NotEmpty(error);
            Directory.Delete(dir, true);
        }
    }
}
