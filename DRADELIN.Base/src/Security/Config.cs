/*
 * Loads security and behaviour switches from the configuration store into static string fields,
 * makes sure the approval status dictionary exists, and builds the in-memory list of system
 * approval statuses from it. Init reads every value even after a failure and gathers all their
 * messages. It then creates or updates the dictionary in a transaction, and rebuilds
 * SystemSecurityStatements only when nothing has failed so far. Each system status dictionary
 * value gets a LeftBorder from 1 to 4. ChangeSecurityState stores that number as the aggregated
 * status code, and Utils maps it to a field group state.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Exceptions;

namespace DRADELIN.Base.Security
{
    public class Config
    {
        /// <summary>
        /// Settings are kept as raw strings; Init gives most of the on/off switches a default of
        /// "0".
        /// </summary>
        public static string HidePhoneInRequests = "";

        public static string ClientsHideContacts = "";

        public static string SettingsAccessWithPassword = "";
        public static string OptimizeListQuery = "";
        public static string EnablePerfomanceLog = "";
        public static string EnableAPILog = "";

        /// <summary>
        /// Code of the approval status dictionary, shared by Init, ChangeSecurityState and Utils.
        /// </summary>
        public const string SecurityStatementDictCode = "user_dicts_security_statement";

        public static string EnableLockScreen = "";
        public static string LockScreenMinutes = "";
        public static string EnableAutoCloseProgram = "";

        public static string EnableLogginOpenBaseObjects = "";

        public static string AutoOpenOperationExchangeAfterFilialLogin = "";
        public static string ManualSetFilial = "";

        public static string DontChangeContractNumber = "";

        public static string ReCheckContractNumberBeforeCreate = "";

        public static string AutoCloseProgramMinutes = "";

        /// <summary>
        /// Comma-separated list of the four result texts that Utils recognizes for security-result
        /// fields.
        /// </summary>
        public static string SecurityAviableResultString = "В процессе проверки,Одобрено,Отклонено,Запрос дополнительных данных";

        public const string SecurityFieldType = "security-result";
        public const string SecurityStatementFieldType = "security-statement-result";
        /// <summary>
        /// Also used as the title of the "cancel" value created in the status dictionary.
        /// </summary>
        public const string SecurityCancelationFieldValue = "Отклонено";
        public static string AutoClearDocumentsFolder = "";

        public static string DontSyncCommentsWithObjects = "";
        public static string LoggingFinishNotification = "";


        public static string ExecuteUpdateRequestOnServer = "";
        public static string ExecuteAddRequestOnServer = "";
        public static string ExecuteAddClientOnServer = "";
        public static string ExecuteAddPayOnServer = "";
        public static string EventTapeOnServer = "";
        public static string ExecuteAddContractOnServer = "";
        public static string MetricsOnServer = "";

        /// <summary>
        /// Raw JSON text read from the AvailableTokens setting, with an empty default.
        /// </summary>
        public static string AvailableTokensValue = "";

        /// <summary>
        /// Deserialized from AvailableTokensValue on every read, so each call returns a new list
        /// and changes made to it are not kept.
        /// </summary>
        public static List<AvailableToken> AvailableTokens
        {
            get
            {
                return JsonConvert.DeserializeObject<List<AvailableToken>>(AvailableTokensValue, Base.Config.JsonDateFormatSettings);
            }
        }

        /// <summary>
        /// A successful Init rebuilds this list: an Undefined entry first, then whichever of the
        /// inprogress, cancel, needinfo and success values exist in the dictionary, in that order.
        /// </summary>
        public static List<SecurityStatementDTO> SystemSecurityStatements = new List<SecurityStatementDTO>();

        /// <summary>
        /// Returns true only when every setting read and the dictionary setup succeed. Otherwise
        /// error holds the collected messages prefixed with "Безопасность:", and
        /// SystemSecurityStatements keeps its previous content.
        /// </summary>
        public static bool Init(out string error)
        {
            var result = false;
            error = "";
            string getValueError = "";
            // A failed read does not stop the method. Its message and a line break are appended to
            // error, and the next setting is read, so failures A and B leave error as A, line
            // break, B, line break.
            if (!DRADELIN.Base.Config.InitConfigurationValue("settingsAccessWithPassword", out SettingsAccessWithPassword, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("EnablePerfomanceLog", out EnablePerfomanceLog, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("EnableAPILog", out EnableAPILog, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("OptimizeListQuery", out OptimizeListQuery, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("enableLockScreen", out EnableLockScreen, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }
            // A minutes setting, so its default is "10" rather than the "0" used by the on/off
            // switches.
            if (!DRADELIN.Base.Config.InitConfigurationValue("lockScreenMinutes", out LockScreenMinutes, "10", out getValueError))
            {
                error += getValueError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("EnableAutoCloseProgram", out EnableAutoCloseProgram, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }
            // A minutes setting with a default of "20".
            if (!DRADELIN.Base.Config.InitConfigurationValue("AutoCloseProgramMinutes", out AutoCloseProgramMinutes, "20", out getValueError))
            {
                error += getValueError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("EnableLogginOpenBaseObjects", out EnableLogginOpenBaseObjects, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("AutoOpenOperationExchangeAfterFilialLogin", out AutoOpenOperationExchangeAfterFilialLogin, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("ManualSetFilial", out ManualSetFilial, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("DontChangeContractNumber", out DontChangeContractNumber, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("ReCheckContractNumberBeforeCreate", out ReCheckContractNumberBeforeCreate, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("autoClearDocumentsFolder", out AutoClearDocumentsFolder, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("DontSyncCommentsWithObjects", out DontSyncCommentsWithObjects, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("LoggingFinishNotification", out LoggingFinishNotification, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("ExecuteUpdateRequestOnServer", out ExecuteUpdateRequestOnServer, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("ExecuteAddRequestOnServer", out ExecuteAddRequestOnServer, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("ExecuteAddClientOnServer", out ExecuteAddClientOnServer, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("ExecuteAddPayOnServer", out ExecuteAddPayOnServer, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("EventTapeOnServer", out EventTapeOnServer, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("ExecuteAddContractOnServer", out ExecuteAddContractOnServer, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }
            if (!DRADELIN.Base.Config.InitConfigurationValue("MetricsOnServer", out MetricsOnServer, "0", out getValueError))
            {
                error += getValueError + "\r\n";
            }

            if (!DRADELIN.Base.Config.InitConfigurationValue("AvailableTokens", out AvailableTokensValue, "", out getValueError))
            {
                error += getValueError + "\r\n";
            }

            Exception ex = null;
            // The dictionary setup runs in its own transaction. Any exception is caught, and error
            // is set to its message.
            if (!ExceptionsEater.TryCallDefault(() => {
                Common.Transactions.TransactionHelper.InTransaction((t) =>
                {
                    InitSecurityStatementDictionary(t);
                },null);
            },out ex))
            {
                error = ex.Message;
            }

            // The status list is rebuilt only after all earlier steps succeeded.
            if (string.IsNullOrEmpty(error))
            {
                SystemSecurityStatements = new List<SecurityStatementDTO>();
                // Fallback entry with an empty code; it is always first in the rebuilt list.
                SystemSecurityStatements.Add(new SecurityStatementDTO
                {
                    Title = "Неизвестно",
                    Code = "",
                    State = SecurityStatementStates.Undefined,
                });
                DRADELIN.Base.Dictionaries.DictValue statusValue = null;
                // Each system status is looked up by its fixed code. A code missing from the
                // dictionary is left out of the list instead of making Init fail.
                statusValue = Dictionaries.Config.GetValue(SecurityStatementDictCode, "inprogress", true);
                if (statusValue != null)
                {
                    SystemSecurityStatements.Add(new SecurityStatementDTO
                    {
                        Title = statusValue.Title,
                        Code = statusValue.Code,
                        State = SecurityStatementStates.InProgress,
                    });
                }
                statusValue = Dictionaries.Config.GetValue(SecurityStatementDictCode, "cancel", true);
                if (statusValue != null)
                {
                    SystemSecurityStatements.Add(new SecurityStatementDTO
                    {
                        Title = statusValue.Title,
                        Code = statusValue.Code,
                        State = SecurityStatementStates.Cancel,
                    });
                }
                statusValue = Dictionaries.Config.GetValue(SecurityStatementDictCode, "needinfo", true);
                if (statusValue != null)
                {
                    SystemSecurityStatements.Add(new SecurityStatementDTO
                    {
                        Title = statusValue.Title,
                        Code = statusValue.Code,
                        State = SecurityStatementStates.Needinfo,
                    });
                }
                statusValue = Dictionaries.Config.GetValue(SecurityStatementDictCode, "success", true);
                if (statusValue != null)
                {
                    SystemSecurityStatements.Add(new SecurityStatementDTO
                    {
                        Title = statusValue.Title,
                        Code = statusValue.Code,
                        State = SecurityStatementStates.Success,
                    });
                }
            }

            if (string.IsNullOrEmpty(error))
            {
                result = true;
            }

            // The prefix marks the returned message as coming from the security settings.
            if (!string.IsNullOrEmpty(error))
            {
                error = "Безопасность:" + error;
            }
            return result;
        }

        /// <summary>
        /// Creates the status dictionary if needed and adds the four system values by code. It then
        /// sets LeftBorder to 1 for inprogress, 2 for cancel, 3 for needinfo and 4 for success,
        /// saving each value. A failed save throws, and Init turns that into its error text. These
        /// numbers must stay in line with the LeftBorder switch in Utils and with the code stored
        /// by ChangeSecurityState.
        /// </summary>
        static void InitSecurityStatementDictionary(System.Data.IDbTransaction tran)
        {
            DRADELIN.Base.Dictionaries.DictValue val = null;
            Dictionaries.DictInfo InfoDict = Dictionaries.Config.AddDictIfNotExist("Статусы одобрения", SecurityStatementDictCode, true, true, tran);
            val = InfoDict.AddValueIfNotExists("В процессе", "inprogress", 1, "", tran, true);
            // A null result skips the LeftBorder update for that value.
            if (val != null)
            {
                val.LeftBorder = 1;
                if (!val.Update(tran))
                {
                    throw new Exception("ошибка обновления inprogress");
                }
            }
            val = InfoDict.AddValueIfNotExists(Security.Config.SecurityCancelationFieldValue, "cancel", 2, "", tran, true);
            if (val != null)
            {
                val.LeftBorder = 2;
                if (!val.Update(tran))
                {
                    throw new Exception("ошибка обновления cancel");
                }
            }
            val = InfoDict.AddValueIfNotExists("Запрос данных", "needinfo", 3, "", tran, true);
            if (val != null)
            {
                val.LeftBorder = 3;
                if (!val.Update(tran))
                {
                    throw new Exception("ошибка обновления needinfo");
                }
            }
            val = InfoDict.AddValueIfNotExists("Одобрено", "success", 3, "", tran, true);
            if (val != null)
            {
                val.LeftBorder = 4;
                if (!val.Update(tran))
                {
                    throw new Exception("ошибка обновления success");
                }
            }
        }
    }
}

namespace DRADELIN.Base.Security
{
    /// <summary>
    /// One system approval status; ToString returns the title, so a list of these displays titles
    /// directly.
    /// </summary>
    public class SecurityStatementDTO
    {
        public string Code { get; set; } = "";
        public string Title { get; set; } = "";
        public SecurityStatementStates State { get; set; }
        public override string ToString()
        {
            return Title;
        }
    }
}
