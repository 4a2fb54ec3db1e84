/*
 * Exposes the requests module settings as typed properties over string values in the shared Config
 * store. Each getter reads and parses its key on every access, and each setter writes the
 * formatted string straight back, so no value is cached in this object. Flags compare with "1",
 * counts and merge operation types parse as long and give 0 on failure, text falls back to empty,
 * and TypesForAnalytics is a JSON list. Init registers every key with a default and succeeds only
 * when the collected error text is empty.
 */
namespace DRADELIN.Base.Modules.Configs.Requests
{
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using DRADELIN.Base.Common.Utils.Json;
    using DRADELIN.Base.MergeUtils.Configs;

    /// <summary>
    /// Settings of the requests module, kept as database config keys named as the properties ("1"/"0" flags, numbers, text, JSON lists).
    /// </summary>
    public class RequestsConfig : IRequestsConfig, IModuleConfig
    {
        /// <summary>
        /// Backing field for Instance, filled on the first read.
        /// </summary>
        private static RequestsConfig _instance;

        /// <summary>
        /// Created on first read without locking; the object holds only constants, so every
        /// instance reads and writes the same Config keys.
        /// </summary>
        public static RequestsConfig Instance => _instance ?? (_instance = new RequestsConfig());

        /// <summary>
        /// Private, so Instance is the only way to obtain the object.
        /// </summary>
        private RequestsConfig()
        {
        }

        /// <summary>
        /// These strings are the keys in the store; changing one orphans the value kept under the
        /// old text, and the matching getter falls back to 0, false or empty text.
        /// </summary>
        private const string KeySimilarRequestsDaysCount = "SimilarRequestsDaysCount";
        private const string KeyNONAutoSetSuccessState = "NONAutoSetSuccessState";
        private const string KeyNONSetMetaInfoForManualRequests = "NONSetMetaInfoForManualRequests";
        private const string KeyCreateRequestByInputDialogs = "CreateRequestByInputDialogs";
        private const string KeyCreateRequestByInputDialogsOnlyNewClients = "CreateRequestByInputDialogsOnlyNewClients";
        private const string KeyCreateRequestByInputCall = "CreateRequestByInputCall";
        private const string KeyCreateOnlyFirstRequestByInputCall = "CreateOnlyFirstRequestByInputCall";
        private const string KeyCreateRequestByInputCallText = "CreateRequestByInputCall_Text";
        private const string KeyRequestSourceIsRequared = "RequestSourceIsRequared";
        private const string KeyMaxReactionSeconds = "MaxReactionSeconds";
        private const string KeyClientMergePresenterType = "ClientMergePresenterType";
        private const string KeyFromClientMergeOperationType = "FromClientMergeOperationType";
        private const string KeyToClientMergeOperationType = "ToClientMergeOperationType";
        private const string KeySendInfoByNewRequestToTelegram = "SendInfoByNewRequestToTelegram";
        private const string KeyUsePartnerShemeInRequests = "UsePartnerShemeInRequests";
        private const string KeyEnableRequestsWithotPhones = "EnableRequestsWithotPhones";
        private const string KeyTelegramBotEnabled = "TelegramBot_Enabled";
        private const string KeyTelegramBotToken = "TelegramBot_Token";
        private const string KeyTelegramBotPhone = "TelegramBot_Phone";
        private const string KeyTelegramBotFilial = "TelegramBot_Filial";
        private const string KeyTelegramBotDealType = "TelegramBot_DealType";
        private const string KeyRequestsBotEnabled = "RequestsBot_Enabled";
        private const string KeyRequestsBotToken = "RequestsBot_Token";
        private const string KeyRequestsBotPhone = "RequestsBot_Phone";
        private const string KeyRequestsBotFilial = "RequestsBot_Filial";
        private const string KeyRequestsBotDealType = "RequestsBot_DealType";
        private const string KeyCarangaEnabled = "Caranga_Enabled";
        private const string KeyCarangaToken = "Caranga_Token";
        private const string KeyCarangaUtmSource = "Caranga_UtmSource";
        private const string KeyCarangaFilial = "Caranga_Filial";
        private const string KeyCarangaDealType = "Caranga_DealType";
        private const string KeySendInfoByNewRequestToTelegramBotName = "SendInfoByNewRequestToTelegram_BotName";
        private const string KeySendInfoByNewRequestToTelegramBotKey = "SendInfoByNewRequestToTelegram_BotKey";
        private const string KeySendInfoByNewRequestToTelegramChatId = "SendInfoByNewRequestToTelegram_ChatId";
        /// <summary>
        /// This key text differs from the property name ModuleRequestsKey; the stored value is
        /// found only under this exact string.
        /// </summary>
        private const string KeyModuleRequestsKey = "modules_Requests_Key";
        private const string KeyDocumentName1 = "DocumentName1";
        private const string KeyDocumentName2 = "DocumentName2";
        private const string KeyDocumentName3 = "DocumentName3";
        private const string KeyTypesForAnalytics = "TypesForAnalytics";
        private const string KeyCustomFieldName1 = "CustomFieldName1";
        private const string KeyCustomFieldRedactorName1 = "CustomFieldRedactorName1";
        private const string KeyCustomFieldFormula1 = "CustomFieldFormula1";
        private const string KeyAutoCloseRequestEnabled = "AutoCloseRequestEnabled";
        private const string KeyAutoCloseRequestDays = "AutoCloseRequestDays";
        private const string KeyTorvomexEnabled = "Torvomex_Enabled";

        /// <summary>
        /// Adds every missing key with its default; gives the collected error text.
        /// </summary>
        public bool Init(out string error)
        {
            // Defaults are "0" for flags, day and second counts and merge operation types, and
            // empty text for tokens, phones, names, formulas and the JSON list.
            var errorBuilder = new System.Text.StringBuilder();
            string err;
            errorBuilder.Append(Config.InitConfigurationValue(KeySimilarRequestsDaysCount, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyNONAutoSetSuccessState, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyNONSetMetaInfoForManualRequests, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyCreateRequestByInputDialogs, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyCreateRequestByInputDialogsOnlyNewClients, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyCreateRequestByInputCall, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyCreateOnlyFirstRequestByInputCall, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyCreateRequestByInputCallText, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyRequestSourceIsRequared, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyMaxReactionSeconds, out err, "0"));
            // The presenter type is free text with an empty default, while the two merge operation
            // types start at "0", which the getters read as the enum's zero value.
            errorBuilder.Append(Config.InitConfigurationValue(KeyClientMergePresenterType, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyFromClientMergeOperationType, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyToClientMergeOperationType, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeySendInfoByNewRequestToTelegram, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyUsePartnerShemeInRequests, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyEnableRequestsWithotPhones, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyTelegramBotEnabled, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyTelegramBotToken, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyTelegramBotPhone, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyTelegramBotFilial, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyTelegramBotDealType, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyRequestsBotEnabled, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyRequestsBotToken, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyRequestsBotPhone, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyRequestsBotFilial, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyRequestsBotDealType, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyCarangaEnabled, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyCarangaToken, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyCarangaUtmSource, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyCarangaFilial, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyCarangaDealType, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeySendInfoByNewRequestToTelegramBotName, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeySendInfoByNewRequestToTelegramBotKey, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeySendInfoByNewRequestToTelegramChatId, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyModuleRequestsKey, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyDocumentName1, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyDocumentName2, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyDocumentName3, out err, ""));
            // An empty value here later reads as an empty list through the getter's fallback.
            errorBuilder.Append(Config.InitConfigurationValue(KeyTypesForAnalytics, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyCustomFieldName1, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyCustomFieldRedactorName1, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyCustomFieldFormula1, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyAutoCloseRequestEnabled, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyAutoCloseRequestDays, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyTorvomexEnabled, out err, "0"));
            // Messages from all keys are concatenated without separators; any non-empty text makes
            // Init return false, even though the remaining keys were still processed.
            error = errorBuilder.ToString();
            return string.IsNullOrEmpty(error);
        }

        public long SimilarRequestsDaysCount
        {
            // Non-numeric, empty or null text, or a number beyond the long range, reads as 0, the
            // same value as the Init default, so a missing setting cannot be told apart from an
            // explicit zero.
            get { return long.TryParse(Config.GetConfigurationValue(KeySimilarRequestsDaysCount), out var result) ? result : 0; }
            // Nothing here limits the range; negative values are stored as given.
            set { Config.SetConfigurationValue(KeySimilarRequestsDaysCount, value.ToString()); }
        }

        public bool NONAutoSetSuccessState
        {
            // Only the exact text "1" reads as true; "true", " 1" or a missing value read as
            // false.
            get { return Config.GetConfigurationValue(KeyNONAutoSetSuccessState) == "1"; }
            set { Config.SetConfigurationValue(KeyNONAutoSetSuccessState, value ? "1" : "0"); }
        }

        public bool NONSetMetaInfoForManualRequests
        {
            get { return Config.GetConfigurationValue(KeyNONSetMetaInfoForManualRequests) == "1"; }
            set { Config.SetConfigurationValue(KeyNONSetMetaInfoForManualRequests, value ? "1" : "0"); }
        }

        public bool CreateRequestByInputDialogs
        {
            get { return Config.GetConfigurationValue(KeyCreateRequestByInputDialogs) == "1"; }
            set { Config.SetConfigurationValue(KeyCreateRequestByInputDialogs, value ? "1" : "0"); }
        }

        /// <summary>
        /// Stored independently of CreateRequestByInputDialogs; nothing here makes one flag depend
        /// on the other.
        /// </summary>
        public bool CreateRequestByInputDialogsOnlyNewClients
        {
            get { return Config.GetConfigurationValue(KeyCreateRequestByInputDialogsOnlyNewClients) == "1"; }
            set { Config.SetConfigurationValue(KeyCreateRequestByInputDialogsOnlyNewClients, value ? "1" : "0"); }
        }

        public bool CreateRequestByInputCall
        {
            get { return Config.GetConfigurationValue(KeyCreateRequestByInputCall) == "1"; }
            set { Config.SetConfigurationValue(KeyCreateRequestByInputCall, value ? "1" : "0"); }
        }

        /// <summary>
        /// Stored independently of CreateRequestByInputCall; enabling this flag alone changes no
        /// other key.
        /// </summary>
        public bool CreateOnlyFirstRequestByInputCall
        {
            get { return Config.GetConfigurationValue(KeyCreateOnlyFirstRequestByInputCall) == "1"; }
            set { Config.SetConfigurationValue(KeyCreateOnlyFirstRequestByInputCall, value ? "1" : "0"); }
        }

        public string CreateRequestByInputCall_Text
        {
            // Null from the store and a null assignment both become empty text, so this getter
            // never returns null.
            get { return Config.GetConfigurationValue(KeyCreateRequestByInputCallText) ?? ""; }
            set { Config.SetConfigurationValue(KeyCreateRequestByInputCallText, value ?? ""); }
        }

        public bool RequestSourceIsRequared
        {
            get { return Config.GetConfigurationValue(KeyRequestSourceIsRequared) == "1"; }
            set { Config.SetConfigurationValue(KeyRequestSourceIsRequared, value ? "1" : "0"); }
        }

        public long MaxReactionSeconds
        {
            // Parsed by the same rule as SimilarRequestsDaysCount, so any unreadable value reads
            // as 0.
            get { return long.TryParse(Config.GetConfigurationValue(KeyMaxReactionSeconds), out var result) ? result : 0; }
            set { Config.SetConfigurationValue(KeyMaxReactionSeconds, value.ToString()); }
        }

        public string ClientMergePresenterType
        {
            get { return Config.GetConfigurationValue(KeyClientMergePresenterType) ?? ""; }
            set { Config.SetConfigurationValue(KeyClientMergePresenterType, value ?? ""); }
        }

        public MergeOperationTypes FromClientMergeOperationType
        {
            // The stored number is cast to the enum without checking that it names a defined
            // member; unparsable text gives the zero value.
            get { return long.TryParse(Config.GetConfigurationValue(KeyFromClientMergeOperationType), out var result) ? (MergeOperationTypes)result : default(MergeOperationTypes); }
            // Written as the value cast to long, which matches the long parse in the getter and
            // keeps the round trip exact.
            set { Config.SetConfigurationValue(KeyFromClientMergeOperationType, ((long)value).ToString()); }
        }

        public MergeOperationTypes ToClientMergeOperationType
        {
            // Same storage rules as FromClientMergeOperationType, under its own key; the two
            // operation types are read and written independently.
            get { return long.TryParse(Config.GetConfigurationValue(KeyToClientMergeOperationType), out var result) ? (MergeOperationTypes)result : default(MergeOperationTypes); }
            set { Config.SetConfigurationValue(KeyToClientMergeOperationType, ((long)value).ToString()); }
        }

        public bool SendInfoByNewRequestToTelegram
        {
            // This flag is kept apart from the three SendInfoByNewRequestToTelegram_* text keys
            // below; setting it writes none of them.
            get { return Config.GetConfigurationValue(KeySendInfoByNewRequestToTelegram) == "1"; }
            set { Config.SetConfigurationValue(KeySendInfoByNewRequestToTelegram, value ? "1" : "0"); }
        }

        public bool UsePartnerShemeInRequests
        {
            get { return Config.GetConfigurationValue(KeyUsePartnerShemeInRequests) == "1"; }
            set { Config.SetConfigurationValue(KeyUsePartnerShemeInRequests, value ? "1" : "0"); }
        }

        public bool EnableRequestsWithotPhones
        {
            get { return Config.GetConfigurationValue(KeyEnableRequestsWithotPhones) == "1"; }
            set { Config.SetConfigurationValue(KeyEnableRequestsWithotPhones, value ? "1" : "0"); }
        }

        public bool TelegramBot_Enabled
        {
            get { return Config.GetConfigurationValue(KeyTelegramBotEnabled) == "1"; }
            set { Config.SetConfigurationValue(KeyTelegramBotEnabled, value ? "1" : "0"); }
        }

        public string TelegramBot_Token
        {
            // Stored as plain text exactly as given, except that null becomes empty; the value is
            // not checked or trimmed here.
            get { return Config.GetConfigurationValue(KeyTelegramBotToken) ?? ""; }
            set { Config.SetConfigurationValue(KeyTelegramBotToken, value ?? ""); }
        }

        public string TelegramBot_Phone
        {
            get { return Config.GetConfigurationValue(KeyTelegramBotPhone) ?? ""; }
            set { Config.SetConfigurationValue(KeyTelegramBotPhone, value ?? ""); }
        }

        public string TelegramBot_Filial
        {
            get { return Config.GetConfigurationValue(KeyTelegramBotFilial) ?? ""; }
            set { Config.SetConfigurationValue(KeyTelegramBotFilial, value ?? ""); }
        }

        public string TelegramBot_DealType
        {
            get { return Config.GetConfigurationValue(KeyTelegramBotDealType) ?? ""; }
            set { Config.SetConfigurationValue(KeyTelegramBotDealType, value ?? ""); }
        }

        public bool RequestsBot_Enabled
        {
            // The RequestsBot_* keys mirror the TelegramBot_* keys one for one, but under separate
            // names, so the two groups never share values.
            get { return Config.GetConfigurationValue(KeyRequestsBotEnabled) == "1"; }
            set { Config.SetConfigurationValue(KeyRequestsBotEnabled, value ? "1" : "0"); }
        }

        public string RequestsBot_Token
        {
            get { return Config.GetConfigurationValue(KeyRequestsBotToken) ?? ""; }
            set { Config.SetConfigurationValue(KeyRequestsBotToken, value ?? ""); }
        }

        public string RequestsBot_Phone
        {
            get { return Config.GetConfigurationValue(KeyRequestsBotPhone) ?? ""; }
            set { Config.SetConfigurationValue(KeyRequestsBotPhone, value ?? ""); }
        }

        public string RequestsBot_Filial
        {
            get { return Config.GetConfigurationValue(KeyRequestsBotFilial) ?? ""; }
            set { Config.SetConfigurationValue(KeyRequestsBotFilial, value ?? ""); }
        }

        public string RequestsBot_DealType
        {
            get { return Config.GetConfigurationValue(KeyRequestsBotDealType) ?? ""; }
            set { Config.SetConfigurationValue(KeyRequestsBotDealType, value ?? ""); }
        }

        public bool Caranga_Enabled
        {
            // Caranga_Enabled and the four Caranga_* text keys are independent; an enabled flag
            // with empty token or source text is stored and returned as is.
            get { return Config.GetConfigurationValue(KeyCarangaEnabled) == "1"; }
            set { Config.SetConfigurationValue(KeyCarangaEnabled, value ? "1" : "0"); }
        }

        public string Caranga_Token
        {
            get { return Config.GetConfigurationValue(KeyCarangaToken) ?? ""; }
            set { Config.SetConfigurationValue(KeyCarangaToken, value ?? ""); }
        }

        public string Caranga_UtmSource
        {
            get { return Config.GetConfigurationValue(KeyCarangaUtmSource) ?? ""; }
            set { Config.SetConfigurationValue(KeyCarangaUtmSource, value ?? ""); }
        }

        public string Caranga_Filial
        {
            get { return Config.GetConfigurationValue(KeyCarangaFilial) ?? ""; }
            set { Config.SetConfigurationValue(KeyCarangaFilial, value ?? ""); }
        }

        public string Caranga_DealType
        {
            get { return Config.GetConfigurationValue(KeyCarangaDealType) ?? ""; }
            set { Config.SetConfigurationValue(KeyCarangaDealType, value ?? ""); }
        }

        public string SendInfoByNewRequestToTelegram_BotName
        {
            // Bot name, bot key and chat id are three separate text keys with empty defaults; each
            // is read and written on its own.
            get { return Config.GetConfigurationValue(KeySendInfoByNewRequestToTelegramBotName) ?? ""; }
            set { Config.SetConfigurationValue(KeySendInfoByNewRequestToTelegramBotName, value ?? ""); }
        }

        public string SendInfoByNewRequestToTelegram_BotKey
        {
            get { return Config.GetConfigurationValue(KeySendInfoByNewRequestToTelegramBotKey) ?? ""; }
            set { Config.SetConfigurationValue(KeySendInfoByNewRequestToTelegramBotKey, value ?? ""); }
        }

        public string SendInfoByNewRequestToTelegram_ChatId
        {
            get { return Config.GetConfigurationValue(KeySendInfoByNewRequestToTelegramChatId) ?? ""; }
            set { Config.SetConfigurationValue(KeySendInfoByNewRequestToTelegramChatId, value ?? ""); }
        }

        public string ModuleRequestsKey
        {
            // Backed by the key text modules_Requests_Key, not by a key named after this property.
            get { return Config.GetConfigurationValue(KeyModuleRequestsKey) ?? ""; }
            set { Config.SetConfigurationValue(KeyModuleRequestsKey, value ?? ""); }
        }

        public string DocumentName1
        {
            // The three document names use the same empty-text fallback and are stored under
            // separate keys.
            get { return Config.GetConfigurationValue(KeyDocumentName1) ?? ""; }
            set { Config.SetConfigurationValue(KeyDocumentName1, value ?? ""); }
        }

        public string DocumentName2
        {
            get { return Config.GetConfigurationValue(KeyDocumentName2) ?? ""; }
            set { Config.SetConfigurationValue(KeyDocumentName2, value ?? ""); }
        }

        public string DocumentName3
        {
            get { return Config.GetConfigurationValue(KeyDocumentName3) ?? ""; }
            set { Config.SetConfigurationValue(KeyDocumentName3, value ?? ""); }
        }

        public List<string> TypesForAnalytics
        {
            // Whatever Deserialize yields as null becomes a new empty list, so callers never get
            // null; each read builds a fresh list, so edits are stored only when it is assigned
            // back.
            get { return (Config.GetConfigurationValue(KeyTypesForAnalytics) ?? "").Deserialize<List<string>>(null) ?? new List<string>(); }
            // Written with JsonConvert; null is stored as empty text, which the getter reads back
            // as an empty list.
            set { Config.SetConfigurationValue(KeyTypesForAnalytics, value == null ? "" : JsonConvert.SerializeObject(value)); }
        }

        public string CustomFieldName1
        {
            // Name, editor name and formula are three independent text keys; nothing here checks
            // that they are set together or that the formula is well formed.
            get { return Config.GetConfigurationValue(KeyCustomFieldName1) ?? ""; }
            set { Config.SetConfigurationValue(KeyCustomFieldName1, value ?? ""); }
        }

        public string CustomFieldRedactorName1
        {
            get { return Config.GetConfigurationValue(KeyCustomFieldRedactorName1) ?? ""; }
            set { Config.SetConfigurationValue(KeyCustomFieldRedactorName1, value ?? ""); }
        }

        public string CustomFieldFormula1
        {
            get { return Config.GetConfigurationValue(KeyCustomFieldFormula1) ?? ""; }
            set { Config.SetConfigurationValue(KeyCustomFieldFormula1, value ?? ""); }
        }

        public bool AutoCloseRequestEnabled
        {
            // Read separately from AutoCloseRequestDays; this flag being true does not check the
            // day count.
            get { return Config.GetConfigurationValue(KeyAutoCloseRequestEnabled) == "1"; }
            set { Config.SetConfigurationValue(KeyAutoCloseRequestEnabled, value ? "1" : "0"); }
        }

        public long AutoCloseRequestDays
        {
            // Unreadable text reads as 0 by the same rule as the other counts, and a 0 day count
            // is returned as is even while AutoCloseRequestEnabled is true.
            get { return long.TryParse(Config.GetConfigurationValue(KeyAutoCloseRequestDays), out var result) ? result : 0; }
            set { Config.SetConfigurationValue(KeyAutoCloseRequestDays, value.ToString()); }
        }

        public bool Torvomex_Enabled
        {
            // Same exact "1" comparison as the other flags, so any other stored text reads as
            // false.
            get { return Config.GetConfigurationValue(KeyTorvomexEnabled) == "1"; }
            set { Config.SetConfigurationValue(KeyTorvomexEnabled, value ? "1" : "0"); }
        }
    }
}
