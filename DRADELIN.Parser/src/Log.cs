/*
 * Appends timestamped messages to log.txt in the Settings.ExecPath folder, using code page 1251,
 * and can also echo them to the console; the file write is skipped while ExecPath is empty.
 */
using System;
using System.IO;

namespace DRADELIN.Parser
{
    public class Log
    {
        public static void Write(string message, bool consoleWrite = false)
        {
            if (!string.IsNullOrEmpty(Settings.ExecPath))
            {
                try
                {
                    // Any failure to append is swallowed, so the console echo below still runs.
                    File.AppendAllText(Settings.ExecPath + @"\log.txt", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + @": " + message + Environment.NewLine, System.Text.Encoding.GetEncoding(1251));
                }
                catch
                { 
                }
            }

            if (consoleWrite)
            {
                Console.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + @": " + message);
            }
        }
    }
}
