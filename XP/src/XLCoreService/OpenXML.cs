using System;
using System.IO;
using System.IO.Packaging;
using System.Collections.Generic;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace XLCoreService
{
    public class OpenXML
    {
        /// <summary>
        /// Overwrites targetDocument with a fresh copy of the template and fills "%key%"
        /// placeholders; returns false with only the exception message on any failure, possibly
        /// leaving a partly written target behind.
        /// </summary>
        static public Boolean CreteWordFile(String sourceDocument, String targetDocument, Dictionary<String, String> items, out String exceptionText)
        {
            exceptionText = "";
            Boolean retValue = false;

            try
            {
                //если есть такой файл, то удаляем его
                if (File.Exists(targetDocument))
                    File.Delete(targetDocument);
                //если что-то другое, то удалить файл невозможно

                //теперь просто копируем файл документа из шаблона
                File.Copy(sourceDocument, targetDocument);
                //копирование произошло без ошибок, идем дальше

                //открываем созданный документ
                using (WordprocessingDocument wordDocument = WordprocessingDocument.Open(targetDocument, true))
                {
                    String s;
                    foreach (KeyValuePair<String, String> pair in items)
                    {
                        // Keys are wrapped in percent signs here, so callers pass bare names; an
                        // empty key searches for "%%".
                        s = "%" + pair.Key + "%";
                        // Every placeholder is searched across the whole document in dictionary
                        // order, so a value that itself contains a later "%key%" gets replaced
                        // again by that later pass.
                        OpenXmlPowerTools.TextReplacer.SearchAndReplace(wordDocument, s, pair.Value, true);
                    }

                    //закрываем файл документа
                }

                // Reached only after the using block has disposed the document, so success means
                // the replacements were written out.
                retValue = true;
            }
            catch (Exception ex)
            {
                retValue = false;
                exceptionText = ex.Message;
            }

            return retValue;
        }



        /// <summary>
        /// Splits runs on "###" into breaks, putting a tab before each non-empty segment that
        /// precedes a marker; the trailing segment after the last marker gets no tab.
        /// </summary>
        static public Boolean InsertBreak(String fileName, out String exceptionText)
        {
            exceptionText = "";
            Boolean retValue = false;

            try
            {
                //открываем созданный документ
                using (WordprocessingDocument wordDocument = WordprocessingDocument.Open(fileName, true))
                {
                    String s = "";

                    //ищем одну запись документа
                    //<w:p>
                    foreach (var para in wordDocument.MainDocumentPart.Document.Descendants<Paragraph>())
                    {
                        //<w:r>
                        foreach (var run in para.Descendants<Run>())
                        {
                            // A run is rewritten only when its own text holds the full "###"
                            // marker; a marker split across two runs is left untouched.
                            s = run.InnerText.Replace("###", "");
                            //нашли строку, которая содержит маркер отсутпа для перевода строки
                            if (s != run.InnerText)
                            {
                                //на всякий случай сохраняем текущую строку
                                String currString = run.InnerText;

                                //текущую запись очищаем
                                run.RemoveAllChildren<Text>();
                                // Any tab or other run content such as formatting is left in
                                // place, so the rebuilt text and breaks are appended after it.
                                run.RemoveAllChildren<Break>();

                                //добавляем необходимые записи
                                while (currString != String.Empty)
                                {                                   
                                    //получаем индекс первого найденного маркера
                                    var textIndex = currString.IndexOf("###");

                                    // Each found marker becomes one Break, so "A###B" yields a
                                    // tab, "A", a break, then "B", and "###" alone yields just a
                                    // break.
                                    if (-1 != textIndex)
                                    {
                                        //записываем в <Text> слово до маркера
                                        String word = currString.Substring(0, textIndex);
                                        //а если оно не пустое, то добавляем
                                        if (word != String.Empty)
                                        {
                                            //пытаемся добавить отступ
                                            run.AppendChild(new TabChar());
                                            //добавляем саму строку
                                            run.AppendChild(new Text(word));
                                        }
                                        //записываем в <Break> маркер перехода на новую строку
                                        run.AppendChild(new Break());

                                        //убираем из текущей строки найденный ранее маркер   
                                        currString = currString.Substring(currString.IndexOf("###") + 3);
                                    }
                                    else
                                    {
                                        //придется записать строку текста как есть
                                        run.AppendChild(new Text(currString));
                                        //в текущей строке ничего не осталось
                                        currString = String.Empty;
                                    }
                                }

                            }
                        }
                    }


                    // Saving the main part before the using block closes the package is what
                    // persists the rebuilt runs.
                    wordDocument.MainDocumentPart.Document.Save();
                }

                retValue = true;
            }
            catch (Exception ex)
            {
                // Unlike CreteWordFile, the full exception text including the stack trace is
                // returned here.
                exceptionText = ex.ToString();
                retValue = false;
            }

            return retValue;
        }

        //если в документе МАРКЕРОВ нет, то функция не работает (так, на всякий случай)
        static public Boolean InsertBreakWithoutTab(String fileName, out String exceptionText)
        {
            exceptionText = "";
            Boolean retValue = false;

            try
            {
                //открываем созданный документ
                using (WordprocessingDocument wordDocument = WordprocessingDocument.Open(fileName, true))
                {
                    String s = "";

                    //ищем одну запись документа
                    //<w:p>
                    foreach (var para in wordDocument.MainDocumentPart.Document.Descendants<Paragraph>())
                    {
                        //<w:r>
                        foreach (var run in para.Descendants<Run>())
                        {
                            // Same splitting as InsertBreak but on "^^^" and without tabs;
                            // documents with no marker are opened and saved unchanged.
                            s = run.InnerText.Replace("^^^", "");
                            //нашли строку, которая содержит маркер отсутпа для перевода строки
                            if (s != run.InnerText)
                            {
                                //на всякий случай сохраняем текущую строку
                                String currString = run.InnerText;

                                //текущую запись очищаем
                                run.RemoveAllChildren<Text>();
                                // Only Text and Break children are cleared, so existing tabs or
                                // other run children stay ahead of the new content.
                                run.RemoveAllChildren<Break>();

                                //добавляем необходимые записи
                                while (currString != String.Empty)
                                {
                                    //получаем индекс первого найденного маркера
                                    var textIndex = currString.IndexOf("^^^");

                                    // "A^^^^^^B" gives "A", two breaks, then "B", because the
                                    // empty segment between markers adds only a break.
                                    if (-1 != textIndex)
                                    {
                                        //записываем в <Text> слово до маркера
                                        String word = currString.Substring(0, textIndex);
                                        //а если оно не пустое, то добавляем
                                        if (word != String.Empty)
                                        {
                                            //добавляем саму строку
                                            run.AppendChild(new Text(word));
                                        }
                                        //записываем в <Break> маркер перехода на новую строку
                                        run.AppendChild(new Break());

                                        //убираем из текущей строки найденный ранее маркер   
                                        currString = currString.Substring(currString.IndexOf("^^^") + 3);
                                    }
                                    else
                                    {
                                        //придется записать строку текста как есть
                                        run.AppendChild(new Text(currString));
                                        //в текущей строке ничего не осталось
                                        currString = String.Empty;
                                    }
                                }

                            }
                        }
                    }


                    wordDocument.MainDocumentPart.Document.Save();
                }

                retValue = true;
            }
            catch (Exception ex)
            {
                exceptionText = ex.ToString();
                retValue = false;
            }

            return retValue;
        }



        /// <summary>
        /// Sets the package core property ContentStatus to "Final"; the package is closed only on
        /// the success path, so an exception after opening leaves it open.
        /// </summary>
        static public Boolean MarkAsFinal(String fileName, out String exceptionText)
            {
                exceptionText = "";
                Boolean retValue = false;

                try
                {
                    //Открываем созданный документ
                    Package package = Package.Open(fileName);

                    //помечаем документ как Финальную версию.
                    package.PackageProperties.ContentStatus = "Final";

                    //сохраняем
                    package.Flush();
                    //закрываем файл документа
                    package.Close();

                    retValue = true;
                }
                catch (Exception ex)
                {
                    exceptionText = ex.ToString();
                    retValue = false;
                }

                return retValue;
            }


    }
}
