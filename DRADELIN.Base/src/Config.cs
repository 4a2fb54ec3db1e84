using System;
using System.Data;
using System.IO;
using Newtonsoft.Json;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.ConfigurationManagment;
using DRADELIN.Base.Strategy;

namespace DRADELIN.Base
{
    /// <summary>
    /// Base settings of the program: formats, paths and the values kept as database config keys
    /// (read and written through ConfigurationManager).
    /// </summary>
    public partial class Config
    {
        #region Formats and default strings

        public static string DefaultTimeFormat = "dd.MM.yyyy HH:mm:ss";
        public static string DefaultTimeMediumFormat = "dd.MM.yyyy HH:mm";
        public static string BackTimeMediumFormat = "HH:mm dd.MM.yyyy";
        public static string ShortYearTimeMediumFormat = "dd.MM.yy HH:mm";
        public static string NotYearTimeMediumFormat = "dd.MM HH:mm";
        public static string DefaultDateFormat = "dd.MM.yyyy";
        public static string NotYearDateFormat = "dd.MM";
        public static string OnlyTimeDateFormat = "HH:mm";
        public static string OnlyTimeWithSecondsDateFormat = "HH:mm:ss";

        /// <summary>
        /// Must stay declared after DefaultTimeFormat: static initializers run in textual order.
        /// </summary>
        public static JsonSerializerSettings JsonDateFormatSettings = new JsonSerializerSettings
        {
            DateFormatString = DefaultTimeFormat,
        };

        public static string UnknownDefaultString = "неизвестно";
        public static string EmptyDefaultString = "не задано";
        public static string NoMailValue = "нет";

        /// <summary>
        /// Guid of the restore (password reset) marker of users.
        /// </summary>
        public static string RestoreGuidString = "00000000-0000-0000-0000-000000000001";

        #endregion

        #region Program and paths

        public static ProjectType CurrentProjectType = ProjectType.EProkat;

        /// <summary>
        /// Product-specific short contract information type; set by the product layer.
        /// </summary>
        public static Type ContractSimpleInfoType;

        public static string ServiceRootPath = "";
        public static string ServiceUrl = "";
        public static string GlobalUrlToServer = "";
        public static string DocServerUrl = "";
        public static string RegKey = "";

        /// <summary>
        /// Working folder for temporary files (appSettings bufferFolder, under the root path).
        /// </summary>
        public static string ServiceBufferFolder => Path.Combine(ServiceRootPath ?? "", System.Configuration.ConfigurationManager.AppSettings["bufferFolder"] ?? "buffer");

        public static string LocalBufferFolder => ServiceBufferFolder;

        public static string LocalExportFilesFolder => Path.Combine(ServiceRootPath ?? "", "ExportFiles");

        #endregion

        #region Values kept as config keys

        public static string AdminMessage = "";
        public static string SaveDocType = "0";
        public static string SaveDocsReadOnlyMode = "";
        public static string OpenDocumentType = "";
        public static string PrintSummSeparator = "";
        public static string EditSummSeparator = "";
        public static string ShowConfigButton = "";
        public static string ProgrammTitle = "";
        public static string ProgramRegion = "0";

        public class Modules
        {
            public static string Modules_Export_Enable = "";
            public static string Modules_Export_Key = "";
            public static string Modules_WEB_Enable = "";
        }

        /// <summary>
        /// True while the old code of the named methods is still in use; the new one takes over on newVersionDate.
        /// </summary>
        public static bool UseOldVersion(DateTime newVersionDate, params string[] methods)
        {
            return DateTime.Now < newVersionDate;
        }

        /// <summary>
        /// Reads a setting, adding it to the database with the default value when it is missing.
        /// </summary>
        public static bool InitConfigurationValue(string key, out string value, string defaultValue, out string exception)
        {
            return ConfigurationManager.InitConfigurationValue(key, out value, defaultValue, out exception);
        }

        /// <summary>
        /// As above, a missing setting being added within the transaction when one is given.
        /// </summary>
        public static bool InitConfigurationValue(string key, out string value, string defaultValue, out string exception, IDbTransaction transaction)
        {
            if (transaction == null)
                return InitConfigurationValue(key, out value, defaultValue, out exception);
            exception = "";
            value = defaultValue;
            try
            {
                var stored = GetConfigurationValue(key);
                if (stored == null)
                    DbInfo.AddValue("AZ", key, defaultValue, transaction);
                else
                    value = stored;
                return true;
            }
            catch (Exception ex)
            {
                exception = key + " init fail: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// As above; gives the error text, or "" on success.
        /// </summary>
        public static string InitConfigurationValue(string key, out string value, string defaultValue)
        {
            return ConfigurationManager.InitConfigurationValue(key, out value, defaultValue);
        }

        public static string GetConfigurationValue(string key)
        {
            return ConfigurationManager.GetConfigurationValue(key);
        }

        public static void SetConfigurationValue(string key, string value, IDbTransaction transaction = null)
        {
            ConfigurationManager.SetConfigurationValue(key, value, transaction);
        }

        /// <summary>
        /// Loads the config keys and the base settings. Returns false with the error text when any
        /// of them fails.
        /// </summary>
        public static bool Init(User currentUser, out string exception)
        {
            if (!ConfigurationManager.Init(out exception))
                return false;
            string error;
            if (!InitConfigurationValue("programRegion", out ProgramRegion, "0", out error))
                exception += error + Environment.NewLine;
            if (!InitConfigurationValue("globalUrlToServer", out GlobalUrlToServer, "", out error))
                exception += error + Environment.NewLine;
            if (!InitConfigurationValue("regKey", out RegKey, "", out error))
                exception += error + Environment.NewLine;
            InitFolderConfigs(ref exception);
            return string.IsNullOrEmpty(exception);
        }

        /// <summary>
        /// Loads the settings and caches of the folders' Config classes (Config.Folders.cs), adding
        /// the error text of each one that fails to exception.
        /// </summary>
        static partial void InitFolderConfigs(ref string exception);

        #endregion
    }
}
