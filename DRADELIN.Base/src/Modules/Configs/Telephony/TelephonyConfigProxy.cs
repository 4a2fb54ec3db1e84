/*
 * Wraps an ITelephonyConfig in a Proxy<ITelephonyConfig> that is itself an ITelephonyConfig,
 * keeping every setting in its own auto-properties. The constructor hands the origin to the base,
 * then copies the two get-only values, which can be set nowhere else.
 */
using System.Collections.Generic;
using DRADELIN.Base.Common.Utils.Generic;
using DRADELIN.Base.Telephony;

namespace DRADELIN.Base.Modules.Configs.Telephony
{
    public class TelephonyConfigProxy : Proxy<ITelephonyConfig>, ITelephonyConfig
    {
        /// <summary>
        /// The wrapped configuration is handed to the Proxy base, which copies it through the
        /// setters below; the two get-only properties have none, so they are copied here.
        /// </summary>
        public TelephonyConfigProxy(ITelephonyConfig origin) : base(origin)
        {
            // Get-only auto-properties accept assignment only in a constructor, so these values
            // are captured once and later changes on origin do not reach them.
            RabbitMqConnectionString = origin.RabbitMqConnectionString;
            TelephonyExchange = origin.TelephonyExchange;
        }

        public bool Enabled { get; set; }
        public bool UseAPIForCallInfo { get; set; }
        public TelephonyProvider ProviderType { get; set; }
        public string MangoSign { get; set; }
        public string MangoKey { get; set; }
        public string MangoUrl { get; set; }
        public string UisToken { get; set; }
        public string UisAppId { get; set; }
        public string UisUrl { get; set; }
        public string MirerelToken { get; set; }
        public string MirerelSubscriptionId { get; set; }
        public string MirerelUrl { get; set; }
        public string MirerelUrlToHandler { get; set; }
        public bool NotRequiredClientName { get; set; }
        public long DisplayTimeUnprocessedCallIn { get; set; }
        public long TimeProcessedCallIn { get; set; }
        public long DisplayTimeUnprocessedCallOut { get; set; }
        public long TimeProcessedCallOut { get; set; }
        public long DisplayTimeMissedCall { get; set; }
        public string TelephonyExcludedLines { get; set; }
        /// <summary>
        /// The auto-property keeps the sequence reference it is given, not a snapshot of its items.
        /// </summary>
        public IEnumerable<string> ManagerUserRoleIds { get; set; }
        /// <summary>
        /// Without the constructor assignments these two would stay null, since nothing else can
        /// set them.
        /// </summary>
        public string RabbitMqConnectionString { get; }
        public string TelephonyExchange { get; }
    }
}
