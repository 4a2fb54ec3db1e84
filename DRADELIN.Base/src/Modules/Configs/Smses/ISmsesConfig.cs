/*
 * SMS settings with a provider selector, credentials and default consent flags.
 */
namespace DRADELIN.Base.Modules.Configs.Smses
{
	public interface ISmsesConfig
	{
		bool Enabled { get; set; }

		/// <summary>
		/// Defaults to SmsRu, because that member is 0.
		/// </summary>
		SmsesProviderTypes ProviderType { get; set; }

		/// <summary>
		/// Credential properties exist only for SmsRu, SmsAero and SmsIbatele, out of the six
		/// providers in the enum below.
		/// </summary>
		string SmsRuApiKey { get; set; }

		string SmsAeroLogin { get; set; }

		string SmsAeroPassword { get; set; }

		string SmsIbateleLogin { get; set; }

		string SmsIbatelePassword { get; set; }

		string SmsSender { get; set; }

		/// <summary>
		/// A plain string, so its time format is fixed by whatever parses it.
		/// </summary>
		string AutoSendTime { get; set; }

		bool SendOnlyAgreeDogovorMessages { get; set; }

		bool AgreeReklamaMessagesDefaultValue { get; set; }

		bool AgreeDogovorMessagesDefaultValue { get; set; }

		bool SendFilialNotificationForNewRequest { get; set; }

		string TestPhone { get; set; }
	}

	public enum SmsesProviderTypes
	{
		SmsRu = 0,
		SmsCRu = 1,
		SmsAero = 2,
		SmsIbatele = 3,
		SmsIntel = 4,
		Bytehand = 5
	}
}
