/*
 * Extension methods read the RabbitMQ connection string, exchange and a per-provider queue name
 * from an ITelephonyConfig. Each returns null when the config is null or disabled. Callers can
 * therefore treat null as "no telephony messaging" without checking Enabled themselves.
 */
using DRADELIN.Base.Telephony;

namespace DRADELIN.Base.Modules.Configs.Telephony
{
    public static class TelephonyConfigExtension
    {
        public static string GetRabbitMqConnectionString(this ITelephonyConfig instance)
        {
            if (instance == null) return null;
            if (!instance.Enabled) return null;
            return instance.RabbitMqConnectionString;
        }

        public static string GetRabbitMqTelephonyExchange(this ITelephonyConfig instance)
        {
            if (instance == null) return null;
            if (!instance.Enabled) return null;
            return instance.TelephonyExchange;
        }

        public static string GetQueueName(this ITelephonyConfig instance)
        {
            if (instance == null) return null;
            if (!instance.Enabled) return null;
            // The queue name is a fixed provider prefix plus that provider's key. For example, Uis
            // with UisAppId "42" gives "Telephony_UIS_42". An empty key, or any other provider,
            // yields null.
            switch (instance.ProviderType)
            {
                case TelephonyProvider.Mango:
                    if (string.IsNullOrEmpty(instance.MangoKey)) return null;
                    return "Telephony_MANGO_" + instance.MangoKey;
                case TelephonyProvider.Uis:
                    if (string.IsNullOrEmpty(instance.UisAppId)) return null;
                    return "Telephony_UIS_" + instance.UisAppId;
                case TelephonyProvider.Mirerel:
                    if (string.IsNullOrEmpty(instance.MirerelSubscriptionId)) return null;
                    return "Telephony_MIREREL_" + instance.MirerelSubscriptionId;
                default:
                    return null;
            }
        }
    }
}
