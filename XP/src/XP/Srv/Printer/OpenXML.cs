/*
 * Fills a Word template and post-processes the result through static helpers that each open, edit
 * and close the file themselves, reporting failure through a false return and an exceptionText
 * message instead of throwing. CreteWordFile copies a source document to a target and replaces
 * every %key% placeholder with its dictionary value. InsertBreak and InsertBreakWithoutTab then
 * rewrite runs that contain "###" or "^^^" markers into text and line-break elements. MarkAsFinal
 * sets the package's content status. A caller that needs substituted values to be split into lines
 * has to run a break method on the target after CreteWordFile, since only text already in the file
 * is scanned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml;
using OpenXmlPowerTools;

namespace XP.Srv.Printer
{
    /// <summary>
    /// Has no fields, so nothing is shared between calls; each method works on a file path alone.
    /// </summary>
    public class OpenXML
    {
        public static bool CreteWordFile(string sourceDocument, string targetDocument, Dictionary<string, string> items, out string exceptionText)
        {
            // On success exceptionText stays empty and the method returns true.
            exceptionText = "";
            bool ret = false;
            try
            {
                // Create a copy of the source document as the target document.
                if (File.Exists(targetDocument))
                {
                    // File.Copy without an overwrite flag throws if the target exists, so an old
                    // target is removed first; if the copy then fails, for example because the
                    // source is missing, the old target is already gone and the method returns
                    // false.
                    File.Delete(targetDocument);
                }
                File.Copy(sourceDocument, targetDocument);


                // Open the new document for edit.
                using (WordprocessingDocument myDoc = WordprocessingDocument.Open(targetDocument, true))
                {
                    string sToFind;
                    foreach (KeyValuePair<string, string> pair in items)
                    {
                        // A key "Name" is searched as "%Name%", so template placeholders must
                        // carry the percent signs while dictionary keys must not.
                        sToFind = "%" + pair.Key + "%";
                        // The final argument asks OpenXmlPowerTools for a case-sensitive match.
                        TextReplacer.SearchAndReplace(myDoc, sToFind, pair.Value, true);
                    }
                }

                ret = true;
            }
            catch (Exception e)
            {
                ret = false;
                // Only the message is kept here, whereas the other methods return e.ToString()
                // with the exception type and stack trace.
                exceptionText = e.Message;
            }
            return ret;

        }

        public static bool InsertBreak(string fileName,bool insertTab, out string exceptionText)
        {
            exceptionText = "";
            bool ret = false;
            try
            {
                using (WordprocessingDocument myDoc = WordprocessingDocument.Open(fileName, true))
                {
                    string docText = "";
                    // Each run is checked on its own, so a marker is found only when all three
                    // characters sit in one run's text.
                    foreach (Paragraph par in myDoc.MainDocumentPart.Document.Descendants<Paragraph>())
                    {
                        foreach (Run run in par.Descendants<Run>())
                        {
                            // Removing the marker and comparing with the original is how a run is
                            // found to contain at least one marker.
                            docText = run.InnerText.Replace("###", "");
                            if (docText != run.InnerText)
                            {
                                // The text is captured before the children are removed, because
                                // InnerText is built from those children.
                                string remaining = run.InnerText;
                                // Only Text and Break children are dropped; run properties stay,
                                // so the new elements are appended after them and keep the run's
                                // formatting.
                                run.RemoveAllChildren<Text>();
                                run.RemoveAllChildren<Break>();
                                while (remaining != string.Empty)
                                {
                                    int pos = remaining.IndexOf("###");
                                    if (pos != -1)
                                    {
                                        string segment = remaining.Substring(0, pos);
                                        if (segment != string.Empty)
                                        {
                                            // With insertTab, "A###B" becomes Tab, Text "A",
                                            // Break, Text "B": the piece after the last marker
                                            // gets no tab, and an empty piece, as in "###B", gets
                                            // neither tab nor text but still a Break.
                                            if (insertTab)
                                                run.AppendChild(new TabChar());
                                            run.AppendChild(new Text(segment));
                                        }
                                        run.AppendChild(new Break());
                                        // Skip past the three-character marker. "A###B" yields
                                        // Text "A", Break, Text "B"; "A###" yields Text "A", Break
                                        // and nothing after, since the loop stops once remaining is
                                        // empty.
                                        remaining = remaining.Substring(remaining.IndexOf("###") + 3);
                                    }
                                    else
                                    {
                                        run.AppendChild(new Text(remaining));
                                        remaining = string.Empty;
                                    }
                                }

                                
                            }
                        }
                    }
                    // The changed document part is saved explicitly before the package is
                    // disposed.
                    myDoc.MainDocumentPart.Document.Save();
                }

                ret = true;
            }
            catch (Exception e)
            {
                // ToString carries the exception type and stack trace, not just the message.
                exceptionText = e.ToString();
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Same as InsertBreak without tabs, using "^^^" as the marker, so both marker kinds can
        /// be processed on one file in separate calls.
        /// </summary>
        public static bool InsertBreakWithoutTab(string fileName, out string exceptionText)
        {
            exceptionText = "";
            bool ret = false;
            try
            {
                using (WordprocessingDocument myDoc = WordprocessingDocument.Open(fileName, true))
                {
                    string docText = "";
                    foreach (Paragraph par in myDoc.MainDocumentPart.Document.Descendants<Paragraph>())
                    {
                        foreach (Run run in par.Descendants<Run>())
                        {
                            docText = run.InnerText.Replace("^^^", "");
                            if (docText != run.InnerText)
                            {
                                string remaining = run.InnerText;
                                run.RemoveAllChildren<Text>();
                                run.RemoveAllChildren<Break>();
                                while (remaining != string.Empty)
                                {
                                    int pos = remaining.IndexOf("^^^");
                                    if (pos != -1)
                                    {
                                        string segment = remaining.Substring(0, pos);
                                        if (segment != string.Empty)
                                        {
                                            // No TabChar is ever added here, so "A^^^B" yields
                                            // Text "A", Break, Text "B".
                                            run.AppendChild(new Text(segment));
                                        }
                                        run.AppendChild(new Break());
                                        remaining = remaining.Substring(remaining.IndexOf("^^^") + 3);
                                    }
                                    else
                                    {
                                        run.AppendChild(new Text(remaining));
                                        remaining = string.Empty;
                                    }
                                }
                            }
                        }
                    }
                    myDoc.MainDocumentPart.Document.Save();
                }

                ret = true;
            }
            catch (Exception e)
            {
                exceptionText = e.ToString();
                ret = false;
            }
            return ret;
        }

        public static bool MarkAsFinal(string fileName, out string exceptionText)
        {
            exceptionText = "";
            Boolean ret = false;
            try
            {
                // Opening by path alone uses FileMode.OpenOrCreate with read and write access.
                Package wdPackage = Package.Open(fileName);
                // This sets the contentStatus core property of the package; the document body is
                // not touched.
                wdPackage.PackageProperties.ContentStatus = "Final";
                // Flush writes the changed property to the file before the package is closed.
                wdPackage.Flush();
                wdPackage.Close();
                ret = true;
            }
            catch (Exception e)
            {
                exceptionText = e.ToString();
                ret = false;
            }
            return ret;
        }
    }
}
