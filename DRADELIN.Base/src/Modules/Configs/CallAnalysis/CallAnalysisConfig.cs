/*
 * Exposes the call analysis settings as typed properties over string values held by the shared
 * Config store. Each getter reads and parses its key on every access, and each setter writes the
 * formatted string straight back, so no value is cached in this object. The private helpers in the
 * stored-forms region fix the text format of each kind of value and fall back to a default
 * whenever the text cannot be read, so getters do not throw on bad data. Init passes every key and
 * its default to Config.InitConfigurationValue and succeeds only when all returned texts are
 * empty.
 */
namespace DRADELIN.Base.Modules.Configs.CallAnalysis
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Newtonsoft.Json;
    using DRADELIN.Base.Services.Interaction.CallAnalysis;

    /// <summary>
    /// Settings of the call analysis module, kept as database config keys. Flags are "1"/"0",
    /// dates "yyyy-MM-dd HH:mm:ss", lists and source settings JSON.
    /// </summary>
    public class CallAnalysisConfig : ICallAnalysisConfig, IModuleConfig
    {
        /// <summary>
        /// Backing field for Instance, filled on the first read.
        /// </summary>
        private static CallAnalysisConfig _instance;

        /// <summary>
        /// Created on first read without locking; the object holds only constants, so every
        /// instance reads and writes the same Config keys.
        /// </summary>
        public static CallAnalysisConfig Instance => _instance ?? (_instance = new CallAnalysisConfig());

        /// <summary>
        /// Private, so Instance is the only way to obtain the object.
        /// </summary>
        private CallAnalysisConfig()
        {
        }

        /// <summary>
        /// Shared by GetDate and SetDate; changing it makes dates stored under the old pattern fail
        /// the exact parse and read back as MinSystemDate.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// These strings are the keys in the store; changing one orphans the value kept under the
        /// old text, and the getter falls back to its default.
        /// </summary>
        private const string ModulesCallAnalysisEnabled = "ModulesCallAnalysisEnabled";
        private const string ModulesCallAnalysisEnabledFromDate = "ModulesCallAnalysisEnabledFromDate";
        private const string ModulesCallAnalysisProviderType = "ModulesCallAnalysisProviderType";
        private const string ModulesCallAnalysisEnableIntegration = "ModulesCallAnalysisEnableIntegration";
        private const string ModulesCallAnalysisMinimalCallDurationSeconds = "ModulesCallAnalysisMinimalCallDurationSeconds";
        private const string ModulesCallAnalysisCallSubjects = "ModulesCallAnalysisCallSubjects";
        private const string ModulesCallAnalysisHighlightLow = "ModulesCallAnalysisHighlightLow";
        private const string ModulesCallAnalysisHighlightMid = "ModulesCallAnalysisHighlightMid";
        private const string ModulesCallAnalysisHighlightHigh = "ModulesCallAnalysisHighlightHigh";
        private const string ModulesCallAnalysisEnableLog = "ModulesCallAnalysisEnableLog";
        private const string ModulesCallAnalysisFieldsMapping = "ModulesCallAnalysisFieldsMapping";
        private const string ModulesCallAnalysisLinePromptBinding = "ModulesCallAnalysisLinePromptBinding";
        private const string ModulesCallAnalysisExternalSource1 = "ModulesCallAnalysisExternalSource1";
        private const string ModulesCallAnalysisExternalSource2 = "ModulesCallAnalysisExternalSource2";
        private const string ModulesCallAnalysisExternalSource3 = "ModulesCallAnalysisExternalSource3";
        private const string ModulesCallAnalysisDateLastExternalDataSync = "ModulesCallAnalysisDateLastExternalDataSync";
        private const string ModulesCallAnalysisQualityRoleIds = "ModulesCallAnalysisQualityRoleIds";

        public bool Init(out string error)
        {
            var errorBuilder = new System.Text.StringBuilder();
            string err;
            errorBuilder.Append(Config.InitConfigurationValue(ModulesCallAnalysisEnabled, out err, "0"));
            // An empty date fails the exact parse in GetDate, so EnabledFromDate reads as
            // MinSystemDate until a value is set.
            errorBuilder.Append(Config.InitConfigurationValue(ModulesCallAnalysisEnabledFromDate, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesCallAnalysisProviderType, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesCallAnalysisEnableIntegration, out err, "0"));
            // The duration is kept and returned as raw text, so this empty default reaches callers
            // as an empty string rather than zero.
            errorBuilder.Append(Config.InitConfigurationValue(ModulesCallAnalysisMinimalCallDurationSeconds, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesCallAnalysisCallSubjects, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesCallAnalysisHighlightLow, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesCallAnalysisHighlightMid, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesCallAnalysisHighlightHigh, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesCallAnalysisEnableLog, out err, "0"));
            // Empty JSON values make GetJson return its default: an empty list for the mappings,
            // the bindings and the role ids, and null for the three external sources.
            errorBuilder.Append(Config.InitConfigurationValue(ModulesCallAnalysisFieldsMapping, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesCallAnalysisLinePromptBinding, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesCallAnalysisExternalSource1, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesCallAnalysisExternalSource2, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesCallAnalysisExternalSource3, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesCallAnalysisDateLastExternalDataSync, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesCallAnalysisQualityRoleIds, out err, ""));
            // The returned texts are joined with no separator; if any key returned text, error is
            // non-empty and Init reports false, although every key was still processed.
            error = errorBuilder.ToString();
            return string.IsNullOrEmpty(error);
        }

        #region Stored forms

        /// <summary>
        /// Only the exact text "1" is true; "0", "true", empty text and null all read as false.
        /// </summary>
        private static bool GetFlag(string key) => Config.GetConfigurationValue(key) == "1";

        private static void SetFlag(string key, bool value) => Config.SetConfigurationValue(key, value ? "1" : "0");

        /// <summary>
        /// The text must match DateFormat exactly, so a value without the time part fails; null is
        /// turned into empty text first and also falls back to MinSystemDate.
        /// </summary>
        private static DateTime GetDate(string key) =>
            DateTime.TryParseExact(Config.GetConfigurationValue(key) ?? "", DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value)
                ? value
                : OBBELOR.Libs.DateTime2.MinSystemDate;

        /// <summary>
        /// Invariant culture keeps the separators fixed whatever the server culture, so GetDate can
        /// parse the value back; fractions of a second are dropped by the format.
        /// </summary>
        private static void SetDate(string key, DateTime value) => Config.SetConfigurationValue(key, value.ToString(DateFormat, CultureInfo.InvariantCulture));

        /// <summary>
        /// A missing or unreadable value gives the default.
        /// </summary>
        private static T GetJson<T>(string key, T defaultValue)
        {
            var text = Config.GetConfigurationValue(key);
            if (string.IsNullOrEmpty(text))
                return defaultValue;
            try
            {
                // JSON text "null" deserializes to null and also yields the default.
                return JsonConvert.DeserializeObject<T>(text) ?? defaultValue;
            }
            catch (JsonException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Null is stored as empty text, which GetJson reads as the default; for example, assigning
        /// null to FieldsMapping and reading it back gives an empty list.
        /// </summary>
        private static void SetJson<T>(string key, T value) => Config.SetConfigurationValue(key, value == null ? "" : JsonConvert.SerializeObject(value));

        #endregion

        public bool Enabled
        {
            get { return GetFlag(ModulesCallAnalysisEnabled); }
            set { SetFlag(ModulesCallAnalysisEnabled, value); }
        }

        public DateTime EnabledFromDate
        {
            get { return GetDate(ModulesCallAnalysisEnabledFromDate); }
            set { SetDate(ModulesCallAnalysisEnabledFromDate, value); }
        }

        public CallAnalysisProviderTypes ProviderType
        {
            // Any integer text is cast to the enum even if it names no defined member; non-numeric
            // or empty text gives the enum's zero value.
            get { return int.TryParse(Config.GetConfigurationValue(ModulesCallAnalysisProviderType), out var value) ? (CallAnalysisProviderTypes)value : default(CallAnalysisProviderTypes); }
            // Stored as the underlying integer, so the enum's numeric values must stay stable for
            // stored settings to keep their meaning.
            set { Config.SetConfigurationValue(ModulesCallAnalysisProviderType, ((int)value).ToString()); }
        }

        public bool EnableIntegration
        {
            get { return GetFlag(ModulesCallAnalysisEnableIntegration); }
            set { SetFlag(ModulesCallAnalysisEnableIntegration, value); }
        }

        public string MinimalCallDurationSeconds
        {
            // No numeric parsing happens here; null from the store becomes empty text.
            get { return Config.GetConfigurationValue(ModulesCallAnalysisMinimalCallDurationSeconds) ?? ""; }
            set { Config.SetConfigurationValue(ModulesCallAnalysisMinimalCallDurationSeconds, value ?? ""); }
        }

        public string CallSubjects
        {
            get { return Config.GetConfigurationValue(ModulesCallAnalysisCallSubjects) ?? ""; }
            set { Config.SetConfigurationValue(ModulesCallAnalysisCallSubjects, value ?? ""); }
        }

        public bool Module_HighlightLow
        {
            get { return GetFlag(ModulesCallAnalysisHighlightLow); }
            set { SetFlag(ModulesCallAnalysisHighlightLow, value); }
        }

        public bool Module_HighlightMid
        {
            get { return GetFlag(ModulesCallAnalysisHighlightMid); }
            set { SetFlag(ModulesCallAnalysisHighlightMid, value); }
        }

        public bool Module_HighlightHigh
        {
            get { return GetFlag(ModulesCallAnalysisHighlightHigh); }
            set { SetFlag(ModulesCallAnalysisHighlightHigh, value); }
        }

        public bool Module_EnableLog
        {
            get { return GetFlag(ModulesCallAnalysisEnableLog); }
            set { SetFlag(ModulesCallAnalysisEnableLog, value); }
        }

        public List<FieldsMapping> FieldsMapping
        {
            // Each read deserializes a new list, so edits to the returned list are not stored
            // until the list is assigned back.
            get { return GetJson(ModulesCallAnalysisFieldsMapping, new List<FieldsMapping>()); }
            set { SetJson(ModulesCallAnalysisFieldsMapping, value); }
        }

        /// <summary>
        /// Line -> prompt; the line "неважно" holds the prompt used for any other line.
        /// </summary>
        public List<KeyValuePair<string, string>> LinePromptBinding
        {
            // Kept as a JSON array of pairs, so the stored order is preserved and the same line
            // may appear more than once; nothing here picks between duplicates.
            get { return GetJson(ModulesCallAnalysisLinePromptBinding, new List<KeyValuePair<string, string>>()); }
            set { SetJson(ModulesCallAnalysisLinePromptBinding, value); }
        }

        public ExternalSourceConfig ExternalSourceConfig1
        {
            // Null is returned when the key is empty or unreadable, so callers must handle a
            // missing source.
            get { return GetJson<ExternalSourceConfig>(ModulesCallAnalysisExternalSource1, null); }
            set { SetJson(ModulesCallAnalysisExternalSource1, value); }
        }

        public ExternalSourceConfig ExternalSourceConfig2
        {
            get { return GetJson<ExternalSourceConfig>(ModulesCallAnalysisExternalSource2, null); }
            set { SetJson(ModulesCallAnalysisExternalSource2, value); }
        }

        public ExternalSourceConfig ExternalSourceConfig3
        {
            get { return GetJson<ExternalSourceConfig>(ModulesCallAnalysisExternalSource3, null); }
            set { SetJson(ModulesCallAnalysisExternalSource3, value); }
        }

        public DateTime DateLastExternalDataSync
        {
            // Reads as MinSystemDate until a value has been stored under this key.
            get { return GetDate(ModulesCallAnalysisDateLastExternalDataSync); }
            set { SetDate(ModulesCallAnalysisDateLastExternalDataSync, value); }
        }

        /// <summary>
        /// Roles that edit the supervisor's mark and comment.
        /// </summary>
        public IEnumerable<string> QualityRoleIds
        {
            // The getter always returns a List<string>; the setter serializes any sequence it is
            // given as a JSON array.
            get { return GetJson(ModulesCallAnalysisQualityRoleIds, new List<string>()); }
            set { SetJson(ModulesCallAnalysisQualityRoleIds, value); }
        }
    }
}
