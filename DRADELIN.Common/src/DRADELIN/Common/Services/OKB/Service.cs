/*
 * Builds a fixed-layout reporting file for OKB one record at a time, and builds and posts an XML
 * credit history enquiry. Every Get...Record method resets the shared Fields list with the same
 * four-field prefix (record type, Version, SubscriberCode, FinanceType). It then appends its own
 * fields and joins their values into one line. Account, history, name and address records each
 * bump a private counter that GetTrailerRecord reports, so a file needs one instance: the header
 * first, then the data records, then the trailer. The constructor checks the company's subscriber
 * code and password and fixes the prefix values used by all records and by the file name.
 */
using RennoLio;
using static RennoLio.Dogovor;
using LANBEREX.InterOp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DRADELIN.Base;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Helpers;
using DRADELIN.Base.Money;
using DRADELIN.Base.Operations;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Utils;
using System.Xml.Serialization;
using System.Text;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Okb;
using System.Threading.Tasks;
using System.Threading;
using System.Web;
using System.Net;
using DRADELIN.Base.Common.Utils.Json;

namespace DRADELIN.Common.Services.OKB
{
	
	/// <summary>
	/// An instance keeps mutable per-file state (Fields and four counters), so one instance belongs
	/// to one file and builds one record at a time.
	/// </summary>
	public class Service
    {
		/// <summary>
		/// Two-character code picked by GetFinanceType from the company's activity type. It is the
		/// last prefix field of every record and a part of the file name.
		/// </summary>
		public string FinanceType { get; }
		public string SubscriberCode { get; }
		/// <summary>
		/// Fixed at "05". It is written as the second prefix field and as the last part of
		/// GetFilename.
		/// </summary>
		public string Version { get; } = "05";

		public Service(Company company)
		{
			// код приводим к нужному формату
			int _SubscriberCode = company.Okb_SubscriberCode.GetInt();
			// The range is checked on the number from GetInt and the length on the stored string.
			// So a stored "0012" passes both checks (value 12, four characters) and ends up as
			// "00012" after the padding below.
			if (_SubscriberCode < 1 || _SubscriberCode > 32764 || company.Okb_SubscriberCode.Length < 4)
			{
				// Код источника ОКБ должен быть в диапазоне 1-32764, а длина должна быть не меньше 4-ех символов
				throw new Exception("Неверно указан код источника ОКБ. Код должен быть в диапазоне 1-32764, а длина должна быть >= 4 символа");
			}
			// Re-serialising drops any leading zeros, and a shorter result is padded back to
			// five digits with zeros. For example, "1234" becomes "01234". Codes of five digits are kept as they
			// are.
			SubscriberCode = _SubscriberCode.ToString();
			//Код источника размещения в базе данных ОКБ
			if (SubscriberCode.Length < 5)
			{
				SubscriberCode = SubscriberCode.PadLeft(5, '0');
			}
			// The password is only checked for presence here. MakeCreditHistoryRequestAsync reads
			// it again from whatever company it is given.
			if (string.IsNullOrEmpty(company.Okb_UserPassword)) throw new Exception("Не указан пароль пользователя ОКБ");
			FinanceType = GetFinanceType(company.ActivitiType);
		}

		/// <summary>
		/// Scratch list for the record being built. InitializeFields replaces it on each record
		/// call and FieldsToString reads it, so building two records at the same time on one
		/// instance would mix their fields.
		/// </summary>
		private List<OKBField> Fields;

		/// <summary>
		/// Every record starts with the same four fields. SubscriberCode is always five characters
		/// here, since the largest allowed code, 32764, has five digits and shorter codes are
		/// padded by the constructor.
		/// </summary>
		private void InitializeFields(string recordType)
		{
			Fields = new List<OKBField>();
			Fields.Add(new OKBField(OKBFieldType.String, recordType, 6));
			Fields.Add(new OKBField(OKBFieldType.String, Version, 2));
			Fields.Add(new OKBField(OKBFieldType.String, SubscriberCode, SubscriberCode.Length));
			Fields.Add(new OKBField(OKBFieldType.String, FinanceType, 2));
		}
		/// <summary>
		/// Totals of data records built by this instance, read only by GetTrailerRecord. Nothing
		/// here resets them, so the trailer covers every record built since construction.
		/// </summary>
		private int _accountCounter = 0;
		private int _historyCounter = 0;
		private int _nameCounter = 0;
		private int _addressCounter = 0;

		/// <summary>
		/// The header carries a fixed encoding label, the group and user ids, an empty
		/// twelve-character field, the subscriber name and two dates. It adds to none of the
		/// trailer totals.
		/// </summary>
		public string GetHeaderRecord(string groupID, string userID, string subscriberName, DateTime accountingDate, DateTime filePreparationDate)
		{
			InitializeFields("300000");
			Fields.Add(new OKBField(OKBFieldType.String, "CP1251", 10));
			Fields.Add(new OKBField(OKBFieldType.String, groupID, 12));
			Fields.Add(new OKBField(OKBFieldType.String, userID, 12));
			Fields.Add(new OKBField(OKBFieldType.String, "", 12));
			Fields.Add(new OKBField(OKBFieldType.String, subscriberName, 40));
			Fields.Add(new OKBField(OKBFieldType.Date, accountingDate, 1));
			Fields.Add(new OKBField(OKBFieldType.Date, filePreparationDate, 1));
			return FieldsToString(Fields);
		}

		/// <summary>
		/// запись счета
		/// </summary>
		public string GetAccountRecord(DogovorInfo dogovor, Operation operation, Operation lastPaymentOperation, PaymentGraphInfo graph, DateTime nextPaymentDate, DateTime? factCloseDate, int totalSum, int nextSum)
		{
			// The account record mixes contract data, schedule-derived amounts from graph and
			// payment sums from the reporting operation. totalSum and nextSum are written as
			// given, and the contract number appears twice, at widths 40 and 80.
			InitializeFields("300100");

			Fields.Add(new OKBField(OKBFieldType.String, dogovor.StringNumber, 40));
			Fields.Add(new OKBField(OKBFieldType.String, "9", 1));
			Fields.Add(new OKBField(OKBFieldType.String, "", 40));
			Fields.Add(new OKBField(OKBFieldType.Date, dogovor.CreationDate, 1));

            // Only Legal clients get the Legal class. Every other LegalClientType falls to
            // PhysicalOrIP.
            AccountClasses accountClass = AccountClasses.PhysicalOrIP;
            if (dogovor.Client.LegalClientType == ClientLegalStatusTypes.Legal)
                accountClass = AccountClasses.Legal;
			Fields.Add(new OKBField(OKBFieldType.String, (int)accountClass, 1));
			//action code
			Fields.Add(new OKBField(OKBFieldType.Numeric, 1, 2));
			Fields.Add(new OKBField(OKBFieldType.String, "RUB", 3));
			//credittype
			Fields.Add(new OKBField(OKBFieldType.String, "99", 2));
			Fields.Add(new OKBField(OKBFieldType.Numeric, totalSum, 15));
			// Term in months from contract creation to ClosedDate, as counted by DateTools.
			Fields.Add(new OKBField(OKBFieldType.Numeric, DateTools.GetCountMonthBettweenDates(dogovor.CreationDate, dogovor.ClosedDate), 3));

			Fields.Add(new OKBField(OKBFieldType.String, 3, 2));
			Fields.Add(new OKBField(OKBFieldType.String, 3, 2));
			Fields.Add(new OKBField(OKBFieldType.Numeric, nextSum, 15));
			Fields.Add(new OKBField(OKBFieldType.Numeric, "", 15));
			Fields.Add(new OKBField(OKBFieldType.String, null, 1));
			//Состояние платежа
			var ppStatus = GetPaymentStatus(graph, operation.AccountingDate);
			Fields.Add(new OKBField(OKBFieldType.String, ppStatus.ToOKBString(), 1));
			Fields.Add(new OKBField(OKBFieldType.String, null, 2));
			Fields.Add(new OKBField(OKBFieldType.String, null, 1));
			Fields.Add(new OKBField(OKBFieldType.Numeric, null, 15));
			Fields.Add(new OKBField(OKBFieldType.Decimal, graph.PSK, 4, 3));
			Fields.Add(new OKBField(OKBFieldType.Numeric, (int)Math.Round(dogovor.TotalCalcSumSt), 15));
			//Задолженность на отчетную дату
			var debt = graph.Items.Where(x => x.OperationId <= 0 && x.PaymentDate < operation.AccountingDate).Sum(x => x.ToPaymentBaseSum + x.ToPaymentPercentSum);
			Fields.Add(new OKBField(OKBFieldType.Numeric, (int)Math.Round(debt), 15));
			Fields.Add(new OKBField(OKBFieldType.Date, dogovor.ClosedDate, 1));

			// Falls back to nextPaymentDate when no payment operation is given.
			Fields.Add(new OKBField(OKBFieldType.Date, lastPaymentOperation != null ? lastPaymentOperation.AccountingDate : nextPaymentDate, 1));
			Fields.Add(new OKBField(OKBFieldType.Date, factCloseDate, 1));
			// The overdue date is the reporting date only while debt is non-zero. With no overdue
			// debt the field stays empty.
			Fields.Add(new OKBField(OKBFieldType.Date, debt == 0 ? null : (DateTime?)operation.AccountingDate, 1));
			Fields.Add(new OKBField(OKBFieldType.Date, null, 1));
			Fields.Add(new OKBField(OKBFieldType.Date, null, 1));
			//account closed code
			Fields.Add(new OKBField(OKBFieldType.String, factCloseDate.HasValue ? "10" : null, 2));
			Fields.Add(new OKBField(OKBFieldType.String, null, 2));
			// Фактическая дата первого просроченного платежа
			var firstDevItem = graph.Items.FirstOrDefault(x => x.OperationId <= 0 && x.PaymentDate < operation.AccountingDate);
			Fields.Add(new OKBField(OKBFieldType.Date, firstDevItem?.PaymentDate, 1));
			Fields.Add(new OKBField(OKBFieldType.String, null, 1));
			Fields.Add(new OKBField(OKBFieldType.String, null, 1));
			// Interest over the whole schedule, paid or unpaid, rounded to whole units.
			Fields.Add(new OKBField(OKBFieldType.Numeric, Math.Round(graph.Items.Sum(x => x.PercentSumm), 0), 15));
			Fields.Add(new OKBField(OKBFieldType.Numeric, null, 15));
			Fields.Add(new OKBField(OKBFieldType.Date, null, 1));
			Fields.Add(new OKBField(OKBFieldType.Date, null, 1));
			//дата планового окончания
			Fields.Add(new OKBField(OKBFieldType.Date, nextPaymentDate, 1));

			Fields.Add(new OKBField(OKBFieldType.String, "1", 2));
			Fields.Add(new OKBField(OKBFieldType.String, null, 40));
			Fields.Add(new OKBField(OKBFieldType.String, "1", 1));
			Fields.Add(new OKBField(OKBFieldType.String, "000", 3));
			Fields.Add(new OKBField(OKBFieldType.String, dogovor.StringNumber, 80));
			Fields.Add(new OKBField(OKBFieldType.Decimal, graph.PSK, 4, 3));
			//offense
			Fields.Add(new OKBField(OKBFieldType.String, "", 250));
			//action location
			Fields.Add(new OKBField(OKBFieldType.String, "", 150));
			Fields.Add(new OKBField(OKBFieldType.String, dogovor.CBRFUniqueId, 70));
			Fields.Add(new OKBField(OKBFieldType.Numeric, (int)Math.Round(graph.BaseSummBalance), 15));

			// Only incoming calculations of the operation count. percentPay holds the
			// DogovorBaseSummPay (principal) category and summPercPay the interest category. Their
			// sum, e.g. 3000 + 250 = 3250, fills both fields below.
			var percents = operation.GetCalculations(null).Where(x => x.Direction == MoneyDirection.In);
			var percentPay = percents.Where(x => x.CategoryId == PaysStandartCategories.DogovorBaseSummPay).CalculationsSum();
			var summPercPay = percents.Where(x => x.CategoryId == PaysStandartCategories.DogovorPercentPay).CalculationsSum();
			Fields.Add(new OKBField(OKBFieldType.Decimal, percentPay + summPercPay, 15, 2));
			Fields.Add(new OKBField(OKBFieldType.Decimal, percentPay + summPercPay, 15, 2));
			// Falls back to the reporting operation's own date when there is no last payment.
			Fields.Add(new OKBField(OKBFieldType.Date, lastPaymentOperation != null ? lastPaymentOperation.AccountingDate : operation.AccountingDate, 1));

			// Incremented only after every field is added, so a throw above leaves the trailer
			// total unchanged.
			_accountCounter++;

			return FieldsToString(Fields);
		}
		/// <summary>
		/// Запись о кредитной истории
		/// </summary>
		public string GetAccountHistoryRecord(int counter, string contractNumber, Operation operation, PaymentGraphInfo graph)
		{
			// counter is the caller's sequence number written into the record. It is separate from
			// _historyCounter, which only feeds the trailer.
			InitializeFields("300210");

			Fields.Add(new OKBField(OKBFieldType.String, contractNumber, 40));
			//счетчик
			Fields.Add(new OKBField(OKBFieldType.Numeric, counter, 4));
			//состояние платежа
			var ppStatus = GetPaymentStatus(graph, operation.AccountingDate);
			Fields.Add(new OKBField(OKBFieldType.String, ppStatus.ToOKBString(), 1));
			Fields.Add(new OKBField(OKBFieldType.Numeric, (int)graph.BeginTotalRoundedSumm, 15));
			Fields.Add(new OKBField(OKBFieldType.String, 1, 2));
			Fields.Add(new OKBField(OKBFieldType.Date, operation.AccountingDate, 1));
			// The current amount is TotalSumm of the first item dated after the operation, in
			// graph.Items order, or 0 when none is left.
			var debt = graph.Items.FirstOrDefault(x => x.PaymentDate > operation.AccountingDate);
			Fields.Add(new OKBField(OKBFieldType.Numeric, debt != null ? (int)debt.TotalSumm : 0, 15));
			// Same unpaid, past-due filter as in GetAccountRecord, but this sum is written without
			// Math.Round.
			var overdueDebt = graph.Items.Where(x => x.OperationId <= 0 && x.PaymentDate < operation.AccountingDate);
			Fields.Add(new OKBField(OKBFieldType.Numeric, overdueDebt.Sum(x => x.ToPaymentBaseSum + x.ToPaymentPercentSum), 15));
			Fields.Add(new OKBField(OKBFieldType.Numeric, "", 15));
			Fields.Add(new OKBField(OKBFieldType.Numeric, (int)Math.Round(graph.BaseSummBalance), 15));

			var percents = operation.GetCalculations(null).Where(x => x.Direction == MoneyDirection.In);
			var percentPay = percents.Where(x => x.CategoryId == PaysStandartCategories.DogovorBaseSummPay).CalculationsSum();
			var summPercPay = percents.Where(x => x.CategoryId == PaysStandartCategories.DogovorPercentPay).CalculationsSum();
			// Same principal-plus-interest sum as in GetAccountRecord, written into both fields.
			Fields.Add(new OKBField(OKBFieldType.Decimal, percentPay + summPercPay, 15, 2));
			Fields.Add(new OKBField(OKBFieldType.Decimal, percentPay + summPercPay, 15, 2));
			Fields.Add(new OKBField(OKBFieldType.Date, operation.AccountingDate, 1));

			_historyCounter++;

			return FieldsToString(Fields);
		}

		/// <summary>
		/// The identity block depends on the client's legal type. If LegalClientType is null, the
		/// name, sex, birth date and birthplace fields are sent empty, so the record keeps the
		/// layout.
		/// </summary>
		public string GetClientNameRecord(AccountHolderType holderType, DogovorInfo dogovor)
		{
			// Every name record is sent as the "01" entry with a fixed "01" document type, so it
			// identifies the client by passport.
			InitializeFields("300300");

			var client = dogovor.Client;

			Fields.Add(new OKBField(OKBFieldType.String, dogovor.StringNumber, 40));
			Fields.Add(new OKBField(OKBFieldType.Numeric, "01", 2));
			Fields.Add(new OKBField(OKBFieldType.String, "9", 1));
			Fields.Add(new OKBField(OKBFieldType.String, $"{(int)holderType}", 2));
			Fields.Add(new OKBField(OKBFieldType.String, "01", 2));

			// Series and number are joined with no separator, e.g. "4510" and "123456" give
			// "4510123456". With no passport both parts are null, and the concatenation gives an
			// empty string.
			Fields.Add(new OKBField(OKBFieldType.String, ((Passport)client.Passpost)?.Series + ((Passport)client.Passpost)?.Number, 20));
			Fields.Add(new OKBField(OKBFieldType.Date, null, 1));
			Fields.Add(new OKBField(OKBFieldType.Date, ((Passport)client.Passpost)?.IssuedDate, 1));
			// The issuing office code is written here at width 30 and again at the end of the
			// record at width 7.
			Fields.Add(new OKBField(OKBFieldType.String, client.Passpost?.IssuedPlaceNo, 30));
			Fields.Add(new OKBField(OKBFieldType.String, client.Passpost?.IssuedPlace, 100));

			Fields.Add(new OKBField(OKBFieldType.String, null, 2));
			Fields.Add(new OKBField(OKBFieldType.String, null, 20));
			Fields.Add(new OKBField(OKBFieldType.Date, null, 1));
			Fields.Add(new OKBField(OKBFieldType.Date, null, 1));
			Fields.Add(new OKBField(OKBFieldType.String, null, 30));
			Fields.Add(new OKBField(OKBFieldType.String, null, 100));
			// Dashes and spaces are stripped from SNILS. A null Snils is sent empty.
			Fields.Add(new OKBField(OKBFieldType.String, client.Snils?.Replace("-", "").Replace(" ", ""), 20));
			Fields.Add(new OKBField(OKBFieldType.String, null, 20));
			Fields.Add(new OKBField(OKBFieldType.Date, null, 1));
			Fields.Add(new OKBField(OKBFieldType.String, client.OgrnIp, 20));
			Fields.Add(new OKBField(OKBFieldType.String, null, 20));
			Fields.Add(new OKBField(OKBFieldType.String, "1", 1));
			Fields.Add(new OKBField(OKBFieldType.String, null, 2));

			// Persons and individual entrepreneurs fill these eight slots with name parts, sex,
			// birth date and birthplace. Legal entities reuse the same slots: company name in the
			// first-name and surname slots, "3" in the sex slot, and the registration date in the
			// birth date slot.
			if (client.LegalClientType != null)
			{
				switch (client.LegalClientType)
				{
					case ClientLegalStatusTypes.Person:
					case ClientLegalStatusTypes.Individual:
						Fields.Add(new OKBField(OKBFieldType.String, client.FirstName, 100));
						Fields.Add(new OKBField(OKBFieldType.String, client.FIO?.MiddleName, 100));
						Fields.Add(new OKBField(OKBFieldType.String, client.FIO?.LastName, 150));
						Fields.Add(new OKBField(OKBFieldType.String, null, 100));
						Fields.Add(new OKBField(OKBFieldType.String, null, 100));

						// Unknown sex is sent as "9", any other value as its enum number.
						Fields.Add(new OKBField(OKBFieldType.String, client.Sex == Gender.Unknown ? "9" : $"{(int)client.Sex}", 1));
						Fields.Add(new OKBField(OKBFieldType.Date, client.Birthday, 1));
						// Like the other passport fields, this one is empty when the client has
						// no passport.
						Fields.Add(new OKBField(OKBFieldType.String, client.Passpost?.Birthplace, 100));
						break;
					case ClientLegalStatusTypes.Legal:
						Fields.Add(new OKBField(OKBFieldType.String, client.CompanyName, 100));
						Fields.Add(new OKBField(OKBFieldType.String, null, 100));
						Fields.Add(new OKBField(OKBFieldType.String, client.CompanyName, 150));
						Fields.Add(new OKBField(OKBFieldType.String, null, 100));
						Fields.Add(new OKBField(OKBFieldType.String, null, 100));

						Fields.Add(new OKBField(OKBFieldType.String, "3", 1));
						Fields.Add(new OKBField(OKBFieldType.Date, client.CompanyRegistrationDate, 1));
						Fields.Add(new OKBField(OKBFieldType.String, null, 100));
						break;
				}
			}
			else
			{
				Fields.Add(new OKBField(OKBFieldType.String, null, 100));
				Fields.Add(new OKBField(OKBFieldType.String, null, 100));
				Fields.Add(new OKBField(OKBFieldType.String, null, 150));
				Fields.Add(new OKBField(OKBFieldType.String, null, 100));
				Fields.Add(new OKBField(OKBFieldType.String, null, 100));
				Fields.Add(new OKBField(OKBFieldType.String, null, 1));
				Fields.Add(new OKBField(OKBFieldType.Date, null, 1));
				Fields.Add(new OKBField(OKBFieldType.String, null, 100));
			}

			Fields.Add(new OKBField(OKBFieldType.String, client.CitizenShip, 2));
			Fields.Add(new OKBField(OKBFieldType.String, "0", 1));
			// The contract creation date stands as the date of this record's data.
			Fields.Add(new OKBField(OKBFieldType.Date, dogovor.CreationDate, 1));
			Fields.Add(new OKBField(OKBFieldType.String, client.Phones.MainClearingNumber, 16));
			Fields.Add(new OKBField(OKBFieldType.String, null, 15));
			Fields.Add(new OKBField(OKBFieldType.String, null, 1));
			Fields.Add(new OKBField(OKBFieldType.String, client.Passpost?.IssuedPlaceNo, 7));

			_nameCounter++;

			return FieldsToString(Fields);
		}

		public string GetAddressRecord(DogovorInfo dogovor)
		{
			// Only the registration address from Client.AddressValue is sent. The country is fixed
			// to "RU" and the counter field to "0".
			InitializeFields("300500");

			Fields.Add(new OKBField(OKBFieldType.String, dogovor.StringNumber, 40));
			Fields.Add(new OKBField(OKBFieldType.Numeric, "01", 2));
			Fields.Add(new OKBField(OKBFieldType.String, "9", 1));
			//счетчик
			Fields.Add(new OKBField(OKBFieldType.String, "0", 1));
			//тип адреса - адрес регимтрации 
			Fields.Add(new OKBField(OKBFieldType.String, "2", 1));

			Fields.Add(new OKBField(OKBFieldType.Date, null, 1));
			Fields.Add(new OKBField(OKBFieldType.Date, null, 1));
			Fields.Add(new OKBField(OKBFieldType.String, "1", 1));

			Fields.Add(new OKBField(OKBFieldType.String, dogovor.Client.AddressValue.flat, 6));
			Fields.Add(new OKBField(OKBFieldType.String, dogovor.Client.AddressValue.house, 6));
			Fields.Add(new OKBField(OKBFieldType.String, dogovor.Client.AddressValue.block, 6));
			Fields.Add(new OKBField(OKBFieldType.String, null, 20));
			Fields.Add(new OKBField(OKBFieldType.String, dogovor.Client.AddressValue.street, 50));

			Fields.Add(new OKBField(OKBFieldType.String, dogovor.Client.AddressValue.city, 50));
			Fields.Add(new OKBField(OKBFieldType.String, dogovor.Client.AddressValue.area, 100));
			Fields.Add(new OKBField(OKBFieldType.Numeric, null, 2));
			Fields.Add(new OKBField(OKBFieldType.String, "RU", 2));
			Fields.Add(new OKBField(OKBFieldType.String, dogovor.Client.AddressValue.postal_code, 10));
			Fields.Add(new OKBField(OKBFieldType.String, null, 16));

			_addressCounter++;

			return FieldsToString(Fields);
		}

		public string GetTrailerRecord()
		{
			// Reports the four data-record totals of this instance, and the eleven numeric fields
			// after them are sent empty. Call it after every data record so the totals are
			// complete.
			InitializeFields("300999");

			Fields.Add(new OKBField(OKBFieldType.Numeric, _accountCounter, 9));
			Fields.Add(new OKBField(OKBFieldType.Numeric, _historyCounter, 9));
			Fields.Add(new OKBField(OKBFieldType.Numeric, _nameCounter, 9));
			Fields.Add(new OKBField(OKBFieldType.Numeric, _addressCounter, 9));
			Fields.Add(new OKBField(OKBFieldType.Numeric, null, 9));
			Fields.Add(new OKBField(OKBFieldType.Numeric, null, 9));
			Fields.Add(new OKBField(OKBFieldType.Numeric, null, 9));
			Fields.Add(new OKBField(OKBFieldType.Numeric, null, 20));
			Fields.Add(new OKBField(OKBFieldType.Numeric, null, 9));
			Fields.Add(new OKBField(OKBFieldType.Numeric, null, 9));
			Fields.Add(new OKBField(OKBFieldType.Numeric, null, 9));
			Fields.Add(new OKBField(OKBFieldType.Numeric, null, 9));
			Fields.Add(new OKBField(OKBFieldType.Numeric, null, 9));
			Fields.Add(new OKBField(OKBFieldType.Numeric, null, 9));
			Fields.Add(new OKBField(OKBFieldType.Numeric, null, 9));
			return FieldsToString(Fields);
		}

		public string GetFilename()
		{
			// Joins SubscriberCode, today's local date as yyyyMMdd, FinanceType and Version. For
			// example, a bank-type company with code 1234 gives "01234_<yyyyMMdd>_01_05".
			return $"{SubscriberCode}_{DateTime.Now.ToString("yyyyMMdd")}_{FinanceType}_{Version}";
		}

		private string GetFinanceType(ActivitiesTypes companyType)
        {
            // MFK, MKK and Bank map to "01" and Provider to "41". Any other activity type falls to
            // "02".
            switch (companyType)
            {
                case ActivitiesTypes.MFK: case ActivitiesTypes.MKK: case ActivitiesTypes.Bank:
                    return "01";
                case ActivitiesTypes.Provider:
                    return "41";
                default:
                    return "02";
            }
        }

		/// <summary>
		/// Takes the first unpaid item (OperationId &lt;= 0) due before the current day, in
		/// graph.Items order, and buckets the days from its due date to the day before currentDate.
		/// A null graph or no such item leaves the status Timely.
		/// </summary>
		private AccountPaymentStatus GetPaymentStatus(PaymentGraphInfo graph, DateTime currentDate)
		{
			var status = AccountPaymentStatus.Timely;

			if (graph != null )
			{
				// ищем первый просроченный платеж
				var firstPayment = graph.Items.FirstOrDefault(x => x.OperationId <= 0 && x.PaymentDate < currentDate.Date);
				// масимум до верхней границы выбранного дня
				if (firstPayment != null)
				{
					// A count of 0 or 1 matches no branch, so the status stays Timely. A count of
					// 45 gives Due31to60days, and 200 gives Due181andMore.
					int countDays = DateTools.GetCountDaysBeetwenDates(firstPayment.PaymentDate, currentDate.Date.AddDays(-1));
					if (countDays > 1 && countDays <= 30)
						status = AccountPaymentStatus.OneTo30days;
					else if (countDays >= 31 && countDays <= 60)
						status = AccountPaymentStatus.Due31to60days;
					else if (countDays >= 61 && countDays <= 90)
						status = AccountPaymentStatus.Due61to90days;
					else if (countDays >= 91 && countDays <= 120)
						status = AccountPaymentStatus.Due91to120days;
					else if (countDays >= 121 && countDays <= 150)
						status = AccountPaymentStatus.Due121to150days;
					else if (countDays >= 151 && countDays <= 180)
						status = AccountPaymentStatus.Due151to180days;
					else if (countDays >= 181)
						status = AccountPaymentStatus.Due181andMore;
				}
			}
			return status;
		}

		/// <summary>
		/// Joins each field's Value in list order. Any width handling is left to OKBField, and this
		/// method adds no separator or line ending.
		/// </summary>
		private string FieldsToString(List<OKBField> fields)
		{
			string str = "";
			foreach (var field in fields)
			{
				str += field.Value;
			}
			return str;
		}

        /// <summary>
        /// Builds the enquiry as nested short-named nodes. "s" sections hold fields, and "c"
        /// containers are named by their "n" attribute. The Address container sits inside the
        /// Consumer section, which sits inside the EnquiryRequest section.
        /// </summary>
        public XmlDocument GenerateXmlForRequest(Company company, MinimalPersonData client)
        {
            XmlDocument doc = new XmlDocument();
            XmlSerializer serializer = new XmlSerializer(typeof(XmlElement));

            var enquiryRequest = doc.CreateElement("s");
            enquiryRequest.SetAttribute("n", "EnquiryRequest");

            // IsCompany only sets the account class. The consumer fields below are filled from
            // person data either way.
            var accountClass = client.IsCompany ? AccountClasses.Legal : AccountClasses.PhysicalOrIP;
            var enquiryRequestHeader = new List<XmlElement>
            {
                // AccountClass - "1"(Физические лица, ИП), "Юридические лица" - "2", Ассоциации и товарищества — "3"
                // Индикатор класса аккаунта
                new OKBField(OKBFieldType.String, (int)accountClass, 1).ToXMLField(doc, "accountClass", "a", "n"),
                // Цель запроса EnquiryRequest - "06"
                new OKBField(OKBFieldType.Numeric, "06", 2).ToXMLField(doc, "reason", "a", "n"),
                // Тип кредитного учреждения (МФО - "01","41")
                new OKBField(OKBFieldType.Numeric, GetFinanceType(company.ActivitiType), 2).ToXMLField(doc, "financeType", "a", "n"),
            };
            enquiryRequestHeader.ForEach(e => enquiryRequest.AppendChild(e));

            var consumer = doc.CreateElement("c");
            consumer.SetAttribute("n", "Consumer");
            var consumerSection = doc.CreateElement("s");

            // Consent dates come from the local clock: signing is now and expiry is six months
            // later. Income is sent as "0" with frequency "9".
            var consumerFields = new List<XmlElement>
            {
                // Индикатор типа заявителя (01 – первый заявитель)
                new OKBField(OKBFieldType.String, "01", 2).ToXMLField(doc, "applicantType", "a", "n"),
                // Пол (Мужской - 1; женский - 2; не определен - 9)
                new OKBField(OKBFieldType.String, client.ClientFio.Gender == Gender.Unknown ? "9" : $"{(int)client.ClientFio.Gender}", 1).ToXMLField(doc, "sex", "a", "n"),
                // Гражданство
                new OKBField(OKBFieldType.String, client.Passport.Citizenship, 2).ToXMLField(doc, "nationality", "a", "n"),
                // Имя Физического лица
                new OKBField(OKBFieldType.String, client.ClientFio.FirstName, 100).ToXMLField(doc, "name1", "a", "n"),
                // Среднее имя Физического лица
                new OKBField(OKBFieldType.String, client.ClientFio.MiddleName, 100).ToXMLField(doc, "name2", "a", "n"),
                // Фамилия Физического лица
                new OKBField(OKBFieldType.String, client.ClientFio.LastName, 150).ToXMLField(doc, "surname", "a", "n"),
                // Дата рождения
                new OKBField(OKBFieldType.Date, client.Birtday, 1).ToXMLField(doc, "dateOfBirth", "a", "n"),
                // Место рождения
                new OKBField(OKBFieldType.String, client.Passport.Birthplace, 100).ToXMLField(doc, "placeOfBirth", "a", "n"),
                new OKBField(OKBFieldType.String, "1", 1).ToXMLField(doc, "consentFlag", "a", "n"),
                // Дата подписания согласия на запрос данных - Аккаунт дата, дата создания файла
                new OKBField(OKBFieldType.Date, DateTime.Now, 1).ToXMLField(doc, "dateConsentGiven", "a", "n"),
                // Истечение согласия - Аккаунт дата, дата создания файла + 6 месяцев
                new OKBField(OKBFieldType.Date, DateTime.Now.AddMonths(6), 1).ToXMLField(doc, "dateConsentExpiry", "a", "n"),
                // Цель подписания согласия на запрос данных - первичный запрос - 99
                new OKBField(OKBFieldType.String, "99", 2).ToXMLField(doc, "consentPurpose", "a", "n"),
                // Дополнительные сведения о цели подписания согласия
                new OKBField(OKBFieldType.String, "", 100).ToXMLField(doc, "consentPurposeDetails", "a", "n"),
                // 0 - подписано с публикацией согласия, 1 - только заявитель подписал согласие
                new OKBField(OKBFieldType.String, "0", 1).ToXMLField(doc, "consentResponsibilityFlag", "a", "n"),
                // Дополнительные сведения о лице, подписавшем согласие
                new OKBField(OKBFieldType.String, "", 100).ToXMLField(doc, "consentUserDetails", "a", "n"),
                // Код типа первичного идентификатора (паспорт гражданина РФ - 01)
                new OKBField(OKBFieldType.String, "01", 2).ToXMLField(doc, "primaryIDType", "a", "n"),
                // Серия / Номер документа
                new OKBField(OKBFieldType.String, ((Passport)client.Passport)?.Series + ((Passport)client.Passport)?.Number, 20).ToXMLField(doc, "primaryID", "a", "n"),
                // Дата выдачи
                new OKBField(OKBFieldType.Date, ((Passport)client.Passport)?.IssuedDate, 1).ToXMLField(doc, "primaryIDIssueDate", "a", "n"),
                // Код подразделения
                new OKBField(OKBFieldType.String, client.Passport?.IssuedPlaceNo, 30).ToXMLField(doc, "primaryIDIssuePlace", "a", "n"),
                // Кем выдан
                new OKBField(OKBFieldType.String, client.Passport?.IssuedPlace, 100).ToXMLField(doc, "primaryIDAuthority", "a", "n"),
                // Ежемесячный доход
                new OKBField(OKBFieldType.Numeric, "0", 15).ToXMLField(doc, "primaryIncome", "a", "n"),
                new OKBField(OKBFieldType.String, "9", 1).ToXMLField(doc, "primaryIncomeFreq", "a", "n"),
            };
            consumerFields.ForEach(e => consumerSection.AppendChild(e));

            var consumerAddress = doc.CreateElement("c");
            consumerAddress.SetAttribute("n", "Address");
            var consumerAddressSection = doc.CreateElement("s");

            // Flat, house and block come from the passport's registration address. The building
            // field is always empty, and block goes into line1 at width 20.
            var consumerAddressFields = new List<XmlElement>
            {
                // Индикатор адреса -  Чистый текст даный
                new OKBField(OKBFieldType.String, "2", 1).ToXMLField(doc, "addressType", "a", "n"),
                // Каждый индикатор "0"
                new OKBField(OKBFieldType.String, "0", 1).ToXMLField(doc, "addressFlag", "a", "n"),
                // Квартира - Сокращение 6, Пример: "кв.132"
                new OKBField(OKBFieldType.String, client.Passport.RegisterAddress.flat, 6).ToXMLField(doc, "flatNbr", "a", "n"),
                // Дом - Сокращение 6, Пример: "д. 132"
                new OKBField(OKBFieldType.String, client.Passport.RegisterAddress.house, 6).ToXMLField(doc, "houseNbr", "a", "n"),
                // Корпус - Сокращение 6, Пример: "корп. А"
                new OKBField(OKBFieldType.String, null, 6).ToXMLField(doc, "buildingNbr", "a", "n"),
                // Строение - Сокращение 20, попадает в Улицу, если строение - только цифра
                new OKBField(OKBFieldType.String, client.Passport.RegisterAddress.block, 20).ToXMLField(doc, "line1", "a", "n"),
                // Улица - Сокращение 50,  Пример: "ул. Обручевой"
                new OKBField(OKBFieldType.String, client.Passport.RegisterAddress.street, 50).ToXMLField(doc, "line2", "a", "n"),
                // Населенный пункт - Сокращение 50,  Пример: "пгт Хотьково"
                new OKBField(OKBFieldType.String, client.Passport.RegisterAddress.city, 50).ToXMLField(doc, "line3", "a", "n"),
                // Область - Сокращение 100,  Пример: "р-н. Сергиев-Посадский"
                new OKBField(OKBFieldType.String, client.Passport.RegisterAddress.area, 100).ToXMLField(doc, "line4", "a", "n"),
            };
            consumerAddressFields.ForEach(e => consumerAddressSection.AppendChild(e));

            consumerAddress.AppendChild(consumerAddressSection);
            consumerSection.AppendChild(consumerAddress);

            consumer.AppendChild(consumerSection);
            enquiryRequest.AppendChild(consumer);

            // A copy of the request element is serialized in code page 1251 to a working-directory
            // file named with the current short date. An existing file of that name is
            // overwritten.
            var encoding = Encoding.GetEncoding(1251);
            using(var w = new System.IO.StreamWriter($@"okn_inquiry_test_{DateTime.Now.ToShortDateString()}.xml", false, encoding))
                serializer.Serialize(w, enquiryRequest);

            // The element becomes the document root only here, so doc.OuterXml holds the whole
            // request.
            doc.AppendChild(enquiryRequest);
            return doc;
        }

        /// <summary>
        /// Формирует запрос на кредитную историю для ОКБ и отправляет его
        /// </summary>
        public async Task<OkbResponse> MakeCreditHistoryRequestAsync(Company company, MinimalPersonData dogovor, CancellationToken ct)
        {
            //Сериализуем заказ на получение кредитной истории для ОКБ
            var request = GenerateXmlForRequest(company, dogovor);
            // The full XML is URL-encoded so it can travel as the Request form value.
            var encodReq = HttpUtility.UrlEncode(request.OuterXml);

            // Отправляем запрос
            var url = new Uri(string.IsNullOrEmpty(company.Okb_EnquiryUrl) ? "https://ch-test.bki-okb.com/cpuEnquiry.asp" : company.Okb_EnquiryUrl);
            // Form body with the company's credentials, Function=50 and the request. Each
            // credential is URL-encoded on its own.
            var content = $"Subscriber={HttpUtility.UrlEncode(company.Okb_SubscriberCode)}&Group={HttpUtility.UrlEncode(company.Okb_GroupID)}&User={HttpUtility.UrlEncode(company.Okb_UserID)}&Password={HttpUtility.UrlEncode(company.Okb_UserPassword)}&Function=50&Request={encodReq}";

            // Request and response copies go under an export folder in the user's Personal folder,
            // created if missing.
            var baseDirectory = new System.IO.DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\xlombard\export\ОКБ");
            if (!baseDirectory.Exists)
                baseDirectory.Create();
            // The logged copy replaces the password with ***, matching the same URL-encoded form
            // used in content.
            var loggedContent = content.Replace($"Password={HttpUtility.UrlEncode(company.Okb_UserPassword)}", "Password=***");
            System.IO.File.WriteAllText($"{baseDirectory.FullName}\\{DateTime.Now.ToShortDateString()}_okb_request_test.txt", loggedContent);

            string okbResponseString;
            // UploadString posts content and blocks until the reply arrives. The windows-1251
            // header and Encoding make the sent bytes and the decoded reply use the same code
            // page.
            using (WebClient w = new WebClient())
            {
                w.Headers["Content-Type"] = "application/x-www-form-urlencoded; charset=windows-1251";
                w.Encoding = Encoding.GetEncoding(1251);
                okbResponseString = w.UploadString(url.ToString(), content);
            }
            
            // A failure to save the response is written to a separate error file instead of being
            // thrown.
            try
            {
                System.IO.File.WriteAllText($"{baseDirectory.FullName}\\{DateTime.Now.ToShortDateString()}_okb_response_test.txt", okbResponseString);
            }
            catch (Exception ex)
            {
                System.IO.File.WriteAllText($"{baseDirectory.FullName}\\{DateTime.Now.ToShortDateString()}_okb_response_test_error.txt", ex.Message);
            }

            // Opens the log folder through the operating system after each request.
            if (baseDirectory != null)
                System.Diagnostics.Process.Start(baseDirectory.FullName);

            // The response is only saved to disk, and the returned task result is null.
            return null;
        }
    }
}
