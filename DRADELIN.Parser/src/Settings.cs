/*
 * Holds application-wide settings as static members. Most string values are read lazily from the
 * appSettings section of the configuration file, cached in protected fields, and can be overridden
 * through setters. GetSettingsValue instead looks a value up in a database settings table reached
 * through ConnectionString. The nested ExcludedFunctions class loads a normalized set of function
 * names from excluded.txt under ExecPath in Init, answers membership checks, and turns the set
 * into an SQL filter fragment.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text;
using System.IO;

namespace DRADELIN.Parser
{
    public class Settings
    {
        public static bool EnableTests
        {
            get
            {
                // Read on every access without caching; only the exact value "1" enables tests, so
                // "true" or a missing key gives false.
                if (ConfigurationManager.AppSettings["enableTests"] == "1")
                {
                    return true;
                }

                return false;
            }
        }

        public static string ServerName
        {
            get
            {
                // Falls back to "DefaultServer" when the key is missing or empty, so this getter
                // never returns null or empty, even after the setter assigns null.
                if (string.IsNullOrEmpty(_serverName))
                {
                    _serverName = ConfigurationManager.AppSettings["serverName"];

                    if (string.IsNullOrEmpty(_serverName))
                    {
                        _serverName = "DefaultServer";
                    }
                }
                return _serverName;
            }

            set { _serverName = value; }
        }

        public static string GeckoParser
        {
            get
            {
                // An empty field means not loaded yet; a missing key leaves it null, so the config
                // is read again on the next access, and assigning null or empty through the setter
                // also forces a reload.
                if (string.IsNullOrEmpty(_geckoParser))
                {
                    _geckoParser = ConfigurationManager.AppSettings["geckoParser"];
                }
                return _geckoParser;
            }

            set { _geckoParser = value; }
        }

        public static string AntigateKey
        {
            get
            {
                if (string.IsNullOrEmpty(_antigateKey))
                {
                    _antigateKey = ConfigurationManager.AppSettings["antigateKey"];
                }
                return _antigateKey;
            }

            set { _antigateKey = value; }
        }

        public static string AntigateUrl
        {
            get
            {
                if (string.IsNullOrEmpty(_antigateUrl))
                {
                    _antigateUrl = ConfigurationManager.AppSettings["antigateUrl"];
                }
                return _antigateUrl;
            }

            set { _antigateUrl = value; }
        }

        public static string ConnectionString
        {
            get
            {
                if (string.IsNullOrEmpty(_connectionString))
                {
                    // The tl_connectionString key takes precedence; connectionString is only
                    // consulted when it is missing or empty.
                    _connectionString = ConfigurationManager.AppSettings["tl_connectionString"];

                    if (string.IsNullOrEmpty(_connectionString))
                    {
                        _connectionString = ConfigurationManager.AppSettings["connectionString"];
                    }
                }
                

                return _connectionString;
            }

            set { _connectionString = value; }
        }

        public static string BufferFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_bufferFolder))
                {
                    _bufferFolder = ConfigurationManager.AppSettings["bufferFolder"];
                }
                return _bufferFolder;
            }

            set { _bufferFolder = value; }
        }

        public static string BigDataFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_bigDataFolder))
                {
                    _bigDataFolder = ConfigurationManager.AppSettings["bigDataFolder"];
                }
                return _bigDataFolder;
            }

            set { _bigDataFolder = value; }
        }

        /// <summary>
        /// Folder that log.txt and excluded.txt are resolved in by joining with a backslash; while
        /// empty, Log writes no file.
        /// </summary>
        public static string ExecPath = "";
        
        public static string UserCookieName = "tls";

        /// <summary>
        /// Backing caches for the lazy properties above; the empty string marks a value not yet
        /// read.
        /// </summary>
        protected static string _serverName = "";
        protected static string _geckoParser = "";
        protected static string _antigateKey = "";
        protected static string _antigateUrl = "";
        protected static string _connectionString = "";
        protected static string _bufferFolder = "";
        protected static string _bigDataFolder = "";

        public static string NoDataValue = "нет данных";

        /// <summary>
        /// Returns paramValue of the first row whose paramName matches. It returns an empty string
        /// when there is no row or anything fails, including an unusable ConnectionString, and a
        /// database NULL also becomes empty through DBNull.ToString.
        /// </summary>
        public static string GetSettingsValue(string paramName)
        {
            string val = "";

            try
            {

                using (System.Data.SqlClient.SqlConnection c = new System.Data.SqlClient.SqlConnection(Settings.ConnectionString))
                {
                    c.Open();

                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("select paramValue from settings where paramName = @paramName", c);
                    cmd.Parameters.AddWithValue("@paramName", paramName);

                    System.Data.SqlClient.SqlDataReader r = cmd.ExecuteReader();

                    if (r.HasRows)
                    {
                        r.Read();
                        val = r[0].ToString();
                    }

                    r.Close();
                }
            }
            catch 
            {
                val = "";
            }

            return val;
        }

        public class ExcludedFunctions
        {
            /// <summary>
            /// Keys and values are both the trimmed lower-case function name, so the dictionary
            /// serves as a set.
            /// </summary>
            public static Dictionary<string, string> Excluded = new Dictionary<string, string>();

            public static bool IsExcluded(string function)
            {
                // Normalizes the argument the same way Init normalizes file lines, so " Foo "
                // matches a line "foo"; function must not be null.
                return Excluded.ContainsKey(function.ToLower().Trim());
            }

            /// <summary>
            /// Builds a fragment to append to a WHERE clause, or an empty string when nothing is
            /// excluded; for example, values foo and o'x give " and functionname not in
            /// ('foo','o''x')".
            /// </summary>
            public static string GetSqlExludeQuery()
            {
                StringBuilder sb = new StringBuilder();

                if (Excluded.Count > 0)
                {
                    foreach (string e in Excluded.Values)
                    {
                        if (sb.Length > 0)
                            sb.Append(",");

                        // Single quotes are doubled so a name cannot end the SQL string literal.
                        sb.Append("'" + e.Replace("'", "''") + "'");
                    }

                    sb.Insert(0, " and functionname not in (");
                    sb.Append(")");
                }

                return sb.ToString();
            }

            public static bool Init()
            {
                bool r = false;

                // A fresh dictionary replaces the old one, so calling Init again drops earlier
                // entries instead of merging.
                Excluded = new Dictionary<string, string>();

                if (File.Exists(Settings.ExecPath + @"\excluded.txt"))
                {
                    try
                    {
                        StreamReader file = new StreamReader(Settings.ExecPath + @"\excluded.txt");
                        string line = null;

                        while ((line = file.ReadLine()) != null)
                        {
                            // Lines are lower-cased and trimmed before the duplicate check, so
                            // "Foo" and " foo " count as one entry and are logged once.
                            line = line.ToLower().Trim();
                            if (!Excluded.ContainsKey(line))
                            {
                                Excluded.Add(line, line);
                                Log.Write("EXCLUDED: " + line, true);
                            }
                        }


                        file.Close();

                        r = true;

                    }
                    catch (Exception e)
                    {
                        // On a read error the method returns false and keeps whatever lines were
                        // added before the failure.
                        Log.Write(e.Message + Environment.NewLine + e.StackTrace, true);
                    }
                }
                else
                {
                    // A missing file is not an error: Init succeeds with an empty exclusion set.
                    r = true;
                }

                return r;
            }
        }
    }
}
