/*
 * Exposes the SMS module settings as typed properties over string values kept by Config. The
 * object holds no values itself: every get reads the stored string and every set writes one at
 * once. Init creates each missing key with its default, so it has to run before the values are
 * relied on. Booleans are stored as "1" or "0", the provider type as a whole number and everything
 * else as plain text. Null is turned into an empty string both on read and on write.
 */
namespace DRADELIN.Base.Modules.Configs.Smses
{
    /// <summary>
    /// Settings of the SMS module, kept as database config keys named as the properties.
    /// </summary>
    public class SmsesConfig : ISmsesConfig, IModuleConfig
    {
        /// <summary>
        /// Holds the single instance, which is created on the first read of Instance; the private
        /// constructor leaves Instance as the only way to get one.
        /// </summary>
        private static SmsesConfig _instance;

        public static SmsesConfig Instance => _instance ?? (_instance = new SmsesConfig());

        private SmsesConfig()
        {
        }

        /// <summary>
        /// Key names passed to Config. Renaming one points its property at a different stored
        /// value, and whatever was stored under the old name stops being read.
        /// </summary>
        private const string KeyEnabled = "Enabled";
        private const string KeyProviderType = "ProviderType";
        private const string KeySmsRuApiKey = "SmsRuApiKey";
        private const string KeySmsAeroLogin = "SmsAeroLogin";
        private const string KeySmsAeroPassword = "SmsAeroPassword";
        private const string KeySmsIbateleLogin = "SmsIbateleLogin";
        private const string KeySmsIbatelePassword = "SmsIbatelePassword";
        private const string KeySmsSender = "SmsSender";
        private const string KeyAutoSendTime = "AutoSendTime";
        private const string KeySendOnlyAgreeDogovorMessages = "SendOnlyAgreeDogovorMessages";
        private const string KeyAgreeReklamaMessagesDefaultValue = "AgreeReklamaMessagesDefaultValue";
        private const string KeyAgreeDogovorMessagesDefaultValue = "AgreeDogovorMessagesDefaultValue";
        private const string KeySendFilialNotificationForNewRequest = "SendFilialNotificationForNewRequest";
        private const string KeyTestPhone = "TestPhone";

        /// <summary>
        /// Adds every missing key with its default; gives the collected error text.
        /// </summary>
        public bool Init(out string error)
        {
            // Each InitConfigurationValue call gets a key and the default it is created with.
            // Whatever each call returns is appended here, so error is the joined text of all the
            // calls, and Init gives true only when every call appended nothing.
            var errorBuilder = new System.Text.StringBuilder();
            string err;
            errorBuilder.Append(Config.InitConfigurationValue(KeyEnabled, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyProviderType, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeySmsRuApiKey, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeySmsAeroLogin, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeySmsAeroPassword, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeySmsIbateleLogin, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeySmsIbatelePassword, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeySmsSender, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyAutoSendTime, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeySendOnlyAgreeDogovorMessages, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyAgreeReklamaMessagesDefaultValue, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyAgreeDogovorMessagesDefaultValue, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeySendFilialNotificationForNewRequest, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyTestPhone, out err, ""));
            error = errorBuilder.ToString();
            return string.IsNullOrEmpty(error);
        }

        public bool Enabled
        {
            // Only the exact text "1" reads as true. "0", a missing value or any other text, such
            // as "true", reads as false, and the setter only ever writes "1" or "0".
            get { return Config.GetConfigurationValue(KeyEnabled) == "1"; }
            set { Config.SetConfigurationValue(KeyEnabled, value ? "1" : "0"); }
        }

        public SmsesProviderTypes ProviderType
        {
            // A stored "2" reads as (SmsesProviderTypes)2. Null or non-numeric text gives the enum
            // default, the value 0, which matches the "0" that Init writes. The cast does not
            // check that the number is a defined member.
            get { return long.TryParse(Config.GetConfigurationValue(KeyProviderType), out var result) ? (SmsesProviderTypes)result : default(SmsesProviderTypes); }
            set { Config.SetConfigurationValue(KeyProviderType, ((long)value).ToString()); }
        }

        public string SmsRuApiKey
        {
            // A null read becomes an empty string and a null set stores an empty string, so
            // callers never get null from the text settings.
            get { return Config.GetConfigurationValue(KeySmsRuApiKey) ?? ""; }
            set { Config.SetConfigurationValue(KeySmsRuApiKey, value ?? ""); }
        }

        public string SmsAeroLogin
        {
            get { return Config.GetConfigurationValue(KeySmsAeroLogin) ?? ""; }
            set { Config.SetConfigurationValue(KeySmsAeroLogin, value ?? ""); }
        }

        public string SmsAeroPassword
        {
            get { return Config.GetConfigurationValue(KeySmsAeroPassword) ?? ""; }
            set { Config.SetConfigurationValue(KeySmsAeroPassword, value ?? ""); }
        }

        public string SmsIbateleLogin
        {
            get { return Config.GetConfigurationValue(KeySmsIbateleLogin) ?? ""; }
            set { Config.SetConfigurationValue(KeySmsIbateleLogin, value ?? ""); }
        }

        public string SmsIbatelePassword
        {
            get { return Config.GetConfigurationValue(KeySmsIbatelePassword) ?? ""; }
            set { Config.SetConfigurationValue(KeySmsIbatelePassword, value ?? ""); }
        }

        public string SmsSender
        {
            get { return Config.GetConfigurationValue(KeySmsSender) ?? ""; }
            set { Config.SetConfigurationValue(KeySmsSender, value ?? ""); }
        }

        /// <summary>
        /// Kept as raw text with no parsing here; when nothing was set it reads back as the empty
        /// string that Init writes.
        /// </summary>
        public string AutoSendTime
        {
            get { return Config.GetConfigurationValue(KeyAutoSendTime) ?? ""; }
            set { Config.SetConfigurationValue(KeyAutoSendTime, value ?? ""); }
        }

        public bool SendOnlyAgreeDogovorMessages
        {
            get { return Config.GetConfigurationValue(KeySendOnlyAgreeDogovorMessages) == "1"; }
            set { Config.SetConfigurationValue(KeySendOnlyAgreeDogovorMessages, value ? "1" : "0"); }
        }

        public bool AgreeReklamaMessagesDefaultValue
        {
            get { return Config.GetConfigurationValue(KeyAgreeReklamaMessagesDefaultValue) == "1"; }
            set { Config.SetConfigurationValue(KeyAgreeReklamaMessagesDefaultValue, value ? "1" : "0"); }
        }

        public bool AgreeDogovorMessagesDefaultValue
        {
            get { return Config.GetConfigurationValue(KeyAgreeDogovorMessagesDefaultValue) == "1"; }
            set { Config.SetConfigurationValue(KeyAgreeDogovorMessagesDefaultValue, value ? "1" : "0"); }
        }

        public bool SendFilialNotificationForNewRequest
        {
            get { return Config.GetConfigurationValue(KeySendFilialNotificationForNewRequest) == "1"; }
            set { Config.SetConfigurationValue(KeySendFilialNotificationForNewRequest, value ? "1" : "0"); }
        }

        public string TestPhone
        {
            get { return Config.GetConfigurationValue(KeyTestPhone) ?? ""; }
            set { Config.SetConfigurationValue(KeyTestPhone, value ?? ""); }
        }
    }
}
