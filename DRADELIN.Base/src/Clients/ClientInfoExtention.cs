/*
 * Extension methods that reshape client data for display or transfer: a client becomes a reduced
 * person record filled from either its company fields or its individual fields, and two enums map
 * to lowercase Russian phrases, each with a fallback phrase for unlisted values.
 */
using DRADELIN.Base.Classes;
using DRADELIN.Base.Contacts;

namespace DRADELIN.Base.Clients {
	public static class ClientInfoExtention {
		/// <summary>
		/// Returns null for a null client; otherwise only the legal status picks which block is
		/// copied, leaving the other block at defaults.
		/// </summary>
		public static MinimalPersonData GetMinimalPersonData(this ClientInfo instance) {
			if (instance != null) {
				var minimalPersonData = new MinimalPersonData();
				if (instance.LegalClientType == ClientLegalStatusTypes.Legal) {
					minimalPersonData.CompanyName = instance.BaseObjectName;
					minimalPersonData.CompanyINN = instance.INN;
					minimalPersonData.CompanyOgrn = instance.CompanyOgrn;
					minimalPersonData.CompanyAddress = instance.CompanyRegisterAddress;
					minimalPersonData.CompanyMainActivity = instance.CompanyMainActivity;
					// A missing register address gives an empty OKATO code instead of null.
					minimalPersonData.CompanyOkato = instance.CompanyRegisterAddress?.OKATOCode ?? "";
					// Without a registration date the target keeps its default date.
					if (instance.CompanyRegistrationDate.HasValue) minimalPersonData.CompanyRegistrationDate = instance.CompanyRegistrationDate.Value;
					minimalPersonData.CompanyOksm = instance.CompanyAddressCodeOKSM;
				}
				else {
					minimalPersonData.Birtday = instance.Birthday;
					minimalPersonData.Passport = instance.Passpost;
					minimalPersonData.ClientFio = instance.FIO;
					// The same INN feeds CompanyINN for legal clients and INNIP here.
					minimalPersonData.INNIP = instance.INN;
					minimalPersonData.OgrnIp = instance.OgrnIp;
					minimalPersonData.Snils = instance.Snils;
				}
				return minimalPersonData;
			}
			return null;
		}

		public static string ToBaseViewRepresentation(this Agreement.TypeAgreement instance) {
			switch (instance) {
				case Agreement.TypeAgreement.ProcessingPersonalData:
					return "обработка персональных данных";
				case Agreement.TypeAgreement.ReceivingElectronicChecks:
					return "получение электронных чеков";
				case Agreement.TypeAgreement.CreditHistoryRequest:
					return "запрос кредитной истории";
				// Undefined values cast from integers also land here.
				default:
					return "не известно";
			}
		}

		public static string ToBaseViewRepresentation(this ClientAnketaStates instance) {
			switch (instance) {
				case ClientAnketaStates.NotFilled:
					return "не заполнена";
				case ClientAnketaStates.Filled:
					return "заполнена";
				case ClientAnketaStates.PartiallyFilled:
					return "заполнена частично";
				default:
					return "не известно";
			}
		}
	}
}
