/*
 * Keeps the settings of an event module for three tracking providers as text entries in a shared
 * configuration store, reached through the static Config class, and exposes them as typed
 * properties. Init registers every key with a default value. After that, each getter reads the
 * store on every access and each setter writes straight back, so this object caches nothing except
 * EventsBinder. Delays and timestamps are stored as whole-second counts in text and parsed on
 * read, with null standing for empty or unparsable text. The two provider enumerators check the
 * enable flags lazily and yield a new per-provider config object for each provider.
 */
namespace DRADELIN.Base.Modules.Configs.TpsEvents
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Services.Interaction.Tps;
    using DRADELIN.Base.TpsEvents;
    using DRADELIN.Base.Common.Utils.DateTimes;
    using DRADELIN.Base.Common.Utils.Json;

    public class TpsEventsConfig : ITpsEventsConfig, IModuleConfig
    {
        private static TpsEventsConfig _instance;

        /// <summary>
        /// The single instance is created on the first Instance access; the private constructor
        /// keeps other code from building a second one.
        /// </summary>
        public static TpsEventsConfig Instance => _instance ?? (_instance = new TpsEventsConfig());

        private TpsEventsConfig()
        {
        }

        /// <summary>
        /// Unlike every other setting here, this value lives only on the instance and is never
        /// written to the configuration store.
        /// </summary>
        public ITpsEventsBinder EventsBinder { get; set; }

        public bool Init(out string error)
        {
            var errorBuilder = new System.Text.StringBuilder();

            string err;
            // Each key is paired with its default text. Flags default to "0", so every provider
            // starts disabled under the == "1" check. Delays default to "180", which the delay
            // properties read as 180 seconds. Credentials, token, timestamps and role lists
            // default to empty.
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsStelsEnabled, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsStelsLogin, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsStelsPassword, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsStelsUrl, out err, "https://wayrecall.ksb-stels.ru"));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsStelsControlPassword, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsStelsLoadingTaskDelay, out err, "180"));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsStelsLastLoadingTime, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsGeliosEnabled, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsGeliosLogin, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsGeliosPassword, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsGeliosUrl, out err, "http://admin.geliospro.com/sdk"));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsGeliosLoadingTaskDelay, out err, "180"));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsGeliosLastLoadingTime, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsWialonEnabled, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsWialonToken, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsWialonUrl, out err, "https://hst-api.wialon.com/wialon/ajax.html"));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsWialonLoadingTaskDelay, out err, "180"));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsWialonLastLoadingTime, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsErrorProcessorRoleIds, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(ModulesTpsEventsProcessorRoleIds, out err, ""));

            // Success is judged only by the joined text. If every InitConfigurationValue call
            // returned null or empty, error is empty and Init returns true. Any non-empty piece
            // makes it false, and error then holds all pieces run together with no separator.
            error = errorBuilder.ToString();
            return string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Yields one config per provider whatever the flags say, always in the same order, and
        /// builds new objects each time the sequence is enumerated.
        /// </summary>
        public IEnumerable<ITpsServiceConfig> GetAllProvidersConfig()
        {
            yield return new StelsConfig();
            yield return new GeliosConfig();
            yield return new WialonConfig();
        }

        /// <summary>
        /// As an iterator, this reads the flags when the sequence is enumerated, not when the
        /// method is called. Toggling a flag between the call and the foreach therefore changes
        /// what is yielded, and enumerating twice reads the store twice.
        /// </summary>
        public IEnumerable<ITpsServiceConfig> GetEnabledProvidersConfig()
        {
            if (StelsEnabled)
            {
                yield return new StelsConfig();
            }

            if (GeliosEnabled)
            {
                yield return new GeliosConfig();
            }

            if (WialonEnabled)
            {
                yield return new WialonConfig();
            }
        }

        /// <summary>
        /// Each key's text equals its constant name. That text identifies the stored entry, so
        /// changing it leaves values already saved under the old key unread.
        /// </summary>
        private const string ModulesTpsEventsStelsEnabled = "ModulesTpsEventsStelsEnabled";
        private const string ModulesTpsEventsStelsLogin = "ModulesTpsEventsStelsLogin";
        private const string ModulesTpsEventsStelsPassword = "ModulesTpsEventsStelsPassword";
        private const string ModulesTpsEventsStelsUrl = "ModulesTpsEventsStelsUrl";
        private const string ModulesTpsEventsStelsControlPassword = "ModulesTpsEventsStelsControlPassword";
        private const string ModulesTpsEventsStelsLoadingTaskDelay = "ModulesTpsEventsStelsLoadingTaskDelay";
        private const string ModulesTpsEventsStelsLastLoadingTime = "ModulesTpsEventsStelsLastLoadingTime";

        private const string ModulesTpsEventsGeliosEnabled = "ModulesTpsEventsGeliosEnabled";
        private const string ModulesTpsEventsGeliosLogin = "ModulesTpsEventsGeliosLogin";
        private const string ModulesTpsEventsGeliosPassword = "ModulesTpsEventsGeliosPassword";
        private const string ModulesTpsEventsGeliosUrl = "ModulesTpsEventsGeliosUrl";
        private const string ModulesTpsEventsGeliosLoadingTaskDelay = "ModulesTpsEventsGeliosLoadingTaskDelay";
        private const string ModulesTpsEventsGeliosLastLoadingTime = "ModulesTpsEventsGeliosLastLoadingTime";

        private const string ModulesTpsEventsWialonEnabled = "ModulesTpsEventsWialonEnabled";
        private const string ModulesTpsEventsWialonToken = "ModulesTpsEventsWialonToken";
        private const string ModulesTpsEventsWialonUrl = "ModulesTpsEventsWialonUrl";
        private const string ModulesTpsEventsWialonLoadingTaskDelay = "ModulesTpsEventsWialonLoadingTaskDelay";
        private const string ModulesTpsEventsWialonLastLoadingTime = "ModulesTpsEventsWialonLastLoadingTime";

        private const string ModulesTpsEventsErrorProcessorRoleIds = "ModulesTpsEventsErrorProcessorRoleIds";
        private const string ModulesTpsEventsProcessorRoleIds = "ModulesTpsEventsProcessorRoleIds";

        /// <summary>
        /// True when at least one provider flag is on; each flag is a separate read from the store.
        /// </summary>
        public bool Enabled => StelsEnabled || GeliosEnabled || WialonEnabled;

        public bool StelsEnabled
        {
            // Only the exact text "1" counts as enabled, so "true", " 1" or a missing entry all
            // read as false. The setter writes back "1" or "0".
            get { return Config.GetConfigurationValue(ModulesTpsEventsStelsEnabled) == "1"; }
            set { Config.SetConfigurationValue(ModulesTpsEventsStelsEnabled, value ? "1" : "0"); }
        }

        public string StelsLogin
        {
            // The ?? "" means this getter never returns null, so callers can test for an empty
            // login without a null check.
            get { return Config.GetConfigurationValue(ModulesTpsEventsStelsLogin) ?? ""; }
            set { Config.SetConfigurationValue(ModulesTpsEventsStelsLogin, value ?? ""); }
        }

        public string StelsPassword
        {
            get { return Config.GetConfigurationValue(ModulesTpsEventsStelsPassword) ?? ""; }
            set { Config.SetConfigurationValue(ModulesTpsEventsStelsPassword, value ?? ""); }
        }

        public string StelsUrl
        {
            get { return Config.GetConfigurationValue(ModulesTpsEventsStelsUrl) ?? ""; }
            set { Config.SetConfigurationValue(ModulesTpsEventsStelsUrl, value ?? ""); }
        }

        public string StelsControlPassword
        {
            get { return Config.GetConfigurationValue(ModulesTpsEventsStelsControlPassword) ?? ""; }
            set { Config.SetConfigurationValue(ModulesTpsEventsStelsControlPassword, value ?? ""); }
        }

        public string StelsLoadingTaskDelayString
        {
            // There is no ?? "" here, so the raw entry passes through unchanged. The typed
            // property below treats null, empty and non-numeric text alike.
            get { return Config.GetConfigurationValue(ModulesTpsEventsStelsLoadingTaskDelay); }
            set { Config.SetConfigurationValue(ModulesTpsEventsStelsLoadingTaskDelay, value ?? ""); }
        }

        public TimeSpan? StelsLoadingTaskDelay
        {
            get
            {
                long value;
                // long.TryParse returns false on null, empty or non-numeric text, giving null
                // instead of an exception. The default "180" becomes TimeSpan.FromSeconds(180),
                // which is three minutes.
                if (long.TryParse(StelsLoadingTaskDelayString, out value))
                {
                    return TimeSpan.FromSeconds(value);
                }
                return null;
            }
            set
            {
                // The cast truncates sub-second parts: a delay of 2.9 seconds is stored as "2".
                // Setting null writes empty text, which reads back as null.
                StelsLoadingTaskDelayString = value == null ? "" : ((long)value.Value.TotalSeconds).ToString();
            }
        }

        public string StelsLastLoadingTimeString
        {
            get { return Config.GetConfigurationValue(ModulesTpsEventsStelsLastLoadingTime); }
            set { Config.SetConfigurationValue(ModulesTpsEventsStelsLastLoadingTime, value ?? ""); }
        }

        public DateTime? StelsLastLoadingTime
        {
            get
            {
                long value;
                if (long.TryParse(StelsLastLoadingTimeString, out value))
                {
                    // The entry is a whole-second count handed to DateTimeUtils for conversion.
                    // The default empty text gives null, meaning no load time has been recorded
                    // yet.
                    return DateTimeUtils.UnixToUniversalTime(TimeSpan.FromSeconds(value));
                }
                return null;
            }
            set
            {
                // TotalSeconds is cast to long, so milliseconds are dropped and a time written
                // then read back can differ by up to a second.
                StelsLastLoadingTimeString = value == null ? "" : ((long)DateTimeUtils.ToUnixTime(value.Value).TotalSeconds).ToString();
            }
        }

        public bool GeliosEnabled
        {
            // Same rule as the first provider's flag: only "1" reads as true.
            get { return Config.GetConfigurationValue(ModulesTpsEventsGeliosEnabled) == "1"; }
            set { Config.SetConfigurationValue(ModulesTpsEventsGeliosEnabled, value ? "1" : "0"); }
        }

        public string GeliosLogin
        {
            get { return Config.GetConfigurationValue(ModulesTpsEventsGeliosLogin) ?? ""; }
            set { Config.SetConfigurationValue(ModulesTpsEventsGeliosLogin, value ?? ""); }
        }

        public string GeliosPassword
        {
            get { return Config.GetConfigurationValue(ModulesTpsEventsGeliosPassword) ?? ""; }
            set { Config.SetConfigurationValue(ModulesTpsEventsGeliosPassword, value ?? ""); }
        }

        public string GeliosUrl
        {
            get { return Config.GetConfigurationValue(ModulesTpsEventsGeliosUrl) ?? ""; }
            set { Config.SetConfigurationValue(ModulesTpsEventsGeliosUrl, value ?? ""); }
        }

        public string GeliosLoadingTaskDelayString
        {
            get { return Config.GetConfigurationValue(ModulesTpsEventsGeliosLoadingTaskDelay); }
            set { Config.SetConfigurationValue(ModulesTpsEventsGeliosLoadingTaskDelay, value ?? ""); }
        }

        public TimeSpan? GeliosLoadingTaskDelay
        {
            get
            {
                long value;
                // Parsing works as for the first provider's delay: unparsable text gives null, and
                // "180" gives three minutes.
                if (long.TryParse(GeliosLoadingTaskDelayString, out value))
                {
                    return TimeSpan.FromSeconds(value);
                }
                return null;
            }
            set
            {
                GeliosLoadingTaskDelayString = value == null ? "" : ((long)value.Value.TotalSeconds).ToString();
            }
        }

        public string GeliosLastLoadingTimeString
        {
            get { return Config.GetConfigurationValue(ModulesTpsEventsGeliosLastLoadingTime); }
            set { Config.SetConfigurationValue(ModulesTpsEventsGeliosLastLoadingTime, value ?? ""); }
        }

        public DateTime? GeliosLastLoadingTime
        {
            get
            {
                long value;
                if (long.TryParse(GeliosLastLoadingTimeString, out value))
                {
                    // Null here means this provider has no recorded load time; the conversion
                    // matches the first provider's timestamp.
                    return DateTimeUtils.UnixToUniversalTime(TimeSpan.FromSeconds(value));
                }
                return null;
            }
            set
            {
                // Sub-second precision is lost on write, as with the first provider.
                GeliosLastLoadingTimeString = value == null ? "" : ((long)DateTimeUtils.ToUnixTime(value.Value).TotalSeconds).ToString();
            }
        }

        public bool WialonEnabled
        {
            get { return Config.GetConfigurationValue(ModulesTpsEventsWialonEnabled) == "1"; }
            set { Config.SetConfigurationValue(ModulesTpsEventsWialonEnabled, value ? "1" : "0"); }
        }

        /// <summary>
        /// This provider keeps a single token instead of a login and password pair, read with the
        /// same null-to-empty rule.
        /// </summary>
        public string WialonToken
        {
            get { return Config.GetConfigurationValue(ModulesTpsEventsWialonToken) ?? ""; }
            set { Config.SetConfigurationValue(ModulesTpsEventsWialonToken, value ?? ""); }
        }

        public string WialonUrl
        {
            get { return Config.GetConfigurationValue(ModulesTpsEventsWialonUrl) ?? ""; }
            set { Config.SetConfigurationValue(ModulesTpsEventsWialonUrl, value ?? ""); }
        }

        public string WialonLoadingTaskDelayString
        {
            get { return Config.GetConfigurationValue(ModulesTpsEventsWialonLoadingTaskDelay); }
            set { Config.SetConfigurationValue(ModulesTpsEventsWialonLoadingTaskDelay, value ?? ""); }
        }

        public TimeSpan? WialonLoadingTaskDelay
        {
            get
            {
                long value;
                // Same parsing as the other delays; the stored seconds count is read anew on each
                // access.
                if (long.TryParse(WialonLoadingTaskDelayString, out value))
                {
                    return TimeSpan.FromSeconds(value);
                }
                return null;
            }
            set
            {
                WialonLoadingTaskDelayString = value == null ? "" : ((long)value.Value.TotalSeconds).ToString();
            }
        }

        public string WialonLastLoadingTimeString
        {
            get { return Config.GetConfigurationValue(ModulesTpsEventsWialonLastLoadingTime); }
            set { Config.SetConfigurationValue(ModulesTpsEventsWialonLastLoadingTime, value ?? ""); }
        }

        public DateTime? WialonLastLoadingTime
        {
            get
            {
                long value;
                if (long.TryParse(WialonLastLoadingTimeString, out value))
                {
                    return DateTimeUtils.UnixToUniversalTime(TimeSpan.FromSeconds(value));
                }
                return null;
            }
            set
            {
                // Same truncating write as the other timestamps.
                WialonLastLoadingTimeString = value == null ? "" : ((long)DateTimeUtils.ToUnixTime(value.Value).TotalSeconds).ToString();
            }
        }

        public IEnumerable<string> ErrorProcessorRoleIds
        {
            // The stored text is deserialized as a list of strings, and a null result becomes an
            // empty sequence, so callers can enumerate without a null check.
            get { return Config.GetConfigurationValue(ModulesTpsEventsErrorProcessorRoleIds).Deserialize<IEnumerable<string>>() ?? Enumerable.Empty<string>(); }
            // A null value writes empty text rather than a serialized null; any non-null value,
            // even an empty list, is serialized.
            set { Config.SetConfigurationValue(ModulesTpsEventsErrorProcessorRoleIds, value?.Serialize() ?? ""); }
        }

        public IEnumerable<string> ProcessorRoleIds
        {
            // Same storage rules as the error role list, kept under its own key.
            get { return Config.GetConfigurationValue(ModulesTpsEventsProcessorRoleIds).Deserialize<IEnumerable<string>>() ?? Enumerable.Empty<string>(); }
            set { Config.SetConfigurationValue(ModulesTpsEventsProcessorRoleIds, value?.Serialize() ?? ""); }
        }
    }
}
