/*
 * Exposes the telephony settings as typed properties over string values kept by Config. Nothing is
 * cached: every get reads the stored string and every set writes at once. Init creates each
 * missing key with its default and must run before the values are relied on. Booleans are stored
 * as "1" or "0", the provider and time settings as whole numbers, the manager roles as a JSON
 * array of strings and the rest as text. Listeners on SettingsChanged learn of changes only when
 * some caller invokes FireSettingsChsnged.
 */
namespace DRADELIN.Base.Modules.Configs.Telephony
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Newtonsoft.Json;
    using DRADELIN.Base.Common.Utils.Json;
    using DRADELIN.Base.Telephony;

    /// <summary>
    /// Settings of the telephony module, kept as database config keys named as the properties; the queue settings under Telephony* keys.
    /// </summary>
    public class TelephonyConfig : ITelephonyConfig, IModuleConfig
    {
        /// <summary>
        /// Holds the single instance, which is created on the first read of Instance; the private
        /// constructor leaves Instance as the only way to get one.
        /// </summary>
        private static TelephonyConfig _instance;

        public static TelephonyConfig Instance => _instance ?? (_instance = new TelephonyConfig());

        private TelephonyConfig()
        {
        }

        /// <summary>
        /// Key names passed to Config. The stored names of the connection string and the current
        /// internal number carry a Telephony prefix that their constant names leave out, so search
        /// by the string value when tracing them.
        /// </summary>
        private const string KeyEnabled = "Enabled";
        private const string KeyUseAPIForCallInfo = "UseAPIForCallInfo";
        private const string KeyProviderType = "ProviderType";
        private const string KeyMangoSign = "MangoSign";
        private const string KeyMangoKey = "MangoKey";
        private const string KeyMangoUrl = "MangoUrl";
        private const string KeyUisToken = "UisToken";
        private const string KeyUisAppId = "UisAppId";
        private const string KeyUisUrl = "UisUrl";
        private const string KeyMirerelToken = "MirerelToken";
        private const string KeyMirerelSubscriptionId = "MirerelSubscriptionId";
        private const string KeyMirerelUrl = "MirerelUrl";
        private const string KeyMirerelUrlToHandler = "MirerelUrlToHandler";
        private const string KeyNotRequiredClientName = "NotRequiredClientName";
        private const string KeyDisplayTimeUnprocessedCallIn = "DisplayTimeUnprocessedCallIn";
        private const string KeyTimeProcessedCallIn = "TimeProcessedCallIn";
        private const string KeyDisplayTimeUnprocessedCallOut = "DisplayTimeUnprocessedCallOut";
        private const string KeyTimeProcessedCallOut = "TimeProcessedCallOut";
        private const string KeyDisplayTimeMissedCall = "DisplayTimeMissedCall";
        private const string KeyTelephonyExcludedLines = "TelephonyExcludedLines";
        private const string KeyManagerUserRoleIds = "ManagerUserRoleIds";
        private const string KeyRabbitMqConnectionString = "TelephonyRabbitMqConnectionString";
        private const string KeyCurrentInternalNumber = "TelephonyCurrentInternalNumber";
        private const string KeyTelephonyExchange = "TelephonyExchange";

        /// <summary>
        /// Adds every missing key with its default; gives the collected error text.
        /// </summary>
        public bool Init(out string error)
        {
            // Each InitConfigurationValue call gets a key and its creation default. What each call
            // returns is appended, so error is the joined text of all the calls, and Init gives
            // true only when every call appended nothing.
            var errorBuilder = new System.Text.StringBuilder();
            string err;
            errorBuilder.Append(Config.InitConfigurationValue(KeyEnabled, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyUseAPIForCallInfo, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyProviderType, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyMangoSign, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyMangoKey, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyMangoUrl, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyUisToken, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyUisAppId, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyUisUrl, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyMirerelToken, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyMirerelSubscriptionId, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyMirerelUrl, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyMirerelUrlToHandler, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyNotRequiredClientName, out err, "0"));
            // The time settings default to "0", which is also what their long getters return for
            // text they cannot parse.
            errorBuilder.Append(Config.InitConfigurationValue(KeyDisplayTimeUnprocessedCallIn, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyTimeProcessedCallIn, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyDisplayTimeUnprocessedCallOut, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyTimeProcessedCallOut, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyDisplayTimeMissedCall, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyTelephonyExcludedLines, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyManagerUserRoleIds, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyRabbitMqConnectionString, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyTelephonyExchange, out err, ""));
            error = errorBuilder.ToString();
            return string.IsNullOrEmpty(error);
        }

        public bool Enabled
        {
            // Only the exact text "1" reads as true; a missing value, "0" or any other text reads
            // as false. The setter writes only "1" or "0".
            get { return Config.GetConfigurationValue(KeyEnabled) == "1"; }
            set { Config.SetConfigurationValue(KeyEnabled, value ? "1" : "0"); }
        }

        public bool UseAPIForCallInfo
        {
            get { return Config.GetConfigurationValue(KeyUseAPIForCallInfo) == "1"; }
            set { Config.SetConfigurationValue(KeyUseAPIForCallInfo, value ? "1" : "0"); }
        }

        public TelephonyProvider ProviderType
        {
            // A stored "1" reads as (TelephonyProvider)1. Null or non-numeric text gives the enum
            // default of 0. The cast does not check that the number is a defined member.
            get { return long.TryParse(Config.GetConfigurationValue(KeyProviderType), out var result) ? (TelephonyProvider)result : default(TelephonyProvider); }
            set { Config.SetConfigurationValue(KeyProviderType, ((long)value).ToString()); }
        }

        public string MangoSign
        {
            // A null read becomes an empty string and a null set stores an empty string, so the
            // text settings never hand out null.
            get { return Config.GetConfigurationValue(KeyMangoSign) ?? ""; }
            set { Config.SetConfigurationValue(KeyMangoSign, value ?? ""); }
        }

        public string MangoKey
        {
            get { return Config.GetConfigurationValue(KeyMangoKey) ?? ""; }
            set { Config.SetConfigurationValue(KeyMangoKey, value ?? ""); }
        }

        public string MangoUrl
        {
            get { return Config.GetConfigurationValue(KeyMangoUrl) ?? ""; }
            set { Config.SetConfigurationValue(KeyMangoUrl, value ?? ""); }
        }

        public string UisToken
        {
            get { return Config.GetConfigurationValue(KeyUisToken) ?? ""; }
            set { Config.SetConfigurationValue(KeyUisToken, value ?? ""); }
        }

        public string UisAppId
        {
            get { return Config.GetConfigurationValue(KeyUisAppId) ?? ""; }
            set { Config.SetConfigurationValue(KeyUisAppId, value ?? ""); }
        }

        public string UisUrl
        {
            get { return Config.GetConfigurationValue(KeyUisUrl) ?? ""; }
            set { Config.SetConfigurationValue(KeyUisUrl, value ?? ""); }
        }

        public string MirerelToken
        {
            get { return Config.GetConfigurationValue(KeyMirerelToken) ?? ""; }
            set { Config.SetConfigurationValue(KeyMirerelToken, value ?? ""); }
        }

        public string MirerelSubscriptionId
        {
            get { return Config.GetConfigurationValue(KeyMirerelSubscriptionId) ?? ""; }
            set { Config.SetConfigurationValue(KeyMirerelSubscriptionId, value ?? ""); }
        }

        public string MirerelUrl
        {
            get { return Config.GetConfigurationValue(KeyMirerelUrl) ?? ""; }
            set { Config.SetConfigurationValue(KeyMirerelUrl, value ?? ""); }
        }

        public string MirerelUrlToHandler
        {
            get { return Config.GetConfigurationValue(KeyMirerelUrlToHandler) ?? ""; }
            set { Config.SetConfigurationValue(KeyMirerelUrlToHandler, value ?? ""); }
        }

        public bool NotRequiredClientName
        {
            get { return Config.GetConfigurationValue(KeyNotRequiredClientName) == "1"; }
            set { Config.SetConfigurationValue(KeyNotRequiredClientName, value ? "1" : "0"); }
        }

        public long DisplayTimeUnprocessedCallIn
        {
            // Text that long.TryParse rejects, such as "" or "1.5", reads as 0. The setter writes
            // the plain decimal form, so 300 is stored as "300".
            get { return long.TryParse(Config.GetConfigurationValue(KeyDisplayTimeUnprocessedCallIn), out var result) ? result : 0; }
            set { Config.SetConfigurationValue(KeyDisplayTimeUnprocessedCallIn, value.ToString()); }
        }

        public long TimeProcessedCallIn
        {
            get { return long.TryParse(Config.GetConfigurationValue(KeyTimeProcessedCallIn), out var result) ? result : 0; }
            set { Config.SetConfigurationValue(KeyTimeProcessedCallIn, value.ToString()); }
        }

        public long DisplayTimeUnprocessedCallOut
        {
            get { return long.TryParse(Config.GetConfigurationValue(KeyDisplayTimeUnprocessedCallOut), out var result) ? result : 0; }
            set { Config.SetConfigurationValue(KeyDisplayTimeUnprocessedCallOut, value.ToString()); }
        }

        public long TimeProcessedCallOut
        {
            get { return long.TryParse(Config.GetConfigurationValue(KeyTimeProcessedCallOut), out var result) ? result : 0; }
            set { Config.SetConfigurationValue(KeyTimeProcessedCallOut, value.ToString()); }
        }

        public long DisplayTimeMissedCall
        {
            get { return long.TryParse(Config.GetConfigurationValue(KeyDisplayTimeMissedCall), out var result) ? result : 0; }
            set { Config.SetConfigurationValue(KeyDisplayTimeMissedCall, value.ToString()); }
        }

        public string TelephonyExcludedLines
        {
            // Kept as raw text; nothing here splits or checks its format.
            get { return Config.GetConfigurationValue(KeyTelephonyExcludedLines) ?? ""; }
            set { Config.SetConfigurationValue(KeyTelephonyExcludedLines, value ?? ""); }
        }

        public IEnumerable<string> ManagerUserRoleIds
        {
            // Stored as a JSON array of strings, so the value ["3","7"] reads back as a list
            // holding "3" and "7". An empty stored value, the Init default, is passed to
            // Deserialize as well. Whenever Deserialize gives null, the getter returns a new empty
            // list, so callers never see null. Setting null writes an empty string rather than the
            // JSON text null.
            get { return (Config.GetConfigurationValue(KeyManagerUserRoleIds) ?? "").Deserialize<List<string>>(null) ?? new List<string>(); }
            set { Config.SetConfigurationValue(KeyManagerUserRoleIds, value == null ? "" : JsonConvert.SerializeObject(value)); }
        }

        public string RabbitMqConnectionString
        {
            // There is no setter, so this class never changes the value; it reads back empty until
            // a value is stored under the key by other means.
            get { return Config.GetConfigurationValue(KeyRabbitMqConnectionString) ?? ""; }
        }

        public string TelephonyExchange
        {
            get { return Config.GetConfigurationValue(KeyTelephonyExchange) ?? ""; }
        }

        /// <summary>
        /// Internal number used by the telephony test tools for the calls they make up.
        /// </summary>
        public string CurrentInternalNumber
        {
            // Init does not create this key. A missing value still reads as an empty string
            // because of the null fallback.
            get { return Config.GetConfigurationValue(KeyCurrentInternalNumber) ?? ""; }
            set { Config.SetConfigurationValue(KeyCurrentInternalNumber, value ?? ""); }
        }

        /// <summary>
        /// Writes the manager roles within the given transaction.
        /// </summary>
        public void SetManagerUserRoleIds(List<string> roleIds, IDbTransaction transaction)
        {
            // Uses the same JSON encoding as the ManagerUserRoleIds setter, but hands the caller's
            // transaction to Config so the write can be part of the caller's unit of work. The
            // caller keeps ownership of the transaction.
            Config.SetConfigurationValue(KeyManagerUserRoleIds, roleIds == null ? "" : JsonConvert.SerializeObject(roleIds), transaction);
        }

        /// <summary>
        /// Raised by FireSettingsChsnged with the settings before and after a reload.
        /// </summary>
        public event Action<ITelephonyConfig, ITelephonyConfig> SettingsChanged;

        /// <summary>
        /// Tells the subscribers that the settings may have changed since old was taken.
        /// </summary>
        public void FireSettingsChsnged(ITelephonyConfig old)
        {
            // Does nothing when there are no subscribers. The second argument is this same live
            // instance, so handlers read the current stored values through it, while old holds
            // whatever the caller captured beforehand.
            SettingsChanged?.Invoke(old, this);
        }
    }
}
