/*
 * Extension methods that turn the program's VAT, payment, tax-model, payment-object, client and
 * company values into the strings, codes and objects Atol-Online expects. The enum mappings are
 * plain switches, and any value without a case throws an Exception naming that value. A new enum
 * member therefore needs a case here before it can reach a receipt. ToAtolOnlineCompany builds on
 * ToAtolOnlineSnoString, so an unsupported tax model also stops company conversion.
 */
using System;

namespace DRADELIN.Base.Integration.AtolOnline
{
	/// <summary>
	/// Конвертиры для Атол-Онлайн
	/// </summary>
	public static class Converters
	{
		/// <summary>
		/// Получить тип НДС Атол-Онлайн
		/// </summary>
		/// <param name="vatType"></param>
		/// <returns></returns>
		public static string ToAtolOnlineVatString(this DRADELIN.Base.Money.VatTypes vatType)
		{
			// Members map one to one; the Vats-prefixed members still give codes starting with
			// "vat", e.g. Vats120 gives "vat120".
			switch (vatType) {
				case Money.VatTypes.None:
					return "none";
				case Money.VatTypes.Vat0:
					return "vat0";
				case Money.VatTypes.Vat10:
					return "vat10";
				case Money.VatTypes.Vat18:
					return "vat18";
				case Money.VatTypes.Vat20:
					return "vat20";
				case Money.VatTypes.Vat110:
					return "vat110";
				case Money.VatTypes.Vats118:
					return "vat118";
				case Money.VatTypes.Vats120:
					return "vat120";
				case Money.VatTypes.Vats5:
					return "vat5";

				case Money.VatTypes.Vats7:
					return "vat7";
				case Money.VatTypes.Vats105:
					return "vat105";
				case Money.VatTypes.Vats107:
					return "vat107";
				default:
					throw new Exception("указанный тип НДС не поддерживается: " + vatType.ToString());
			}
		}

		/// <summary>
		/// Returns a numeric code: Cash gives 0, while Bank and EMoney both give 1, so the two
		/// cannot be told apart in the result.
		/// </summary>
		public static int ToAtolOnlinePaymentType(this DRADELIN.Base.Money.MoneyTransferTypes paymentType)
		{
			switch (paymentType) {
				case Money.MoneyTransferTypes.Cash:
					return 0;
				case Money.MoneyTransferTypes.Bank:
				case Money.MoneyTransferTypes.EMoney:
					return 1;
				default:
					throw new Exception("указанный способ оплаты не поддерживается: " + paymentType.ToString());
			}
		}

		public static string ToAtolOnlineSnoString(this DRADELIN.Base.Companies.TaxModels taxModel)
		{
			switch (taxModel) {
				case Companies.TaxModels.Osn:
					return "osn";
				case Companies.TaxModels.UsnIncome:
					return "usn_income";
				case Companies.TaxModels.UsnIncomeOutcome:
					return "usn_income_outcome";
				case Companies.TaxModels.Envd:
					return "envd";
				case Companies.TaxModels.Esn:
					return "esn";
				case Companies.TaxModels.Patent:
					return "patent";
				default:
					throw new Exception("указанный тип налогообложения не поддерживается: " + taxModel.ToString());
			}
		}

		/// <summary>
		/// Конвертировать объект клента Атол Онлайн
		/// </summary>
		/// <returns></returns>
		public static Classes.AtolClient ToAtolOnlineClient(this DRADELIN.Base.Clients.ClientInfo client)
		{
			// Only email and phone are filled; inn stays empty, and name and address stay null.
			// client must not be null, because Email is read from it directly.
			var res = new Classes.AtolClient();
			res.email = client.Email;
			// A missing Phones, FirstPhone or ClearingPhone leaves phone null; a non-empty value
			// gets a leading plus, e.g. 79001234567 becomes +79001234567.
			res.phone = client.Phones?.FirstPhone?.ClearingPhone;
			if (!string.IsNullOrEmpty(res.phone)) {
				res.phone = "+" + res.phone; 
			}
			return res;
		}

		/// <summary>
		/// Получить тип объекта расчета Атол-Онлайн
		/// </summary>
		/// <param name="paymentObjectType"></param>
		/// <returns></returns>
		public static string ToAtolOnlinePaymentObjectTypeString(this DRADELIN.Base.Money.PaymentObjectTypes paymentObjectType)
		{
			// Most names turn camelCase into snake_case, but payment and deposit both become
			// "payment", and proprietaryLaw, nonOperatingIncome and merchantTax map to
			// "property_right", "non-operating_gain" and "sales_tax".
			switch (paymentObjectType) {
				case Money.PaymentObjectTypes.commodity:
					return "commodity";
				case Money.PaymentObjectTypes.excise:
					return "excise";
				case Money.PaymentObjectTypes.job:
					return "job";
				case Money.PaymentObjectTypes.service:
					return "service";
				case Money.PaymentObjectTypes.gamblingBet:
					return "gambling_bet";
				case Money.PaymentObjectTypes.gamblingPrize:
					return "gambling_prize";
				case Money.PaymentObjectTypes.lottery:
					return "lottery";
				case Money.PaymentObjectTypes.lotteryPrize:
					return "lottery_prize";
				case Money.PaymentObjectTypes.intellectualActivity:
					return "intellectual_activity";
				case Money.PaymentObjectTypes.payment:
				case Money.PaymentObjectTypes.deposit:
					return "payment";
				case Money.PaymentObjectTypes.agentCommission:
					return "agent_commission";
				case Money.PaymentObjectTypes.composite:
					return "composite";
				case Money.PaymentObjectTypes.another:
					return "another";
				case Money.PaymentObjectTypes.proprietaryLaw:
					return "property_right";
				case Money.PaymentObjectTypes.nonOperatingIncome:
					return "non-operating_gain";
				case Money.PaymentObjectTypes.merchantTax:
					return "sales_tax";
				case Money.PaymentObjectTypes.resortFee:
					return "resort_fee";
				default:
					throw new Exception("указанный тип предмета расчета не поддерживается: " + paymentObjectType);
			}
		}

		/// <summary>
		/// Конвертировать объект компании Атол Онлайн
		/// </summary>
		/// <param name="company"></param>
		/// <returns></returns>
		public static Classes.AtolCompany ToAtolOnlineCompany(this DRADELIN.Base.Companies.Company company)
		{
			// sno comes from ToAtolOnlineSnoString, which throws for an unsupported tax model, so
			// this conversion throws too.
			return new Classes.AtolCompany() {
				email = company.CompanyMail,
				inn = company.INN,
				payment_address = company.PaymentPlace,
				sno = company.TaxModel.ToAtolOnlineSnoString()
			};
		}
	}
}
