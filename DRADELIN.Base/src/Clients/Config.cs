/*
 * Holds the client settings as static fields and loads them from configuration through the
 * inherited InitConfigurationValue. Init reads each flag in turn, then reads the TypesAgreement
 * setting as JSON and deserializes it into the list. TypesAgreementActive filters that list each
 * time it is read. Until Init succeeds, the fields keep their "0" and empty-list defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using DRADELIN.Base.Clients.Agreement;

namespace DRADELIN.Base.Clients
{
	/// <summary>
	/// Настройки клиентов (флаги "1" - включено) и типы договоров-согласий клиента. Наследует общие
	/// настройки, поэтому код пространства клиентов читает их тем же именем Config.
	/// </summary>
	public class Config : DRADELIN.Base.Config
	{
		public static string ClientsRequiredCodeWord = "0";
		public static string ClientsRequiredDateOfBirth = "0";
		public static string ClientsRequiredPhoto = "0";
		public static string ClientsRequiredContactPersons = "0";
		public static string ClientsRequiredPhone = "0";
		public static string ClientsRequiredInn = "0";
		public static string ClientsRequiredOgrnIp = "0";
		public static string ClientsRequiredMail = "0";
		public static string ClientsRequiredAnketaProfit = "0";

		/// <summary>
		/// Сохранять клиента только при успешной проверке паспорта
		/// </summary>
		public static string SaveClientOnlyPassportSuccess = "0";

		/// <summary>
		/// Запрет менять ФИО и паспорт клиента, у которого уже есть договор
		/// </summary>
		public static string DisableChangeClientAfterCreateContract = "0";

		/// <summary>
		/// Не искать дубли клиентов по номеру телефона
		/// </summary>
		public static string DisableCheckDuplicatesByClientNumber = "0";

		/// <summary>
		/// Типы договоров-согласий клиента (настройка TypesAgreement, JSON)
		/// </summary>
		public static List<TypeAgreementObject> TypesAgreement = new List<TypeAgreementObject>();

		/// <summary>
		/// Evaluated on every enumeration, so it reflects whatever list TypesAgreement holds at
		/// that moment, such as the one Init sets; entries flagged NotUsed are skipped.
		/// </summary>
		public static IEnumerable<TypeAgreementObject> TypesAgreementActive => TypesAgreement.Where(x => !x.NotUsed);

		public static bool Init(out string error)
		{
			error = "";
			// The && chain short-circuits: the first failing read stops the rest, so later flags
			// are not read by this call and error describes only the failing key.
			var ok = InitConfigurationValue(nameof(ClientsRequiredCodeWord), out ClientsRequiredCodeWord, "0", out error)
				&& InitConfigurationValue(nameof(ClientsRequiredDateOfBirth), out ClientsRequiredDateOfBirth, "0", out error)
				&& InitConfigurationValue(nameof(ClientsRequiredPhoto), out ClientsRequiredPhoto, "0", out error)
				&& InitConfigurationValue(nameof(ClientsRequiredContactPersons), out ClientsRequiredContactPersons, "0", out error)
				&& InitConfigurationValue(nameof(ClientsRequiredPhone), out ClientsRequiredPhone, "0", out error)
				&& InitConfigurationValue(nameof(ClientsRequiredInn), out ClientsRequiredInn, "0", out error)
				&& InitConfigurationValue(nameof(ClientsRequiredOgrnIp), out ClientsRequiredOgrnIp, "0", out error)
				&& InitConfigurationValue(nameof(ClientsRequiredMail), out ClientsRequiredMail, "0", out error)
				&& InitConfigurationValue(nameof(ClientsRequiredAnketaProfit), out ClientsRequiredAnketaProfit, "0", out error)
				&& InitConfigurationValue(nameof(SaveClientOnlyPassportSuccess), out SaveClientOnlyPassportSuccess, "0", out error)
				&& InitConfigurationValue(nameof(DisableChangeClientAfterCreateContract), out DisableChangeClientAfterCreateContract, "0", out error)
				&& InitConfigurationValue(nameof(DisableCheckDuplicatesByClientNumber), out DisableCheckDuplicatesByClientNumber, "0", out error);
			if (!ok)
			{
				// The prefix marks the message as coming from the client settings.
				error = "Клиенты:" + error;
				return false;
			}

			string typesAgreement;
			// Agreement types are read only after every flag succeeds; the "[]" default parses to
			// an empty list.
			if (!InitConfigurationValue(nameof(TypesAgreement), out typesAgreement, "[]", out error))
			{
				error = "Клиенты:" + error;
				return false;
			}
			try
			{
				// A JSON null literal deserializes to null, so the ?? keeps TypesAgreement
				// non-null for TypesAgreementActive.
				TypesAgreement = JsonConvert.DeserializeObject<List<TypeAgreementObject>>(typesAgreement, JsonDateFormatSettings)
					?? new List<TypeAgreementObject>();
			}
			catch (Exception e)
			{
				// On malformed JSON the list is reset to empty, so TypesAgreementActive still
				// enumerates, and Init reports failure with the parser's message.
				TypesAgreement = new List<TypeAgreementObject>();
				error = "Клиенты: ошибка чтения типов договоров (" + e.Message + ")";
				return false;
			}
			return true;
		}
	}
}
