/*
 * Holds the integration module settings in public static string fields. Init fills them one key at
 * a time through Base.Config.InitConfigurationValue and copies part of them into the static
 * settings of service classes: LeadsSu, Ellaro, Cityads, Vbr, BankiRu, the SmartAnalytics, Roistat
 * and Mango configs, and the Wazzup24, Teletype and Umnico managers. Flags are kept as strings,
 * and a module counts as on only when its flag equals "1" exactly. Read-only properties derive
 * readiness checks, two parsed timestamps and the BaseDocs handler address from the fields. The
 * two setters change a field and then write it back under the key Init reads.
 */
using OBBELOR.Libs;
using System;
using System.Globalization;
using DRADELIN.Services.Roistat;
using DRADELIN.Services.SmartAnalytics;
using DRADELIN.Services.Mango;

namespace DRADELIN.Base.Integration
{
    /// <summary>
    /// Конфигурация модулей интеграции, загружаемая из настроек системы
    /// </summary>
    public class Config
    {
        #region Свойства

        #region Интеграция с сервисом Roistat.com

        /// <summary>
        /// Флаг того, использовать ли данный модуль
        /// </summary>
        public static String Modules_Roistat_Enabled = "";
        /// <summary>
        /// API ключ для получения информации о Roistat.com (токен)
        /// </summary>
        public static String Modules_Roistat_ApiToken = "";
        /// <summary>
        /// API ключ для получения информации о Roistat.com (ID пректа)
        /// </summary>
        public static String Modules_Roistat_ApiProjectId = "";
        /// <summary>
        /// Момент последнего опроса
        /// </summary>
        public static String Modules_Roistat_ApiLastCalledTime_Value = "";
        /// <summary>
        /// Флаг, обрабатывать и синхронизировать, информацию о клиентах при синхронизации данных в Roistat.com
        /// </summary>
        public static String Modules_Roistat_SyncClients = "";

        /// <summary>
        /// Конфигурация модуля IsOk
        /// </summary>
        public static bool ModuleRoistatIsOK
        {
            // Recomputed from the current fields on every access with no caching, so a field
            // reassigned after Init is reflected at once.
            get
            {
                // All three conditions must hold. With Enabled "1", token "t1" and project id ""
                // the result is false. With Enabled "true" it is also false, because only the
                // exact string "1" counts. Init copies the token and project id into the Roistat
                // service config under the same "1" test but never checks them for emptiness, so
                // this property is the stricter check.
                return Modules_Roistat_Enabled == "1" 
                    && !String.IsNullOrEmpty(Modules_Roistat_ApiToken) 
                    && !String.IsNullOrEmpty(Modules_Roistat_ApiProjectId);
            }
        }

        /// <summary>
        /// Момент последнего опроса API Roistat.com
        /// </summary>
        public static DateTime Modules_Roistat_ApiLastCalledTime
        {
            // Parses the stored text on every read and caches nothing, so a value written by
            // SetModules_Roistat_ApiLastCalledTime is visible on the next access.
            get
            {
                // Init passes this same moment, formatted with DefaultTimeMediumFormat, when it
                // loads the key, so the fallback and that loaded text describe one value.
                DateTime result = DateTime2.MinSystemDate;
                try
                {
                    // ParseExact requires the text to match Base.Config.DefaultTimeMediumFormat
                    // exactly under the invariant culture. Extra or missing parts, an empty string
                    // and null all throw, and the bare catch below accepts any exception type.
                    result = DateTime.ParseExact(Modules_Roistat_ApiLastCalledTime_Value, Base.Config.DefaultTimeMediumFormat, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    // Any parse failure yields the minimum date instead of an exception. Callers
                    // can only detect a bad or unset value by comparing the result with
                    // DateTime2.MinSystemDate.
                    result = DateTime2.MinSystemDate;
                }
                return result;
            }
        }

        /// <summary>
        /// Задаем значение времени последнего опроса API Roistat
        /// </summary>
        /// <param name="lastCalledTime">Время последнего опроса</param>
        public static void SetModules_Roistat_ApiLastCalledTime(DateTime lastCalledTime)
        {
            // The field is updated before the store write, so the getter already returns the new
            // moment. Any precision the format does not carry is lost when the text is parsed
            // back.
            Modules_Roistat_ApiLastCalledTime_Value = lastCalledTime.ToString(Base.Config.DefaultTimeMediumFormat);
            // The key here must stay identical to the one Init loads with
            // "Modules_Roistat_ApiLastCalledTime", otherwise the written moment would not be read
            // back by a later Init. The third argument is passed as null.
            Base.Config.SetConfigurationValue("Modules_Roistat_ApiLastCalledTime", Modules_Roistat_ApiLastCalledTime_Value, null);
        }

        #endregion
        #region Интеграция с сервисом Mango Calltracking

        /// <summary>
        /// Флаг того, использовать ли данный модуль
        /// </summary>
        public static String Modules_MangoCalltracking_Enabled = "";
        /// <summary>
        /// API ключ для получения информации о Mango (токен)
        /// </summary>
        public static String Modules_MangoCalltracking_Token = "";
        /// <summary>
        /// API ключ для получения информации о Mango (ID виджета)
        /// </summary>
        public static String Modules_MangoCalltracking_WidgetId = "";

        /// <summary>
        /// Конфигурация модуля IsOk
        /// </summary>
        public static bool ModuleMangoCallTrackingIsOK
        {
            // Evaluated from the current fields on each access.
            get
            {
                // Needs the flag "1" plus a non-empty token and widget id. With flag "1", token
                // "abc" and widget id "" the result is false. Init copies the token and widget id
                // into the Mango service config whenever the flag is "1", even if they are empty.
                return Modules_MangoCalltracking_Enabled == "1"
                    && !String.IsNullOrEmpty(Modules_MangoCalltracking_Token)
                    && !String.IsNullOrEmpty(Modules_MangoCalltracking_WidgetId);
            }
        }

        #endregion

        #region Интеграция с сервисом SmartAnalytics

        /// <summary>
        /// Флаг того, использовать ли данный модуль
        /// </summary>
        public static String Modules_SmartAnalytics_Enabled = "";
        /// <summary>
        /// Логин для входа
        /// </summary>
        public static String Modules_SmartAnalytics_Username = "";
        /// <summary>
        /// Пароль для входа
        /// </summary>
        public static String Modules_SmartAnalytics_Password = "";
        /// <summary>
        /// Флаг, обрабатывать и синхронизировать, информацию о клиентах при синхронизации данных в SmartAnalytics
        /// </summary>
        public static String Modules_SmartAnalytics_SyncClients = "";
        /// <summary>
        /// Воронка продаж
        /// </summary>
        public static String Modules_SmartAnalytics_Pipeline = "";
        /// <summary>
        /// Статусы в json
        /// </summary>
        public static String Modules_SmartAnalytics_StatusesJson = "";

        /// <summary>
        /// Конфигурация модуля IsOk
        /// </summary>
        public static bool ModuleSmartAnalyticsIsOK
        {
            // Evaluated from the current fields on each access, like the other readiness checks.
            get
            {
                // Only the flag, username and password are tested. Pipeline and StatusesJson may
                // be empty and the module still counts as ready, although Init copies all four
                // values into the SmartAnalytics service config when the flag is "1".
                return Modules_SmartAnalytics_Enabled == "1"
                    && !String.IsNullOrEmpty(Modules_SmartAnalytics_Username)
                    && !String.IsNullOrEmpty(Modules_SmartAnalytics_Password);
            }
        }

        #endregion

        #region Интеграция с сервисом YandexMetric
        /// <summary>
        /// Флаг того, использовать ли данный модуль
        /// </summary>
        public static String Modules_YandexMetric_Enabled = "";
        /// <summary>
        /// Флаг, обрабатывать и синхронизировать, информацию о клиентах при синхронизации данных в YandexMetric
        /// </summary>
        public static String Modules_YandexMetric_SyncClients = "";
        /// <summary>
        /// Номер яндекс счетчика
        /// </summary>
        public static String Modules_YandexMetric_CounterNumber = "";
        /// <summary>
        /// Токен доступа к апи яндекс метрика
        /// </summary>
        public static String Modules_YandexMetric_ApiKey = "";
        #endregion

        #region Интеграция с сервисом ellaro.ru
        /// <summary>
        /// Ключ от сервиса ellaro.ru
        /// </summary>
        public static String Ellaro_Key = "";
        /// <summary>
        /// Идентификатор филиала
        /// </summary>
        public static String Ellaro_Filial = "";
        /// <summary>
        ///  Идентификатор сервиса
        /// </summary>
        public static String Ellaro_Service = "";

        #endregion

        #region Интеграция с сервисом cityads.
        /// <summary>
        /// Секретный ключ для доступа к рекламному сервису cityads
        /// </summary>
        public static String Cityads_Secret = "";
        #endregion

        #region Интеграция с сервисом vbr.

        /// <summary>
        /// Client value for ws access VBR
        /// </summary>
        public static String Vbr_Client = "";

        #endregion

        #region Интеграция с сервисом banki.

        /// <summary>
        /// These four strings have no readiness flag. Init loads each from a key of the same name
        /// and assigns all four to the matching BankiRu static fields unconditionally, so BankiRu
        /// receives whatever each read left, including an empty string.
        /// </summary>
        public static String Modules_BankiRu_Approval = "";
        /// <summary>
        /// Paired with BankiRu.Reject by Init.
        /// </summary>
        public static String Modules_BankiRu_Reject = "";
        /// <summary>
        /// Paired with BankiRu.Success by Init.
        /// </summary>
        public static String Modules_BankiRu_Success = "";
        /// <summary>
        /// Paired with BankiRu.Request by Init.
        /// </summary>
        public static String Modules_BankiRu_Request = "";

        #endregion

        #region Интеграция с сервисом Origami

        /// <summary>
        /// Флаг того, использовать ли данный модуль
        /// </summary>
        public static String Origami_Enabled = "";

        /// <summary>
        /// Токен для доступа Origami
        /// </summary>
        public static String Origami_Token = "";
        #endregion

        #region Интеграция с сервисом WAZZAP24

        /// <summary>
        /// Флаг того, использовать ли данный модуль
        /// </summary>
        public static String Wazzap24_Enabled = "";

        /// <summary>
        /// Токен для доступа к сервису Wazzup24
        /// </summary>
        public static String Wazzap24_Key = "";

        /// <summary>
        /// Значение хука
        /// </summary>
        public static String Wazzap24_HookUrl = "";

        /// <summary>
        /// Значение версии Api
        /// </summary>
        public static String Wazzup24_ApiVersion = "";

        /// <summary>
        /// Включены ли отладочные сообщения для писем
        /// </summary>
        public static String Wazzup24_EnabledDebug = "";
        #endregion

        #region Интеграция с сервисом Teletype

        /// <summary>
        /// Флаг того, использовать ли данный модуль
        /// </summary>
        public static String Teletype_Enabled = "";

        /// <summary>
        /// Токен для доступа к сервису Teletype
        /// </summary>
        public static String Teletype_Key = "";

        /// <summary>
        /// Значение хука
        /// </summary>
        public static String Teletype_HookUrl = "";

        /// <summary>
        /// Включены ли отладочные сообщения для писем
        /// </summary>
        public static String Teletype_EnabledDebug = "";
        #endregion

        #region Интеграция с сервисом Umnico

        /// <summary>
        /// Флаг того, использовать ли данный модуль
        /// </summary>
        public static String Umnico_Enabled = "";

        /// <summary>
        /// Токен для доступа к сервису Umnico
        /// </summary>
        public static String Umnico_Token = "";

        /// <summary>
        /// Значение хука
        /// </summary>
        public static String Umnico_HookUrl = "";

        /// <summary>
        /// Включены ли отладочные сообщения для писем
        /// </summary>
        public static String Umnico_EnableDebug = "";
        #endregion
        /// <summary>
        /// Из возможных способов отправки сообщнений в ВАЦАП24 не доступно, переключаемся на SMS
        /// </summary>
        public static String Wazzap24_SendToSmsIfNotAviable = "";
        /// <summary>
        /// Автоматическое закрытиие открытых диалогов после 23ч.
        /// </summary>
        public static String Wazzap24_AutoCloseDialogsAfter23 = "";

        #region Интеграция с сервисом leads.su
        /// <summary>
        /// Ключ от сервиса leads.su
        /// </summary>
        public static String LeadsSu_Key = "";
        #endregion
        /// <summary>
        /// URL сервиса Like-money
        /// </summary>
        public static String LikeMoneyURL = "";

        #region Интеграция с сервисом Амо
        /// <summary>
        /// Ключ от сервиса Амо (сервис Amo)
        /// </summary>
        public static String Amo_Key = "";
        /// <summary>
        /// URL Сервиса Амо (сервис Amo)
        /// </summary>
        public static String Amo_Url = "";
        #endregion

        #region Интеграция с сервисом Check

        /// <summary>
        /// The Check settings are only loaded by Init and copied into no service class. The
        /// Enabled, ApiUrl and ApiKey keys are read with a lowercase "modules_" prefix, unlike the
        /// other Check keys.
        /// </summary>
        public static String Modules_Check_Enabled = "";
        /// <summary>
        /// Loaded from "modules_Check_ApiKey" with an empty string passed alongside.
        /// </summary>
        public static String Modules_Check_ApiKey = "";
        /// <summary>
        /// Loaded from "modules_Check_ApiUrl". Unlike most string settings here, it is passed with
        /// a non-empty address alongside.
        /// </summary>
        public static String Modules_Check_ApiUrl = "";

        /// <summary>
        /// Initialised to "0" here and also loaded with "0" alongside its key, so before Init runs
        /// this flag already reads as off instead of empty.
        /// </summary>
        public static String Modules_Check_Use_Gibdd3 = "0";

        /// <summary>
        /// The INS login and password are loaded from keys spelled exactly like the field names,
        /// each with an empty string alongside.
        /// </summary>
        public static String Modules_Check_INS_Login = "";
        public static String Modules_Check_INS_Password = "";

        /// <summary>
        /// The Avtoteka id and secret pair are loaded in the same way, from keys equal to the field
        /// names.
        /// </summary>
        public static String Modules_Check_Avtoteka_Id = "";
        public static String Modules_Check_Avtoteka_Secret = "";

        /// <summary>
        /// The AvtoRu id and secret pair, loaded from keys equal to the field names.
        /// </summary>
        public static String Modules_Check_AvtoRu_Id = "";
        public static String Modules_Check_AvtoRu_Secret = "";

        /// <summary>
        /// The SCORISTA login and password are loaded next to two SCORISTA flags that share the
        /// same key prefix.
        /// </summary>
        public static String Modules_Check_SCORISTA_Login = "";
        public static String Modules_Check_SCORISTA_Password = "";

        /// <summary>
        /// Both SCORISTA history flags start at "0" before Init and are loaded with "0" alongside
        /// their keys, so they read as off either way.
        /// </summary>
        public static String Modules_Check_SCORISTA_CheckHistoryWithDelo = "0";
        public static String Modules_Check_SCORISTA_CheckHistorySingleReport = "0";

        /// <summary>
        /// Loaded from the key of the same name with an empty string alongside; no flag guards it.
        /// </summary>
        public static String Modules_Check_XIMERA_Token = "";

        #endregion

        #region Интеграция с сервисом BackOfficeSystem

        /// <summary>
        /// Unlike the other modules, this on/off flag has no _Enabled suffix, and Init reads it
        /// from the key "Modules_BackOfficeSystem" with "0" alongside.
        /// </summary>
        public static String Modules_BackOfficeSystem = ""; /* Использовать или нет */
        public static String Modules_BackOfficeSystem_ApiToken = ""; /* API ключ для доступа */
        public static String Modules_BackOfficeSystem_ApiUrl = ""; /* URL адрес, хранящий сервисы */
        /// <summary>
        /// Loaded from "Modules_BackOfficeSystem_ApiClass" with an empty string alongside.
        /// </summary>
        public static String Modules_BackOfficeSystem_ApiClass = "";
        /// <summary>
        /// This and the two flags below are loaded with "0" alongside their keys, so they follow
        /// the same "1"-means-on convention as the other flags.
        /// </summary>
        public static String Modules_BackOfficeSystem_ClientsImport = ""; /* Импортировать клиентов из 1С */
        public static String Modules_BackOfficeSystem_DogovorExport = ""; /* Экспортировать договора в 1С */
        public static String Modules_BackOfficeSystem_CreateKassaNumbers = ""; /* Создавать номера квитанций самостоятельно */

        #endregion

        #region Интеграция с сервисом CallTouch

        /// <summary>
        /// Использовать ли сервис CallTouch
        /// </summary>
        public static String Modules_CallTouch_Enabled = "";
        /// <summary>
        /// Ключ доступа к API
        /// </summary>
        public static String Modules_CallTouch_ApiToken = "";
        /// <summary>
        /// Идентификатор сайта
        /// </summary>
        public static String Modules_CallTouch_SiteId = "";
        /// <summary>
        /// Дата обновления записей из CallTouch
        /// </summary>
        public static String Modules_CallTouch_LastUpdated = "";

        /// <summary>
        /// Дата обновления записей из CallTouch
        /// </summary>
        public static DateTime Modules_CallTouch_LastUpdatedDate
        {
            // Parses Modules_CallTouch_LastUpdated on each read. It uses the fixed pattern that
            // Set_Modules_CallTouch_LastUpdatedDate writes, which is also the shape of the text
            // Init passes alongside the key.
            get
            {
                DateTime result = DateTime2.MinSystemDate;
                try
                {
                    // The pattern has two-digit day and month and stops at minutes. A stored value
                    // with a single-digit day, or with seconds appended, fails to parse and falls
                    // to the catch.
                    result = DateTime.ParseExact(Modules_CallTouch_LastUpdated,"dd.MM.yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    // Any failure, including the empty field before Init, returns
                    // DateTime2.MinSystemDate.
                    result = DateTime2.MinSystemDate;
                }
                return result;
            }
        }

        /// <summary>
        /// Устанавливаем дату обновления записей из CallTouch
        /// </summary>
        /// <param name="date">Дата</param>
        public static void Set_Modules_CallTouch_LastUpdatedDate(DateTime date)
        {
            // Formatting stops at minutes, so seconds and fractions are dropped. Two updates
            // within the same minute store identical text, and the getter returns the moment
            // truncated to the minute.
            Modules_CallTouch_LastUpdated = date.ToString("dd.MM.yyyy HH:mm");
            // This key starts with a lowercase "modules_", matching the key Init reads for this
            // value. Changing either spelling alone would break the round trip.
            Base.Config.SetConfigurationValue("modules_CallTouch_LastUpdated", Modules_CallTouch_LastUpdated, null);
        }

        #endregion

        /// <summary>
        /// URI ARP
        /// </summary>
        public static string Modules_ARPModelsUrl = "";

        /// <summary>
        /// Конфигурация BaseDocs
        /// </summary>
        public static string Modules_BaseDocs_Enabled = "";
        /// <summary>
        /// УРЛ-адрес сервиса BaseDocs
        /// </summary>
        public static string Modules_BaseDocs_ServiceUrl = "";
        /// <summary>
        /// Токен доступа к API BaseDocs
        /// </summary>
        public static string Modules_BaseDocs_ApiToken = "";

        /// <summary>
        /// Адрес обработчиков BaseDocs
        /// </summary>
        public static string Modules_BaseDocs_ApiUrl
        {
            // Built from Modules_BaseDocs_ServiceUrl on every read, so it follows later changes to
            // that field.
            get
            {
                string url = Modules_BaseDocs_ServiceUrl;
                // Adds a slash only when the base lacks one. A base "X/admin" becomes
                // "X/admin/handlers/", and "X/admin/" gives the same result. A base ending in two
                // slashes keeps both. The field must not be null, because EndsWith is called on
                // it.
                if (!url.EndsWith("/"))
                {
                    url += "/";
                }
                // The result always ends with "handlers/", so a handler name appended to it needs
                // no leading slash.
                url += "handlers/";
                return url;
            }
        }

        #endregion

        /// <summary>
        /// Инициалиазация конфигурации
        /// </summary>
        /// <returns>true, если все значения загружены без ошибок</returns>
        public static bool Init(out string error)
        {
            // Becomes true only if the accumulated error text is empty after every read.
            bool is_ok = false;
            // As an out parameter, error must be assigned before any path returns. Each failed
            // read appends its message plus CRLF to it.
            error = "";
            // Reused by every InitConfigurationValue call and overwritten each time, so it only
            // ever holds the message of the latest read.
            string error_config = "";

            #region LLConfig
            #region Интеграция с сервисом Амо
            // Every read follows one pattern: the key, the target field, a string passed
            // alongside, and an out message. A false return appends the message and loading
            // carries on, so one bad key does not stop the remaining keys and all failures are
            // reported together.
            if (!Base.Config.InitConfigurationValue("Modules_Amo_Key", out Amo_Key, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_Amo_Url", out Amo_Url, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            #endregion

            #region Интеграция с сервисом leads.su
            // The leads.su key is read with an empty string alongside.
            if (!Base.Config.InitConfigurationValue("Modules_LeadsSu_Key", out LeadsSu_Key, "", out error_config))
            {                
                error += error_config + "\r\n";
            }
            // Assigned whether or not the read succeeded, so LeadsSu.ApiKey receives whatever the
            // out argument left in LeadsSu_Key.
            LeadsSu.ApiKey = LeadsSu_Key;
            #endregion

            #region Интеграция с сервисом Like-money
            // Stored only in LikeMoneyURL; no service class receives it here.
            if (!Base.Config.InitConfigurationValue("Modules_LikeMoneyURL", out LikeMoneyURL, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            #endregion

            #region Интеграция с сервисом ellaro.ru
            // The three Ellaro values are read before Ellaro.ApiKey is assigned below. The filial
            // and service ids stay in this class only.
            if (!Base.Config.InitConfigurationValue("Modules_Ellaro_Key", out Ellaro_Key, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_Ellaro_Filial", out Ellaro_Filial, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_Ellaro_Service", out Ellaro_Service, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            // Ellaro.SetRequestState returns without doing anything while this key is empty,
            // so an unset key turns that reporting off.
            Ellaro.ApiKey = Ellaro_Key;
            #endregion

            #region Интеграция с сервисом cityads.
            // Cityads.Secret is assigned right after this read, regardless of its result.
            if (!Base.Config.InitConfigurationValue("Modules_Cityads_Secret", out Cityads_Secret, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            Cityads.Secret = Cityads_Secret;
            #endregion

            #region Интеграция с сервисом vbr.
            // Vbr.Client is likewise assigned unconditionally after the read.
            if (!Base.Config.InitConfigurationValue("Modules_Vbr_Client", out Vbr_Client, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            Vbr.Client = Vbr_Client;
            #endregion

            #region Интеграция с сервисом banki.

            // The four BankiRu reads run first; the copies into BankiRu follow after all of them.
            if (!Base.Config.InitConfigurationValue("Modules_BankiRu_Approval", out Modules_BankiRu_Approval, "", out error_config)) 
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_BankiRu_Reject", out Modules_BankiRu_Reject, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_BankiRu_Request", out Modules_BankiRu_Request, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_BankiRu_Success", out Modules_BankiRu_Success, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            // Runs after all four reads, so each BankiRu field receives its loaded value even when
            // a sibling read failed.
            BankiRu.Approval = Modules_BankiRu_Approval;
            BankiRu.Reject = Modules_BankiRu_Reject;
            BankiRu.Request = Modules_BankiRu_Request;
            BankiRu.Success = Modules_BankiRu_Success;
            #endregion
            #endregion

            #region Интеграция с Origami
            // The Origami flag and token are only stored in fields; no service is initialised from
            // them here.
            if (!Base.Config.InitConfigurationValue("Modules_Origami_Enabled", out Origami_Enabled, "0", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_Origami_Token", out Origami_Token, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            #endregion

            #region Интеграция с сервисом Roistat.com
            // Only the Roistat flag and SyncClients are read here. The token and project id are
            // read later, and the Roistat service config is filled further down, once all of them
            // are loaded.
            if (!Base.Config.InitConfigurationValue("Modules_Roistat_Enabled", out Modules_Roistat_Enabled, "0", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_Roistat_SyncClients", out Modules_Roistat_SyncClients, "0", out error_config))
            {
                error += error_config + "\r\n";
            }
            #endregion

            #region Интеграция с сервисом Mango Calltracking
            // The Mango values are read here, but they are copied into the Mango service config
            // only after the Roistat copy further down.
            if (!Base.Config.InitConfigurationValue("Modules_MangoCalltracking_Enabled", out Modules_MangoCalltracking_Enabled, "0", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_MangoCalltracking_Token", out Modules_MangoCalltracking_Token, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_MangoCalltracking_WidgetId", out Modules_MangoCalltracking_WidgetId, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            #endregion

            #region Интеграция с сервисом SmartAnalytics
            // Six SmartAnalytics keys are read; SyncClients stays in this class and is not copied
            // below.
            if (!Base.Config.InitConfigurationValue("Modules_SmartAnalytics_Enabled", out Modules_SmartAnalytics_Enabled, "0", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_SmartAnalytics_Username", out Modules_SmartAnalytics_Username, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_SmartAnalytics_Password", out Modules_SmartAnalytics_Password, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_SmartAnalytics_SyncClients", out Modules_SmartAnalytics_SyncClients, "0", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_SmartAnalytics_Pipeline", out Modules_SmartAnalytics_Pipeline, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_SmartAnalytics_StatusesJson", out Modules_SmartAnalytics_StatusesJson, "", out error_config))
            {
                error += error_config + "\r\n";
            }

            // Copies happen only when the flag is "1". With any other value the SmartAnalytics
            // config keeps whatever it held before, so switching the flag off and calling Init
            // again in the same process does not clear values copied earlier.
            if (Modules_SmartAnalytics_Enabled == "1")
            {
                DRADELIN.Services.SmartAnalytics.Config.Username = Modules_SmartAnalytics_Username;
                DRADELIN.Services.SmartAnalytics.Config.Password = Modules_SmartAnalytics_Password;
                DRADELIN.Services.SmartAnalytics.Config.Pipeline = Modules_SmartAnalytics_Pipeline;
                DRADELIN.Services.SmartAnalytics.Config.StatusesJSON = Modules_SmartAnalytics_StatusesJson;
            }
            #endregion

            #region Интеграция с сервисом YandexMetric
            // The YandexMetric values are only stored in fields; no service receives them here.
            if (!Base.Config.InitConfigurationValue("Modules_YandexMetric_Enabled", out Modules_YandexMetric_Enabled, "0", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_YandexMetric_SyncClients", out Modules_YandexMetric_SyncClients, "0", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_YandexMetric_CounterNumber", out Modules_YandexMetric_CounterNumber, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_YandexMetric_ApiKey", out Modules_YandexMetric_ApiKey, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            #endregion

            // These reads sit outside the Roistat region but still before the copy into the
            // Roistat service config. Moving that copy above them would hand it the initial empty
            // strings.
            if (!Base.Config.InitConfigurationValue("Modules_Roistat_ApiToken", out Modules_Roistat_ApiToken, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_Roistat_ApiProjectId", out Modules_Roistat_ApiProjectId, "", out error_config))
            {
                error += error_config + "\r\n";
            }

            #region Интеграция с сервисом WAZZAP24
            // The keys mix the spellings "Wazzap24_" and "Wazzup24_". Each key must stay exactly
            // as written to address the same setting.
            if (!Base.Config.InitConfigurationValue("Wazzap24_Enabled", out Wazzap24_Enabled, "0", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Wazzap24_Key", out Wazzap24_Key, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            // These two settings are declared outside the Wazzup region but loaded here, each with
            // an empty string alongside rather than "0".
            if (!Base.Config.InitConfigurationValue("Wazzap24_SendToSmsIfNotAviable", out Wazzap24_SendToSmsIfNotAviable, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Wazzap24_AutoCloseDialogsAfter23", out Wazzap24_AutoCloseDialogsAfter23, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            // The only value in this method passed with "2" alongside, rather than "0" or an empty
            // string.
            if (!Base.Config.InitConfigurationValue("Wazzup24_ApiVersion", out Wazzup24_ApiVersion, "2", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Wazzup24_EnabledDebug", out Wazzup24_EnabledDebug, "0", out error_config))
            {
                error += error_config + "\r\n";
            }

            // The hook URL is loaded here but not passed to the manager; it stays in
            // Wazzap24_HookUrl.
            if (!Base.Config.InitConfigurationValue("Wazzap24_HookUrl", out Wazzap24_HookUrl, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            // Wazzup24.Manager.Init runs only when the flag is "1" and receives just the key. It
            // is called even when the key is empty.
            if (Wazzap24_Enabled == "1")
            {
                Wazzup24.Manager.Init(Wazzap24_Key);
            }

            #endregion

            #region Интеграция с сервисом Teletype
            // The Teletype reads follow the same shape as the Wazzup ones: flag, key, hook and
            // debug flag.
            if (!Base.Config.InitConfigurationValue("Teletype_Enabled", out Teletype_Enabled, "0", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Teletype_Key", out Teletype_Key, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Teletype_HookUrl", out Teletype_HookUrl, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Teletype_EnabledDebug", out Teletype_EnabledDebug, "0", out error_config))
            {
                error += error_config + "\r\n";
            }
            // Teletype.Manager.Init receives only the key, and only when the flag is "1". The hook
            // URL and debug flag remain in this class's fields.
            if (Teletype_Enabled == "1")
            {
                Teletype.Manager.Init(Teletype_Key);
            }
            #endregion

            #region Интеграция с сервисом Umnico

            // The Umnico debug key is spelled "Umnico_EnableDebug", without the trailing "d" used
            // by the Wazzup and Teletype debug keys.
            if (!Base.Config.InitConfigurationValue("Umnico_Enabled", out Umnico_Enabled, "0", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Umnico_Token", out Umnico_Token, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Umnico_EnableDebug", out Umnico_EnableDebug, "0", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Umnico_HookUrl", out Umnico_HookUrl, "", out error_config))
            {
                error += error_config + "\r\n";
            }

            // Umnico.Manager.Init receives only the token when the flag is "1", including an empty
            // token.
            if (Umnico_Enabled == "1")
            {
                Umnico.Manager.Init(Umnico_Token);
            }
            #endregion

            // Loaded with DateTime2.MinSystemDate formatted by DefaultTimeMediumFormat alongside,
            // the same moment the Modules_Roistat_ApiLastCalledTime getter returns when parsing
            // fails.
            if (!Base.Config.InitConfigurationValue("Modules_Roistat_ApiLastCalledTime", out Modules_Roistat_ApiLastCalledTime_Value, DateTime2.MinSystemDate.ToString(Base.Config.DefaultTimeMediumFormat), out error_config))
            {
                error += error_config + "\r\n";
            }

            // Placed after every Roistat read, so the service config gets loaded values.
            // ModuleRoistatIsOK additionally requires them to be non-empty, which this copy does
            // not check.
            if (Modules_Roistat_Enabled == "1")
            {
                DRADELIN.Services.Roistat.Config.ApiToken = Modules_Roistat_ApiToken;
                DRADELIN.Services.Roistat.Config.ApiProjectId = Modules_Roistat_ApiProjectId;
            }

            // Also placed after the Mango reads above. A flag other than "1" leaves the Mango
            // config as it was.
            if (Modules_MangoCalltracking_Enabled == "1")
            {
                DRADELIN.Services.Mango.Config.Token = Modules_MangoCalltracking_Token;
                DRADELIN.Services.Mango.Config.WidgetId = Modules_MangoCalltracking_WidgetId;
            }

            #region Интеграция с сервисом BackOfficeSystem

            // The BackOfficeSystem values are only stored in fields; no service class is set from
            // them here.
            if (!Base.Config.InitConfigurationValue("Modules_BackOfficeSystem", out Modules_BackOfficeSystem, "0", out error_config))
            { /* Использовать или нет */
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_BackOfficeSystem_ApiToken", out Modules_BackOfficeSystem_ApiToken, "", out error_config))
            { /* API ключ для доступа */
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_BackOfficeSystem_ApiUrl", out Modules_BackOfficeSystem_ApiUrl, "", out error_config))
            { /* URL адрес, хранящий сервисы */
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_BackOfficeSystem_ApiClass", out Modules_BackOfficeSystem_ApiClass, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_BackOfficeSystem_ClientsImport", out Modules_BackOfficeSystem_ClientsImport, "0", out error_config))
            { /* Импортировать клиентов из 1С */
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_BackOfficeSystem_DogovorExport", out Modules_BackOfficeSystem_DogovorExport, "0", out error_config))
            { /* Экспортировать договора в 1С*/
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_BackOfficeSystem_CreateKassaNumbers", out Modules_BackOfficeSystem_CreateKassaNumbers, "0", out error_config))
            { /* Создавать номера квитанций самостоятельно */
                error += error_config + "\r\n";
            }

            #endregion

            #region Интеграция с сервисом Check

            // These three keys use a lowercase "modules_" prefix, unlike the other Check keys
            // loaded below.
            if (!Base.Config.InitConfigurationValue("modules_Check_Enabled", out Modules_Check_Enabled, "0", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("modules_Check_ApiUrl", out Modules_Check_ApiUrl, "http://totalreport.ru/admin/", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("modules_Check_ApiKey", out Modules_Check_ApiKey, "", out error_config))
            {
                error += error_config + "\r\n";
            }

            // Passed with "0" alongside, matching the field initialiser.
            if (!Base.Config.InitConfigurationValue("Modules_Check_Use_Gibdd3", out Modules_Check_Use_Gibdd3, "0", out error_config))
            {
                error += error_config + "\r\n";
            }

            if (!Base.Config.InitConfigurationValue("Modules_Check_INS_Login", out Modules_Check_INS_Login, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_Check_INS_Password", out Modules_Check_INS_Password, "", out error_config))
            {
                error += error_config + "\r\n";
            }

            if (!Base.Config.InitConfigurationValue("Modules_Check_Avtoteka_Id", out Modules_Check_Avtoteka_Id, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_Check_Avtoteka_Secret", out Modules_Check_Avtoteka_Secret, "", out error_config))
            {
                error += error_config + "\r\n";
            }

            if (!Base.Config.InitConfigurationValue("Modules_Check_AvtoRu_Id", out Modules_Check_AvtoRu_Id, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_Check_AvtoRu_Secret", out Modules_Check_AvtoRu_Secret, "", out error_config))
            {
                error += error_config + "\r\n";
            }

            // The SCORISTA credentials and flags are loaded as four consecutive reads.
            if (!Base.Config.InitConfigurationValue("Modules_Check_SCORISTA_Login", out Modules_Check_SCORISTA_Login, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_Check_SCORISTA_Password", out Modules_Check_SCORISTA_Password, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_Check_SCORISTA_CheckHistoryWithDelo", out Modules_Check_SCORISTA_CheckHistoryWithDelo, "0", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_Check_SCORISTA_CheckHistorySingleReport", out Modules_Check_SCORISTA_CheckHistorySingleReport, "0", out error_config))
            {
                error += error_config + "\r\n";
            }

            if (!Base.Config.InitConfigurationValue("Modules_Check_XIMERA_Token", out Modules_Check_XIMERA_Token, "", out error_config))
            {
                error += error_config + "\r\n";
            }

            #endregion

            #region Интеграция с сервисом CallTouch

            // The CallTouch keys all use a lowercase "modules_" prefix, which
            // Set_Modules_CallTouch_LastUpdatedDate also uses when writing.
            if (!Base.Config.InitConfigurationValue("modules_CallTouch_Enabled", out Modules_CallTouch_Enabled, "0", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("modules_CallTouch_ApiToken", out Modules_CallTouch_ApiToken, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("modules_CallTouch_SiteId", out Modules_CallTouch_SiteId, "", out error_config))
            {
                error += error_config + "\r\n";
            }
            // The text passed alongside has the two-digit dd.MM.yyyy HH:mm shape that
            // Modules_CallTouch_LastUpdatedDate parses, so it parses without falling to the catch.
            if (!Base.Config.InitConfigurationValue("modules_CallTouch_LastUpdated", out Modules_CallTouch_LastUpdated, "01.01.1900 00:00", out error_config))
            {
                error += error_config + "\r\n";
            }

            #endregion

            // Passed with a fixed address alongside; stored only in Modules_ARPModelsUrl.
            if (!Base.Config.InitConfigurationValue("Modules_ARPModelsUrl", out Modules_ARPModelsUrl, "http://models.example/get.ashx", out error_config))
            {
                error += error_config + "\r\n";
            }
            #region Интеграция с сервисом BaseDocs

            // Modules_BaseDocs_ApiUrl is derived from the service URL read just below.
            if (!Base.Config.InitConfigurationValue("Modules_BaseDocs_Enabled", out Modules_BaseDocs_Enabled, "0", out error_config))
            {
                error += error_config + "\r\n";
            }
            // Modules_BaseDocs_ApiUrl appends "handlers/" to whatever this read yields.
            if (!Base.Config.InitConfigurationValue("Modules_BaseDocs_ServiceUrl", out Modules_BaseDocs_ServiceUrl, "http://basedocs.ru/admin/", out error_config))
            {
                error += error_config + "\r\n";
            }
            if (!Base.Config.InitConfigurationValue("Modules_BaseDocs_ApiToken", out Modules_BaseDocs_ApiToken, Guid.Empty.ToString(), out error_config))
            {
                error += error_config + "\r\n";
            }
            #endregion

            // Success means no read reported failure. A failed read with an empty message still
            // leaves "\r\n" in error, which is non-empty, so the method returns false. Values
            // already copied into service classes stay copied either way.
            if (String.IsNullOrEmpty(error))
            {
                is_ok = true;
            }

            // Init itself raises nothing for a failed read; only the returned flag and the error
            // text report it.
            return is_ok;
        }
    }
}
