/*
 * Sends an SMS through one gateway chosen in the SMS settings. Before anything is sent, it checks
 * that the module is enabled and that the chosen gateway's credentials are filled in. A provider
 * for that gateway is then built through SmsProvidersService. The shared Instance calls its config
 * delegate on every send, so it sees the current global settings. CreateTempInstanceFromConfig
 * instead binds one given config object. The four-argument SendSms only picks the sender name and
 * then hands off to the three-argument overload.
 */
using System;
using OBBELOR.Libs.Text;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Filials;
using static DRADELIN.Base.Filials.Config;
using DRADELIN.Base.Modules.Configs.Smses;
using Tortalor.Aquilon2.Core;
using SmsService;
using static DRADELIN.Base.Companies.Config;
using DRADELIN.Base.Events;
using DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace DRADELIN.Base.Smses
{
    public class SmsSendService : ISmsProvider
    {
        private static SmsSendService _instance;
        /// <summary>
        /// Built on the first access and reused after that; it is never replaced.
        /// </summary>
        public static SmsSendService Instance => _instance ?? (_instance =
            new SmsSendService(() => SmsesConfig.Instance));

        public static SmsSendService CreateTempInstanceFromConfig(ISmsesConfig config)
        {
            // The returned service always reads this exact config object, whatever the global
            // settings say.
            return new SmsSendService(() => config);
        }

        private SmsSendService(Func<ISmsesConfig> configProvider)
        {
            ConfigProvider = configProvider;
        }

        private Func<ISmsesConfig> ConfigProvider { get; }

        private SmsProvidersService ProvidersFactory { get; } = new SmsProvidersService();

        /// <inheritdoc />
        public string SendSms(string phone, string message, string sender)
        {
            // A null config fails here with InvalidOperationException, before the Enabled check is
            // made.
            var config = ConfigProvider.Invoke() ?? throw new InvalidOperationException();
            // While the module is disabled, every gateway is refused with the same message.
            if (!config.Enabled)
            {
                throw new SimpleErrorMessageException("Модуль смс выключен");
            }

            // Each case first checks that its required settings are not null or empty, then builds
            // a new provider for this one call. It returns whatever string that provider's SendSms
            // gives back.
            switch (config.ProviderType)
            {
                case SmsesProviderTypes.SmsRu:
                    if (string.IsNullOrEmpty(config.SmsRuApiKey))
                    {
                        throw new SimpleErrorMessageException("не указан ключ API для подключения к sms.ru");
                    }

                    return ProvidersFactory.CreateSmsRuProvider(config.SmsRuApiKey).SendSms(phone, message, sender);

                case SmsesProviderTypes.Bytehand:
                    if (string.IsNullOrEmpty(config.SmsRuApiKey))
                    {
                        throw new SimpleErrorMessageException("не указан ключ API для подключения к bytehand.com");
                    }

                    return ProvidersFactory.CreateBytehandProvider(config.SmsRuApiKey).SendSms(phone, message, sender);

                case SmsesProviderTypes.SmsCRu:
                    if (string.IsNullOrEmpty(config.SmsAeroLogin) || string.IsNullOrEmpty(config.SmsAeroPassword))
                    {
                        throw new SimpleErrorMessageException("не указан логин и/или пароль для подключения к smsc.ru");
                    }

                    return ProvidersFactory.CreateSmsCRuProvider(config.SmsAeroLogin, config.SmsAeroPassword)
                        .SendSms(phone, message, sender);

                case SmsesProviderTypes.SmsAero:
                    if (string.IsNullOrEmpty(config.SmsAeroLogin) || string.IsNullOrEmpty(config.SmsAeroPassword))
                    {
                        throw new SimpleErrorMessageException("не указан логин и/или пароль для подключения к smsaero.ru");
                    }

                    return ProvidersFactory.CreateSmsAeroProvider(config.SmsAeroLogin, config.SmsAeroPassword)
                        .SendSms(phone, message, sender);

                case SmsesProviderTypes.SmsIntel:
                    if (string.IsNullOrEmpty(config.SmsAeroLogin) || string.IsNullOrEmpty(config.SmsAeroPassword))
                    {
                        throw new SimpleErrorMessageException("не указан логин и/или пароль для подключения к smsintel.ru");
                    }

                    return ProvidersFactory.CreateSmsIntelProvider(config.SmsAeroLogin, config.SmsAeroPassword)
                        .SendSms(phone, message, sender);

                case SmsesProviderTypes.SmsIbatele:
                    if (string.IsNullOrEmpty(config.SmsIbateleLogin) || string.IsNullOrEmpty(config.SmsIbatelePassword))
                    {
                        throw new SimpleErrorMessageException("не указан логин и/или пароль для подключения к ibatele.com");
                    }

                    return ProvidersFactory.CreateIbateleProvider(config.SmsIbateleLogin, config.SmsIbatelePassword)
                        .SendSms(phone, message, sender);
                
                // This also covers an unset or unknown ProviderType, so no SMS goes out.
                default:
                    throw new SimpleErrorMessageException("не указан шлюз для отправки сообщений");
            }
        }

        /// <inheritdoc />
        public string SendSms(string phone, string message, long filialId, long companyId)
        {
            // The default sender always comes from the global SmsesConfig.Instance, not from
            // ConfigProvider.
            string sender = SmsesConfig.Instance.SmsSender;

            // A non-empty sender set on the filial replaces the default. A filialId of 0 or less,
            // or one missing from the buffer, is skipped.
            if (filialId > 0 && FilialsBuffer.ContainsKey(filialId) &&
                !string.IsNullOrEmpty(FilialsBuffer[filialId].AdditionalSettings.SmsSender))
            {
                sender = FilialsBuffer[filialId].AdditionalSettings.SmsSender;
            }

            // The company is checked last, so its non-empty sender wins. Example: default "A",
            // filial "B", company empty gives "B"; with company "C" the result is "C".
            if (companyId > 0 && CompaniesBuffer.ContainsKey(companyId) &&
                !string.IsNullOrEmpty(CompaniesBuffer[companyId].SmsSender))
            {
                sender = CompaniesBuffer[companyId].SmsSender;
            }

            return SendSms(phone, message, sender);
        }
    }
}
