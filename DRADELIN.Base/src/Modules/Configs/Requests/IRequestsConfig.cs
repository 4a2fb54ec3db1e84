/*
 * Settings contract for the requests module. Every member is a read-write property, so one
 * implementation can both load and save values. It groups switches for creating requests from
 * incoming dialogs and calls, client-merge options typed by MergeOperationTypes, and three bot
 * blocks (TelegramBot_, RequestsBot_, Caranga_). Each bot block pairs an enabled flag and a token
 * with Filial and DealType strings. The rest covers Telegram chat notification keys, document and
 * custom-field names, and an auto-close rule.
 */
using System.Collections.Generic;
using DRADELIN.Base.MergeUtils.Configs;

namespace DRADELIN.Base.Modules.Configs.Requests
{
	public interface IRequestsConfig
	{
		/// <summary>
		/// A day count held as a long, so the type itself allows zero and negative values.
		/// </summary>
		long SimilarRequestsDaysCount { get; set; }

		bool NONAutoSetSuccessState { get; set; }

		bool NONSetMetaInfoForManualRequests { get; set; }

		bool CreateRequestByInputDialogs { get; set; }

		bool CreateRequestByInputDialogsOnlyNewClients { get; set; }

		bool CreateRequestByInputCall { get; set; }

		bool CreateOnlyFirstRequestByInputCall { get; set; }
		
		string CreateRequestByInputCall_Text { get; set; }

		bool RequestSourceIsRequared { get; set; }

		/// <summary>
		/// Measured in seconds, unlike the day-based counts in this contract.
		/// </summary>
		long MaxReactionSeconds { get; set; }

		string ClientMergePresenterType { get; set; }

		MergeOperationTypes FromClientMergeOperationType { get; set; }

		MergeOperationTypes ToClientMergeOperationType { get; set; }

		bool SendInfoByNewRequestToTelegram { get; set; }

		bool UsePartnerShemeInRequests { get; set; }

		bool EnableRequestsWithotPhones { get; set; }

		bool TelegramBot_Enabled { get; set; }

		string TelegramBot_Token { get; set; }

		string TelegramBot_Phone { get; set; }

		string TelegramBot_Filial { get; set; }

		string TelegramBot_DealType { get; set; }

		bool RequestsBot_Enabled { get; set; }

		string RequestsBot_Token { get; set; }

		string RequestsBot_Phone { get; set; }

		string RequestsBot_Filial { get; set; }

		string RequestsBot_DealType { get; set; }

		bool Caranga_Enabled { get; set; }

		string Caranga_Token { get; set; }

		string Caranga_UtmSource { get; set; }

		string Caranga_Filial { get; set; }

		string Caranga_DealType { get; set; }

		string SendInfoByNewRequestToTelegram_BotName { get; set; }

		string SendInfoByNewRequestToTelegram_BotKey { get; set; }

		string SendInfoByNewRequestToTelegram_ChatId { get; set; }

		string ModuleRequestsKey { get; set; }

		string DocumentName1 { get; set; } 

		string DocumentName2 { get; set; }

		string DocumentName3 { get; set; }

		/// <summary>
		/// A mutable List, so a caller holding the reference can add or remove entries in place.
		/// </summary>
		List<string> TypesForAnalytics { get; set; }

		string CustomFieldName1 { get; set; }

		string CustomFieldRedactorName1 { get; set; }

		string CustomFieldFormula1 { get; set; }

		bool AutoCloseRequestEnabled { get; set; }

		/// <summary>
		/// Held as a long day count, next to the AutoCloseRequestEnabled switch.
		/// </summary>
		long AutoCloseRequestDays { get; set; }


	}
}
