/*
 * Writes a list of text rows to a file, one row per line, and can then open it. The file goes
 * either in a buffer folder beside the application, under a generated or given name plus .csv, or
 * at a full path the caller gives. All file work runs inside ExceptionsEater.TryCallDefault, and
 * any exception it hands back is rethrown so the caller sees the failure.
 */
namespace DRADELIN.Base.Utils.ExportToCsv
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    using DRADELIN.Base.Common.Utils.Exceptions;

    public class ExportCsv
    {
        /// <summary>
        /// Rows are written verbatim with no quoting or escaping, so callers must pass lines
        /// already in CSV form; for example, rows "a;b" and "c" become a;b, newline, c, newline.
        /// </summary>
        public void Export(List<string> listRowForExport, bool openFileAfterCreate, string fileName = null, bool isFullFilePath = false, Encoding encoding = null)
        {
            // A null list returns without creating a file, while an empty list still produces an
            // empty file.
            if (listRowForExport == null)
            {
                return;
            }

            // A generated GUID is only a bare name, so the buffer folder is forced.
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Guid.NewGuid().ToString();
                isFullFilePath = false;
            }

            Exception ex;
            ExceptionsEater.TryCallDefault(() =>
                {
                    if (isFullFilePath == false)
                    {
                        var directory = new DirectoryInfo(Application.StartupPath + "\\buffer\\");
                        if (directory.Exists == false)
                        {
                            directory.Create();
                        }
                    }

                    var fullPath = "";
                    if (isFullFilePath == false)
                    {
                        // The .csv extension is added only here; for example, "report" becomes
                        // StartupPath\buffer\report.csv, while a full path is used exactly as
                        // given and must carry its own extension.
                        fullPath = Application.StartupPath + "\\buffer\\" + fileName + ".csv";
                    }
                    else
                    {
                        fullPath = fileName;
                    }

                    string directoryPath = Path.GetDirectoryName(fullPath);
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }

                    if (encoding == null)
                    {
                        encoding = Encoding.GetEncoding(1251);
                    }

                    // Append is false, so an existing file at the path is overwritten.
                    using (var file = new StreamWriter(fullPath, false, encoding))
                    {
                        var stringBuilder = new StringBuilder();

                        foreach (var row in listRowForExport)
                        {
                            stringBuilder.Append(row);
                            stringBuilder.Append(Environment.NewLine);
                        }

                        file.Write(stringBuilder.ToString());
                    }

                    if (File.Exists(fullPath) == false)
                    {
                        throw new Exception("Не найден *.csv файл выгрузки.");
                    }

                    if (openFileAfterCreate)
                    {
                        Process.Start(fullPath);
                    }
                },
                out ex);

            // Rethrown outside the delegate so callers still see failures from creating, writing
            // or opening the file.
            if (ex != null)
            {
                throw ex;
            }
        }
    }
}
