// Replacement for OpenXmlPowerTools' TextReplacer (no registry serves OpenXmlPowerTools), with only the member the code
// calls: SearchAndReplace(WordprocessingDocument, search, replace, matchCase). Works on the document with
// DocumentFormat.OpenXml: in the main document, headers, footers, footnotes and endnotes, each paragraph's text is
// searched across its runs; a match takes the place of its text in the run where it starts (keeping that run's
// formatting), and the matched characters are taken out of the following runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace OpenXmlPowerTools
{
    public static class TextReplacer
    {
        /// <summary>
        /// Replaces every occurrence of search by replace in the text of the document.
        /// </summary>
        public static void SearchAndReplace(WordprocessingDocument wordDoc, string search, string replace, bool matchCase)
        {
            if (string.IsNullOrEmpty(search))
            {
                return;
            }

            var main = wordDoc.MainDocumentPart;
            var roots = new List<OpenXmlPartRootElement> { main.Document };
            roots.AddRange(main.HeaderParts.Select(x => (OpenXmlPartRootElement)x.Header));
            roots.AddRange(main.FooterParts.Select(x => (OpenXmlPartRootElement)x.Footer));
            if (main.FootnotesPart != null)
            {
                roots.Add(main.FootnotesPart.Footnotes);
            }

            if (main.EndnotesPart != null)
            {
                roots.Add(main.EndnotesPart.Endnotes);
            }

            foreach (var root in roots.Where(x => x != null))
            {
                var changed = false;
                foreach (var paragraph in root.Descendants<Paragraph>().ToList())
                {
                    changed |= ReplaceInParagraph(paragraph, search, replace ?? "", matchCase);
                }

                if (changed)
                {
                    root.Save();
                }
            }
        }

        private static bool ReplaceInParagraph(Paragraph paragraph, string search, string replace, bool matchCase)
        {
            // only the texts of this paragraph's own runs (a nested paragraph, as in a text box, is done on its own)
            var texts = paragraph.Descendants<Text>().Where(x => x.Ancestors<Paragraph>().FirstOrDefault() == paragraph).ToList();
            if (texts.Count == 0)
            {
                return false;
            }

            var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var changed = false;
            var start = 0;
            while (true)
            {
                var whole = new StringBuilder();
                foreach (var text in texts)
                {
                    whole.Append(text.Text);
                }

                var index = whole.ToString().IndexOf(search, start, comparison);
                if (index < 0)
                {
                    return changed;
                }

                // the text where the match starts gets the replacement; the rest of the match is cut out of the texts after it
                var offset = 0;
                var left = search.Length;
                var placed = false;
                foreach (var text in texts)
                {
                    var value = text.Text;
                    var end = offset + value.Length;
                    if (left > 0 && index < end && index + search.Length > offset)
                    {
                        var from = Math.Max(index - offset, 0);
                        var count = Math.Min(value.Length - from, left);
                        var insert = placed ? "" : replace;
                        text.Text = value.Substring(0, from) + insert + value.Substring(from + count);
                        text.Space = SpaceProcessingModeValues.Preserve;
                        placed = true;
                        left -= count;
                    }

                    offset = end;
                }

                changed = true;
                start = index + replace.Length;
            }
        }
    }
}
