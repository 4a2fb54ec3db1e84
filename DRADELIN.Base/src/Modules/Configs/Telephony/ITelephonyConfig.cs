/*
 * Telephony settings that pick a provider and hold credentials and URLs for the Mango, Uis and
 * Mirerel groups, plus display and processing times for calls.
 */
using System.Collections.Generic;
using DRADELIN.Base.Telephony;

namespace DRADELIN.Base.Modules.Configs.Telephony
{
	public interface ITelephonyConfig
	{
		bool Enabled { get; set; }

		bool UseAPIForCallInfo { get; set; }

		TelephonyProvider ProviderType { get; set; }

		string MangoSign { get; set; }

		string MangoKey { get; set; }

		string MangoUrl { get; set; }

		string UisToken { get; set; }

		string UisAppId { get; set; }

		string UisUrl { get; set; }

		string MirerelToken { get; set; }

		string MirerelSubscriptionId { get; set; }

		string MirerelUrl { get; set; }

		string MirerelUrlToHandler { get; set; }

		bool NotRequiredClientName { get; set; }

		/// <summary>
		/// The time values are bare longs with no unit in the type.
		/// </summary>
		long DisplayTimeUnprocessedCallIn { get; set; }

		long TimeProcessedCallIn { get; set; }

		long DisplayTimeUnprocessedCallOut { get; set; }

		long TimeProcessedCallOut { get; set; }

		long DisplayTimeMissedCall { get; set; }

		/// <summary>
		/// All excluded lines are kept in one string, not a collection.
		/// </summary>
		string TelephonyExcludedLines { get; set; }

		IEnumerable<string> ManagerUserRoleIds { get; set; }

		/// <summary>
		/// Get-only: code using this interface can read the connection string and the exchange name
		/// but cannot change them.
		/// </summary>
		string RabbitMqConnectionString { get; }

		string TelephonyExchange { get; }
	}
}
