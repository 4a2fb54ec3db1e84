/*
 * Keeps the observer module's settings in static fields and builds the list of GPS provider
 * clients. Init has to run before GetProviderByKey. It recreates the provider list and makes sure
 * a group with alias provider_cfgs exists in table 17. It then creates one client for each stored
 * provider config with a recognised name, and finally loads the string settings through
 * DRADELIN.Base.Config.InitConfigurationValue with defaults. A failure returns false with a
 * message instead of throwing.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Services;
using DRADELIN.Base.Utils;
using DRADELIN.Logging;
using DRADELIN.Spec;
using Tortalor.KORM;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.UserLogs;

namespace DRADELIN.Base.Observers
{
    /// <summary>
    /// Класс для работы с настройками модуля контроля и диспетчеризации объектов
    /// </summary>
    public class Config
    {
        #region Config values

        /// <summary>
		/// Проверять дубликаты маяков
		/// </summary>
        public static string CheckObserverIdentity = "";
        /// <summary>
		/// Токен DADATA
		/// </summary>
        public static string DadataToken = "";
        /// <summary>
		/// Секрет DADATA
		/// </summary>
        public static string DadataSecret = "";
        /// <summary>
        /// Провайдеры, из которых буду получены все значения
        /// </summary>
        public static List<IObserverProvider> CurrentProviderConfigs { get; private set; } = null;
        /// <summary>
		/// Отправлять автоматическую остановку в случае выезда за пределы территории
		/// </summary>
        public static string AutoStopEngineOutOfZone = "";
        /// <summary>
		/// Отправлять автоматическую остановку в случае отрицательного баланса
		/// </summary>
        public static string AutoStopEngineWithNegativeBalance = "";
        /// <summary>
		/// Отправлять автоматическую остановку в зависимости от баланса
		/// </summary>
        public static string AutoStopEngineFromBalance = "";

        /// <summary>
        /// Использовать склад для прихода и расхода маяков
        /// </summary>
        public static string CheckUseIntegrationWithWarehouse = "";

        /// <summary>
        /// Склад, на котором хранятся маяки
        /// </summary>
        public static string WarehouseId = "0";

        #endregion
        /// <summary>
        /// Группа с настройками провайдеров
        /// </summary>
        private const string GROUP_ALIAS = "provider_cfgs";
        /// <summary>
        /// Cache for the group; null means not yet loaded or not found, so the getter queries again
        /// on the next read.
        /// </summary>
        private static Group _ProviderCfgGroup = null;
        public static Group ProviderCfgGroup
        {
	        get
	        {
		        if (null == _ProviderCfgGroup)
		        {
                    // Looks up the group by alias in table 17 in the configured default language;
                    // assigning through the setter fills the cache, and a null result leaves it
                    // empty so the next read retries the query.
                    ProviderCfgGroup = new Query(BaseInfo.ConfigSettings.DefaultLanguage, 17).Condition(DbItemField.Alias, GROUP_ALIAS).QueryGroup();
                }
		        return _ProviderCfgGroup;
            }
	        set { _ProviderCfgGroup = value; }
        }
        /// <summary>
        /// Инициализация конфигурационного модуля
        /// </summary>
        public static bool Init(out string exception)
        {
            // Cleared first so that a successful run reports an empty message.
            exception = "";
            // A fresh list replaces any providers from an earlier Init call, so calling Init again
            // rebuilds the list instead of appending to it.
            CurrentProviderConfigs = new List<IObserverProvider>();
            Exception inErr = null;
            // Exceptions thrown inside, including those from the nested transactions, come back
            // through inErr instead of propagating.
            ExceptionsEater.TryCallDefault(() =>
            {
                // Reading the property runs the lazy lookup; a group is created only when that
                // lookup finds none.
                if (ProviderCfgGroup == null)
                {
                    TransactionHelper.InTransaction(t =>
                    {
                        string err;
                        
                        // err receives any message from group creation and is reused below if
                        // saving fails.
                        ProviderCfgGroup = CoreGroup.AddCoreGroup(17, 0, out err);
                        ProviderCfgGroup.Alias = GROUP_ALIAS;
                        ProviderCfgGroup.Title = "GPS провайдеры";

                        // The alias and title persist only if Update succeeds; otherwise the
                        // exception ends this transaction and reaches inErr, with a fallback text
                        // when err is empty.
                        if (!ProviderCfgGroup.Update(t))
                        {
                            err = !string.IsNullOrEmpty(err) ? err : "unknown error";
                            throw new Exception("ошибка обновления группы provider_cfgs: " + err);
                        }
                    });
                }

                // Provider configs are read in a separate transaction, after the group transaction
                // has completed.
                TransactionHelper.InTransaction(t =>
                {
                    var providerCfgs = new ProviderConfigFactory().GetAll(t).ToList();
                    providerCfgs.ForEach(x =>
                    {
	                    // Dispatch is by exact, case-sensitive name, and each provider takes
	                    // different credentials, e.g. Starline gets token, secret, login and
	                    // password while X-Keeper gets only the token.
	                    switch (x.Name)
	                    {
		                    case "iRZ Online":
			                    CurrentProviderConfigs.Add(new IRZOnlineService(x.Login, x.Password));
			                    break;
		                    case "iRZ Observers":
			                    CurrentProviderConfigs.Add(new IRZObserversService(x.Login, x.Password));
			                    break;
		                    case "Автофон":
			                    CurrentProviderConfigs.Add(new AutofonService(x.ApiToken, x.Password));
			                    break;
		                    case "Автоконтроль":
			                    CurrentProviderConfigs.Add(new VehicleControlService(x.Login, x.Password));
			                    break;
		                    case "Starline":
			                    CurrentProviderConfigs.Add(new StarlineService(x.ApiToken, x.ApiSecret, x.Login, x.Password));
			                    break;
		                    case "X-Keeper":
			                    CurrentProviderConfigs.Add(new XKeeperService(x.ApiToken));
			                    break;
                            case "Wayrecall":
                                CurrentProviderConfigs.Add(new WayrecallService(x.Login, x.Password));
                                break;
                            // Unrecognised names are skipped, so a misspelt provider name produces
                            // no client and no error.
                            default:
			                    break;
	                    }
                    });
                });
            }, out inErr);

            // A provider-stage error returns before any setting below is loaded, so those fields
            // keep their previous values.
            if (inErr != null)
            {
                exception = inErr.Message;
                return false;
            }
            
            //инициализируем конфиги

            if (!DRADELIN.Base.Config.InitConfigurationValue("AutoStopEngineOutOfZone", out AutoStopEngineOutOfZone, "0", out exception)) return false;

            // Settings are loaded one at a time with the given default; the first failure returns
            // false with its message and leaves the remaining settings unread.
            if (!DRADELIN.Base.Config.InitConfigurationValue("AutoStopEngineWithNegativeBalance", out AutoStopEngineWithNegativeBalance, "0", out exception)) return false;

            if (!DRADELIN.Base.Config.InitConfigurationValue("CheckObserverIdentity", out CheckObserverIdentity, "0", out exception)) return false;

            // This setting defaults to an empty string, while the flags above default to "0".
            if (!DRADELIN.Base.Config.InitConfigurationValue("AutoStopEngineFromBalance", out AutoStopEngineFromBalance, "", out exception)) return false;

            if (!DRADELIN.Base.Config.InitConfigurationValue("DadataToken", out DadataToken, "", out exception)) return false;
            if (!DRADELIN.Base.Config.InitConfigurationValue("DadataSecret", out DadataSecret, "", out exception)) return false;

            if (!DRADELIN.Base.Config.InitConfigurationValue("CheckUseIntegrationWithWarehouse", out CheckUseIntegrationWithWarehouse, "0", out exception)) return false;
            if (!DRADELIN.Base.Config.InitConfigurationValue("WarehouseId", out WarehouseId, "0", out exception)) return false;

            // Reached only when provider setup and every setting load succeeded.
            return true;
        }

        /// <summary>
        /// Получить конкретный провайдер по ключу
        /// </summary>
        public static IObserverProvider GetProviderByKey(string providerKey)
        {
            // An initialised but empty provider list yields null instead of an exception.
            if (CurrentProviderConfigs != null && CurrentProviderConfigs.Count == 0)
            {
                return null;
            }

            // Keys are compared exactly and the first matching provider wins.
            var need = CurrentProviderConfigs.Where(x => x.ProviderKey == providerKey);
            var provider = need.FirstOrDefault();
            if (provider == null)
            {
                // A non-empty list with no matching key throws an ArgumentNullException carrying a
                // not-found message.
                throw new ArgumentNullException("Не найден провайдер");
            }
            return provider;
        }
    }
}
