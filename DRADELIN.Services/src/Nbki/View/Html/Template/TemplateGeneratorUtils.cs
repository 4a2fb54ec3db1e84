/*
 * Fills HTML templates with report data by replacing #Name# placeholder tokens, producing one page
 * string for a QBCHData object and one for a CreditHistory object. The public entry points first
 * load raw template strings through TemplateReader and then pass them to private builders. Those
 * builders render each repeated record into its own copy of a fragment template, join the copies,
 * and substitute the joined fragments into the page template. Data text is HTML-encoded and null
 * values mostly render as the NoData text, while template markup is inserted as is. The async
 * entry points run the substitution through Task.Run after the templates are loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DRADELIN.Services.Nbki.DataModel.SimpleModel.Out;
using DRADELIN.Services.Nbki.DataModel.SimpleModel.Out.Base;

namespace DRADELIN.Services.Nbki.View.Html.Template
{
	public static class TemplateGeneratorUtils
	{
		/// <summary>
		/// Shown in place of a missing value. Like every template fragment, it is inserted into the
		/// HTML without encoding.
		/// </summary>
		public const string NoData = "нет данных";

		/// <summary>
		/// Drops up to count characters from the end, clamped to the current length, so removing 2
		/// from a 1-character builder empties it instead of throwing. A null builder, or a count of
		/// zero or less, is returned untouched. The same instance is returned so calls can be
		/// chained.
		/// </summary>
		private static StringBuilder RemoveLast(this StringBuilder instance, int count)
		{
			if (instance != null && 0 < count)
			{
				int length = Math.Min(instance.Length, count);
				instance.Remove(instance.Length - length, length);
			}
			return instance;
		}

		/// <summary>
		/// Renders a key/amount map as one line: {RUB: 100, USD: 5.5} becomes "RUB 100, USD 5.5",
		/// because every pair is appended with a trailing ", " and RemoveLast(2) cuts the final
		/// separator. An empty map yields an empty string rather than NoData, since nothing is
		/// appended and there is nothing to remove. Keys are HTML-encoded, amounts use the current
		/// culture's decimal format, and pairs follow the dictionary's enumeration order.
		/// </summary>
		private static string ToOutString(this Dictionary<string, decimal> instance)
		{
			if (instance == null)
			{
				return NoData;
			}

			return instance
				.Aggregate(new StringBuilder(), (sb, p) => sb.Append(Encode(p.Key)).Append(" ").Append(p.Value).Append(", ")).RemoveLast(2).ToString();
		}

		/// <summary>
		/// Keeps null as null so callers can follow it with ?? NoData. Any other value is
		/// HTML-encoded, so characters such as &lt; or &amp; in data cannot break the page markup.
		/// </summary>
		private static string Encode(string value)
		{
			return value == null ? null : WebUtility.HtmlEncode(value);
		}

		/// <summary>
		/// Builds the token a template uses for a field, for example "BirthDate" gives
		/// "#BirthDate#". A null field throws.
		/// </summary>
		private static string CreateCode(string field)
		{
			if (field == null)
			{
				throw new ArgumentNullException(nameof(field));
			}
			return "#" + field + "#";
		}

		/// <summary>
		/// Prepares the QBCH page. Payments must be non-null, because the foreach would throw
		/// otherwise, while a null or empty Prohibitions sequence just leaves the restrictions part
		/// empty. Templates are read synchronously on the calling thread; only the final assembly
		/// runs on the thread pool.
		/// </summary>
		public static async Task<string> CreateHtmlTemplateAsync(this QBCHData instance)
		{
			if (instance == null)
			{
				throw new ArgumentNullException(nameof(instance));
			}

			string personDataTemplate = TemplateReader.ReadQBCHPersonDataTemplate();
			StringBuilder paymentsData = new StringBuilder();
			// Each iteration appends a fresh copy of the payment row template and then replaces
			// tokens across the whole builder. Earlier rows already had their tokens replaced, so
			// only the newly appended copy changes. Dates and amounts use the current culture's
			// short formats.
			foreach (PaymentData p in instance.Payments)
			{
				paymentsData.Append(TemplateReader.ReadQBCHPaymentData());
				paymentsData.Replace(CreateCode("CalcDate"), p.DatePayment.ToShortDateString());
				paymentsData.Replace(CreateCode("PaymentSum"), p.Value.ToString());
				paymentsData.Replace(CreateCode("ContractId"), Encode(p.ContractId));
			}
			StringBuilder prohibitionsData = new StringBuilder();
			// When there are no prohibitions, prohibitionsData stays empty and the
			// #RestrictionsTable# token is later replaced with an empty string.
			if (instance.Prohibitions != null && 0 < instance.Prohibitions.Count())
			{
				foreach (ProhibitionData ad in instance.Prohibitions)
				{
					// Uses the same append-then-replace pattern as the payment rows. AppTime is
					// text and is therefore encoded; the two dates are formatted with the current
					// culture.
					prohibitionsData.Append(TemplateReader.ReadQBCHPersonRestrictionsTemplate());
					prohibitionsData.Replace(CreateCode("AppDate"), ad.ApplicationDate.ToShortDateString());
					prohibitionsData.Replace(CreateCode("AppTime"), Encode(ad.ApplicationTime));
					prohibitionsData.Replace(CreateCode("StartDate"), ad.StartDate.ToShortDateString());
				}
			}

			string qbchTemplate = TemplateReader.ReadQBCHTemplate();

			return await Task<string>.Run(() => CreateHtmlTemplate(instance, personDataTemplate, paymentsData.ToString(), prohibitionsData.ToString(), qbchTemplate));
		}

		/// <summary>
		/// Builds exactly one person block from Client, not one per record, so Client and its FIO
		/// must be non-null. The name parts are joined with single spaces, and a null part
		/// interpolates as empty, leaving a doubled or trailing space. Each label is encoded
		/// together with its value. The payments and restrictions strings arrive already rendered
		/// and are substituted verbatim.
		/// </summary>
		private static string CreateHtmlTemplate(this QBCHData instance, string personDataTemplate, string paymentsData, string restrictionsData, string qbchTemplate)
		{
			StringBuilder sbPersonDatas = new StringBuilder();
			StringBuilder pdPersonDatas = new StringBuilder(personDataTemplate);
			string fio = $"{instance.Client.FIO.LastName} {instance.Client.FIO.FirstName} {instance.Client.FIO.MiddleName}";
			pdPersonDatas.Replace(CreateCode("FioWithAppendix"), Encode("ФИО: " + fio));
			// BirthDate becomes text through string concatenation, so its type's default ToString
			// applies here rather than the dd-MM-yyyy format used on the credit history page.
			pdPersonDatas.Replace(CreateCode("BirthDate"), Encode("Дата рождения: " + instance.Client.BirthDate));
			sbPersonDatas.Append(pdPersonDatas).AppendLine();

			StringBuilder sbQBCHTemplate = new StringBuilder(qbchTemplate);
			sbQBCHTemplate.Replace(CreateCode("PersonDatas"), sbPersonDatas.ToString());
			sbQBCHTemplate.Replace(CreateCode("PaymentsData"), paymentsData);
			sbQBCHTemplate.Replace(CreateCode("RestrictionsTable"), restrictionsData);

			return sbQBCHTemplate.ToString();
		}

		/// <summary>
		/// Synchronous counterpart of CreateHtmlTemplateAsync. It loads the sixteen fragment and
		/// page templates and renders them on the calling thread. Both paths share the private
		/// builder, so they produce the same output for the same templates.
		/// </summary>
		public static string CreateHtmlTemplate(this CreditHistory instance)
		{
			if (instance == null)
			{
				throw new ArgumentNullException(nameof(instance));
			}

			string accountDataTemplate = TemplateReader.ReadAccountDataTemplate();
			string addressDataTemplate = TemplateReader.ReadAddressDataTemplate();
			string addressDatasTemplate = TemplateReader.ReadAddressDatasTemplate();
			string aggregationDataTemplate = TemplateReader.ReadAggregationDataTemplate();
			string creditHistoryTemplate = TemplateReader.ReadCreditHistoryTemplate();
			string idDataTemplate = TemplateReader.ReadIdDataTemplate();
			string inquiryDataTemplate = TemplateReader.ReadInquiryDataTemplate();
			string mainPersonDataTemplate = TemplateReader.ReadMainPersonDataTemplate();
			string paymentTemplate = TemplateReader.ReadPaymentTemplate();
			string personDataTemplate = TemplateReader.ReadPersonDataTemplate();
			string requestDataTemplate = TemplateReader.ReadRequestDataTemplate();
			string requestResponseDataTemplate = TemplateReader.ReadRequestResponseDataTemplate();
			string businessDataTemplate = TemplateReader.ReadBusinessDataTemplate();
			string idDataTableHeadTemplate = TemplateReader.ReadIdDataTableHeadTemplate();
			string idDataCompanyTableHeadTemplate = TemplateReader.ReadIdDataCompanyTableHeadTemplate();
			string idDataCompanyTemplate = TemplateReader.ReadIdDataCompanyTemplate();

			return CreateHtmlTemplate(instance, accountDataTemplate, addressDataTemplate, addressDatasTemplate, aggregationDataTemplate, creditHistoryTemplate, idDataTemplate,
				inquiryDataTemplate, mainPersonDataTemplate, paymentTemplate, personDataTemplate, requestDataTemplate, requestResponseDataTemplate, businessDataTemplate,
				idDataTableHeadTemplate, idDataCompanyTableHeadTemplate, idDataCompanyTemplate);
		}

		/// <summary>
		/// Each template read is awaited one after another, not concurrently. The CPU-bound
		/// substitution then runs through Task.Run.
		/// </summary>
		public static async Task<string> CreateHtmlTemplateAsync(this CreditHistory instance)
		{
			if (instance == null)
			{
				throw new ArgumentNullException(nameof(instance));
			}

			string accountDataTemplate = await TemplateReader.ReadAccountDataTemplateAsync();
			string addressDataTemplate = await TemplateReader.ReadAddressDataTemplateAsync();
			string addressDatasTemplate = await TemplateReader.ReadAddressDatasTemplateAsync();
			string aggregationDataTemplate = await TemplateReader.ReadAggregationDataTemplateAsync();
			string creditHistoryTemplate = await TemplateReader.ReadCreditHistoryTemplateAsync();
			string idDataTemplate = await TemplateReader.ReadIdDataTemplateAsync();
			string inquiryDataTemplate = await TemplateReader.ReadInquiryDataTemplateAsync();
			string mainPersonDataTemplate = await TemplateReader.ReadMainPersonDataTemplateAsync();
			string paymentTemplate = await TemplateReader.ReadPaymentTemplateAsync();
			string personDataTemplate = await TemplateReader.ReadPersonDataTemplateAsync();
			string requestDataTemplate = await TemplateReader.ReadRequestDataTemplateAsync();
			string requestResponseDataTemplate = await TemplateReader.ReadRequestResponseDataTemplateAsync();
			string businessDataTemplate = await TemplateReader.ReadBusinessDataTemplateAsync();
			string idDataTableHeadTemplate = await TemplateReader.ReadIdDataTableHeadTemplateAsync();
			string idDataCompanyTableHeadTemplate = await TemplateReader.ReadIdDataCompanyTableHeadTemplateAsync();
			string idDataCompanyTemplate = await TemplateReader.ReadIdDataCompanyTemplateAsync();

			return await Task<string>.Run(() => CreateHtmlTemplate(instance, accountDataTemplate, addressDataTemplate, addressDatasTemplate, aggregationDataTemplate, creditHistoryTemplate, idDataTemplate,
				inquiryDataTemplate, mainPersonDataTemplate, paymentTemplate, personDataTemplate, requestDataTemplate, requestResponseDataTemplate, businessDataTemplate,
				idDataTableHeadTemplate, idDataCompanyTableHeadTemplate, idDataCompanyTemplate));
		}

		/// <summary>
		/// Renders each report section into its own builder, then splices all of them into
		/// creditHistoryTemplate. RequestResponseData, AggregationData and every collection read
		/// here must be non-null; empty collections just produce empty sections. Whether the
		/// subject is treated as a person or a company depends only on PersonDatas.Count, which
		/// selects the client header, the ID table head and the ID row template.
		/// </summary>
		private static string CreateHtmlTemplate(this CreditHistory instance, string accountDataTemplate, string addressDataTemplate, string addressDatasTemplate, string aggregationDataTemplate, string creditHistoryTemplate, string idDataTemplate,
				string inquiryDataTemplate, string mainPersonDataTemplate, string paymentTemplate, string personDataTemplate, string requestDataTemplate, string requestResponseDataTemplate, string businessDataTemplate,
				string idDataTableHeadTemplate, string idDataCompanyTableHeadTemplate, string idDataCompanyTemplate)
		{
			StringBuilder sbRequestResponseData = new StringBuilder(requestResponseDataTemplate);
			sbRequestResponseData.Replace(CreateCode("RequestCode"), Encode(instance.RequestResponseData.RequestCode) ?? NoData);
			sbRequestResponseData.Replace(CreateCode("MemberCode"), Encode(instance.RequestResponseData.MemberCode) ?? NoData);
			// A null ResponseDateTime renders NoData; any other value is written as day-month-year
			// with a 24-hour time.
			sbRequestResponseData.Replace(CreateCode("ResponseDateTime"), instance.RequestResponseData.ResponseDateTime?.ToString("dd-MM-yyyy HH:mm:ss") ?? NoData);

			StringBuilder sbPersonDatas = new StringBuilder();
			foreach (PersonData pd in instance.PersonDatas)
			{
				// Non-main persons keep this empty builder, so their #IsMain# token is replaced
				// with nothing. Only a main person gets the block with birth date and birth place.
				StringBuilder pdIsMain = new StringBuilder();
				if (pd.IsMain)
				{
					pdIsMain = new StringBuilder(mainPersonDataTemplate);
					pdIsMain.Replace(CreateCode("BirthDate"), pd.BirthDate?.ToString("dd-MM-yyyy") ?? NoData);
					pdIsMain.Replace(CreateCode("BirthPlace"), Encode(pd.BirthPlace) ?? NoData);
				}
				StringBuilder pdPersonDatas = new StringBuilder(personDataTemplate);
				pdPersonDatas.Replace(CreateCode("FioWithAppendix"), Encode(pd.FioWithAppendix) ?? NoData);
				pdPersonDatas.Replace(CreateCode("IsMain"), pdIsMain.ToString());
				sbPersonDatas.Append(pdPersonDatas).AppendLine();
			}
			// Only the last business entry is used. When one exists, it replaces the whole person
			// section built above, discarding those person blocks. BusinessName is encoded but has
			// no NoData fallback, and StringBuilder.Replace treats a null replacement as empty, so
			// a null name just removes the token.
			BusinessData bd = instance.BusinessDatas.LastOrDefault();
			if (bd != null)
			{
				sbPersonDatas = new StringBuilder(businessDataTemplate);
				sbPersonDatas.Replace(CreateCode("BusinessName"), Encode(bd.BusinessName));
			}

			string type;
			string header;
			string idDataTableHeadTemplateResult;
			// Any person record makes this a person report. With none, the page uses the
			// single-column company header and the company ID table head. The header markup is
			// inserted unencoded.
			if (0 < instance.PersonDatas.Count)
			{
				type = "физического лица";
				header = @"<th>ФИО</th>
						<th>Личные данные</th>";
				idDataTableHeadTemplateResult = idDataTableHeadTemplate;
			}
			else
			{
				type = "компании";
				header = "<th>Название</th>";
				idDataTableHeadTemplateResult = idDataCompanyTableHeadTemplate;
			}

			StringBuilder sbAggregationData = new StringBuilder(aggregationDataTemplate);
			// Nullable counts and dates fall back to NoData. The amount maps go through
			// ToOutString, which returns NoData for null and an empty string for an empty map.
			sbAggregationData.Replace(CreateCode("AccountsTotal"), instance.AggregationData.AccountsTotal?.ToString() ?? NoData);
			sbAggregationData.Replace(CreateCode("AccountsNegative"), instance.AggregationData.AccountsNegative?.ToString() ?? NoData);
			sbAggregationData.Replace(CreateCode("AccountsOpened"), instance.AggregationData.AccountsOpened?.ToString() ?? NoData);
			sbAggregationData.Replace(CreateCode("TotalLimits"), instance.AggregationData.TotalLimits.ToOutString());
			sbAggregationData.Replace(CreateCode("TotalPayment"), instance.AggregationData.TotalPayment.ToOutString());
			sbAggregationData.Replace(CreateCode("TotalBalance"), instance.AggregationData.TotalBalance.ToOutString());
			sbAggregationData.Replace(CreateCode("TotalLoan"), instance.AggregationData.TotalLoan.ToOutString());
			sbAggregationData.Replace(CreateCode("TotalLoanFailed"), instance.AggregationData.TotalLoanFailed.ToOutString());
			sbAggregationData.Replace(CreateCode("LastAccountOpened"), instance.AggregationData.LastAccountOpened?.ToString("dd-MM-yyyy") ?? NoData);
			sbAggregationData.Replace(CreateCode("FirstAccountOpened"), instance.AggregationData.FirstAccountOpened?.ToString("dd-MM-yyyy") ?? NoData);
			sbAggregationData.Replace(CreateCode("AllInquiries"), instance.AggregationData.AllInquiries?.ToString() ?? NoData);
			sbAggregationData.Replace(CreateCode("AllInquiriesLastMonth"), instance.AggregationData.AllInquiriesLastMonth?.ToString() ?? NoData);
			sbAggregationData.Replace(CreateCode("AllInquiriesLastTwoYears"), instance.AggregationData.AllInquiriesLastTwoYears?.ToString() ?? NoData);
			sbAggregationData.Replace(CreateCode("LastInquiryPerioud"), Encode(instance.AggregationData.LastInquiryPerioud) ?? NoData);
			sbAggregationData.Replace(CreateCode("RequestsCount"), instance.AggregationData.RequestsCount?.ToString() ?? NoData);
			sbAggregationData.Replace(CreateCode("LastRequestDate"), instance.AggregationData.LastRequestDate?.ToString("dd-MM-yyyy") ?? NoData);
			sbAggregationData.Replace(CreateCode("FirstRequestDate"), instance.AggregationData.FirstRequestDate?.ToString("dd-MM-yyyy") ?? NoData);
			sbAggregationData.Replace(CreateCode("RequestsRejectedCount"), instance.AggregationData.RequestsRejectedCount?.ToString() ?? NoData);
			sbAggregationData.Replace(CreateCode("RequestsSuccededCount"), instance.AggregationData.RequestsSuccededCount?.ToString() ?? NoData);
			sbAggregationData.Replace(CreateCode("RequestsDefaultedCount"), instance.AggregationData.RequestsDefaultedCount?.ToString() ?? NoData);
			sbAggregationData.Replace(CreateCode("BamkruptcyCount"), instance.AggregationData.BamkruptcyCount?.ToString() ?? NoData);
			sbAggregationData.Replace(CreateCode("LastBamkruptcyDate"), instance.AggregationData.LastBamkruptcyDate?.ToString("dd-MM-yyyy") ?? NoData);
			sbAggregationData.Replace(CreateCode("FinishedForLastFiveYears"), instance.AggregationData.FinishedForLastFiveYears?.ToString() ?? NoData);

			StringBuilder sbIdDatas = new StringBuilder();
			foreach (IdData idData in instance.IdDatas)
			{
				// Checked for each row, but the value does not change during the loop, so every ID
				// row uses the layout that matches the header chosen above.
				if (0 < instance.PersonDatas.Count)
				{
					StringBuilder id = new StringBuilder(idDataTemplate);
					id.Replace(CreateCode("PassportSerNum"), Encode(idData.PassportSerNum) ?? NoData);
					id.Replace(CreateCode("PassportWhen"), idData.PassportWhen?.ToString("dd-MM-yyyy") ?? NoData);
					id.Replace(CreateCode("PassportWho"), Encode(idData.PassportWho) ?? NoData);
					id.Replace(CreateCode("LastUpdateDate"), idData.LastUpdateDate?.ToString("dd-MM-yyyy") ?? NoData);
					sbIdDatas.Append(id).AppendLine();
				}
				else
				{
					StringBuilder idDataCompany = new StringBuilder(idDataCompanyTemplate);
					idDataCompany.Replace(CreateCode("DocNum"), Encode(idData.PassportSerNum) ?? NoData);
					// The issue date is shown only if its year is later than the year of
					// MinSystemDate. A null date, or one in that year or earlier, renders NoData.
					// The company layout also shows IdTypeText as the document kind, which the
					// person layout does not.
					if (idData.PassportWhen != null && idData.PassportWhen.Value.Year > OBBELOR.Libs.DateTime2.MinSystemDate.Year)
					{
						idDataCompany.Replace(CreateCode("DocIssueDate"), idData.PassportWhen.Value.ToString("dd-MM-yyyy"));
					}
					else
					{
						idDataCompany.Replace(CreateCode("DocIssueDate"), NoData);
					}
					idDataCompany.Replace(CreateCode("DocKind"), Encode(idData.IdTypeText) ?? NoData);
					sbIdDatas.Append(idDataCompany).AppendLine();
				}
			}

			StringBuilder sbAddressDatas = new StringBuilder();
			// LINQ GroupBy yields groups in the order their keys first appear and keeps each
			// group's original element order, so address sections follow input order. A null
			// AddressTypeCode forms its own group.
			foreach (IGrouping<string, AddressData> iAddressDatas in instance.AddressDatas.GroupBy(ad => ad.AddressTypeCode))
			{
				List<AddressData> addressDataList = iAddressDatas.ToList();
				StringBuilder sbAddressData = new StringBuilder();
				foreach (AddressData aData in addressDataList)
				{
					StringBuilder ad = new StringBuilder(addressDataTemplate);
					ad.Replace(CreateCode("AddressValue"), Encode(aData.AddressValue) ?? NoData);
					ad.Replace(CreateCode("Country"), Encode(aData.Country) ?? NoData);
					ad.Replace(CreateCode("Region"), Encode(aData.Region) ?? NoData);
					ad.Replace(CreateCode("District"), Encode(aData.District) ?? NoData);
					ad.Replace(CreateCode("AddressDate"), aData.AddressDate?.ToString("dd-MM-yyyy") ?? NoData);
					sbAddressData.Append(ad).AppendLine();
				}
				StringBuilder ads = new StringBuilder(addressDatasTemplate);
				// Groups are never empty, so index 0 exists. The heading uses the first entry's
				// AddressType and falls back to the group code when that is null. For example,
				// entries with codes 1, 2, 1 give two sections, and the first holds two rows.
				ads.Replace(CreateCode("AddressType"), Encode(addressDataList[0].AddressType ?? iAddressDatas.Key) ?? NoData);
				ads.Replace(CreateCode("AddressDatas"), sbAddressData.ToString());
				sbAddressDatas.Append(ads).AppendLine();
			}

			StringBuilder sbAccountDatas = new StringBuilder();
			// Row counter for striping. It is read before it is incremented, so rows 0, 2 and 4
			// get the grey-block class and rows 1 and 3 get none.
			int i = 0;
			foreach (AccountData acnd in instance.AccountDatas)
			{
				StringBuilder sbPayment = new StringBuilder();
				// One cell per item returned by PaymentTimeCreator for this account. Each cell's
				// color class, text and month are encoded, and the joined cells replace the
				// account's #Payments# token.
				foreach (PaymentTime p in PaymentTimeCreator.CreatePayments(acnd))
				{
					StringBuilder paymentCell = new StringBuilder(paymentTemplate);
					paymentCell.Replace(CreateCode("ColorClass"), Encode(p.ColorClass) ?? NoData);
					paymentCell.Replace(CreateCode("Text"), Encode(p.Text) ?? NoData);
					paymentCell.Replace(CreateCode("Month"), Encode(p.Month) ?? NoData);
					sbPayment.Append(paymentCell).AppendLine();
				}
				// Text fields are encoded with a NoData fallback, and dates use day-month-year.
				StringBuilder ad = new StringBuilder(accountDataTemplate);
				ad.Replace(CreateCode("IsGrey"), i++ % 2 == 0 ? " class=\"grey-block\"" : "");
				ad.Replace(CreateCode("Type"), Encode(acnd.Type) ?? NoData);
				ad.Replace(CreateCode("Relation"), Encode(acnd.Relation) ?? NoData);
				ad.Replace(CreateCode("AggreementLimitAmountWithCurrency"), Encode(acnd.AggreementLimitAmountWithCurrency) ?? NoData);
				ad.Replace(CreateCode("AggreementFullCostAmount"), Encode(acnd.AggreementFullCostAmount) ?? NoData);
				ad.Replace(CreateCode("AggreementFinalPaymentDate"), acnd.AggreementFinalPaymentDate?.ToString("dd-MM-yyyy") ?? NoData);
				ad.Replace(CreateCode("AggreementFinalPaymentDatePercents"), acnd.AggreementFinalPaymentDatePercents?.ToString("dd-MM-yyyy") ?? NoData);
				ad.Replace(CreateCode("AggreementPaymentType"), Encode(acnd.AggreementPaymentType) ?? NoData);
				ad.Replace(CreateCode("AggreementPaymentTypePercents"), Encode(acnd.AggreementPaymentTypePercents) ?? NoData);
				ad.Replace(CreateCode("StateOpenDate"), acnd.StateOpenDate?.ToString("dd-MM-yyyy") ?? NoData);
				ad.Replace(CreateCode("StateStatus"), Encode(acnd.StateStatus) ?? NoData);
				ad.Replace(CreateCode("StateStatusDate"), acnd.StateStatusDate?.ToString("dd-MM-yyyy") ?? NoData);
				ad.Replace(CreateCode("StateLastPaymentDate"), acnd.StateLastPaymentDate?.ToString("dd-MM-yyyy") ?? NoData);
				ad.Replace(CreateCode("StateFullAcomplished"), Encode(acnd.StateFullAcomplished) ?? NoData);
				ad.Replace(CreateCode("StateLastUpdateDate"), acnd.StateLastUpdateDate?.ToString("dd-MM-yyyy") ?? NoData);
				ad.Replace(CreateCode("BalanceTotalPaymentAmountWithCurrency"), Encode(acnd.BalanceTotalPaymentAmountWithCurrency) ?? NoData);
				ad.Replace(CreateCode("BalanceArrearsAmountWithCurrency"), Encode(acnd.BalanceArrearsAmountWithCurrency) ?? NoData);
				ad.Replace(CreateCode("BalanceFailedAmountWithCurrency"), Encode(acnd.BalanceFailedAmountWithCurrency) ?? NoData);
				ad.Replace(CreateCode("BalanceNextPaymentAmountWithCurrency"), Encode(acnd.BalanceNextPaymentAmountWithCurrency) ?? NoData);
				ad.Replace(CreateCode("CollateralType"), Encode(acnd.CollateralType) ?? NoData);
				ad.Replace(CreateCode("CollateralValue"), Encode(acnd.CollateralValue) ?? NoData);
				ad.Replace(CreateCode("CollateralValueDate"), acnd.CollateralValueDate?.ToString("dd-MM-yyyy") ?? NoData);
				ad.Replace(CreateCode("CollateralValueDateDue"), acnd.CollateralValueDateDue?.ToString("dd-MM-yyyy") ?? NoData);
				ad.Replace(CreateCode("GuarantorValue"), Encode(acnd.GuarantorValue) ?? NoData);
				ad.Replace(CreateCode("GuarantorSummWithCurrency"), Encode(acnd.GuarantorSummWithCurrency) ?? NoData);
				ad.Replace(CreateCode("GuarantorDateDue"), acnd.GuarantorDateDue?.ToString("dd-MM-yyyy") ?? NoData);
				ad.Replace(CreateCode("BankGuarantorValue"), Encode(acnd.BankGuarantorValue) ?? NoData);
				ad.Replace(CreateCode("BankGuarantorSummWithCurrency"), Encode(acnd.BankGuarantorSummWithCurrency) ?? NoData);
				ad.Replace(CreateCode("BankGuarantorDateDue"), acnd.BankGuarantorDateDue?.ToString("dd-MM-yyyy") ?? NoData);
				ad.Replace(CreateCode("BankGuarantorSpecialCases"), Encode(acnd.BankGuarantorSpecialCases) ?? NoData);
				ad.Replace(CreateCode("PaymentsTotalCount"), acnd.PaymentsTotalCount.ToString() ?? NoData);
				ad.Replace(CreateCode("PaymentFailsTotal"), acnd.PaymentFailsTotal.ToString() ?? NoData);
				ad.Replace(CreateCode("PaymentFails1"), acnd.PaymentFails1?.ToString() ?? NoData);
				ad.Replace(CreateCode("PaymentFails2"), acnd.PaymentFails2?.ToString() ?? NoData);
				ad.Replace(CreateCode("PaymentFails3"), acnd.PaymentFails3?.ToString() ?? NoData);
				ad.Replace(CreateCode("Payments"), sbPayment.ToString());
				sbAccountDatas.Append(ad).AppendLine();
			}

			StringBuilder sbRequestDatas = new StringBuilder();
			// One row per request, in input order. Text fields are encoded, and any null text or
			// date becomes NoData.
			foreach (RequestData rData in instance.RequestDatas)
			{
				StringBuilder sbRequestData = new StringBuilder(requestDataTemplate);
				sbRequestData.Replace(CreateCode("RequestNumber"), Encode(rData.RequestNumber) ?? NoData);
				sbRequestData.Replace(CreateCode("RequestDate"), rData.RequestDate?.ToString("dd-MM-yyyy") ?? NoData);
				sbRequestData.Replace(CreateCode("LenderType"), Encode(rData.LenderType) ?? NoData);
				sbRequestData.Replace(CreateCode("ObligationType"), Encode(rData.ObligationType) ?? NoData);
				sbRequestData.Replace(CreateCode("CreditType"), Encode(rData.CreditType) ?? NoData);
				sbRequestData.Replace(CreateCode("CommunicationType"), Encode(rData.CommunicationType) ?? NoData);
				sbRequestData.Replace(CreateCode("SuccessType"), Encode(rData.SuccessType) ?? NoData);
				sbRequestData.Replace(CreateCode("SuccessDueDate"), rData.SuccessDueDate?.ToString("dd-MM-yyyy") ?? NoData);
				sbRequestData.Replace(CreateCode("RejectAmountWithCurrency"), Encode(rData.RejectAmountWithCurrency) ?? NoData);
				sbRequestData.Replace(CreateCode("RejectDate"), rData.RejectDate?.ToString("dd-MM-yyyy") ?? NoData);
				sbRequestData.Replace(CreateCode("RejectReason"), Encode(rData.RejectReason) ?? NoData);
				sbRequestData.Replace(CreateCode("SuccessCreditType"), Encode(rData.SuccessCreditType) ?? NoData);
				sbRequestData.Replace(CreateCode("AggreementNumber"), Encode(rData.AggreementNumber) ?? NoData);
				sbRequestData.Replace(CreateCode("CreditDefaultType"), Encode(rData.CreditDefaultType) ?? NoData);
				sbRequestData.Replace(CreateCode("CreditFinished"), Encode(rData.CreditFinished) ?? NoData);
				sbRequestDatas.Append(sbRequestData).AppendLine();
			}

			StringBuilder sbInquiryDatas = new StringBuilder();
			// One row per inquiry with its period, purpose and amount text, each encoded with a
			// NoData fallback.
			foreach (InquiryData inData in instance.InquiryDatas)
			{
				StringBuilder id = new StringBuilder(inquiryDataTemplate);
				id.Replace(CreateCode("Perioud"), Encode(inData.Perioud) ?? NoData);
				id.Replace(CreateCode("Purpose"), Encode(inData.Purpose) ?? NoData);
				id.Replace(CreateCode("AmountWIthCurrency"), Encode(inData.AmountWIthCurrency) ?? NoData);
				sbInquiryDatas.Append(id).AppendLine();
			}

			// Each section token is replaced wherever it appears in the page template; a token the
			// template lacks simply drops that section. Type and header are raw text and markup.
			// The sections already hold encoded data and are inserted verbatim, so no value is
			// encoded twice.
			StringBuilder sb = new StringBuilder(creditHistoryTemplate);
			sb.Replace(CreateCode("RequestResponseData"), sbRequestResponseData.ToString());
			sb.Replace(CreateCode("ClientInfoType"), type);
			sb.Replace(CreateCode("ClientInfoTableHeader"), header);
			sb.Replace(CreateCode("PersonDatas"), sbPersonDatas.ToString());
			sb.Replace(CreateCode("AggregationData"), sbAggregationData.ToString());
			sb.Replace(CreateCode("IdDataTableHead"), idDataTableHeadTemplateResult);
			sb.Replace(CreateCode("IdDatas"), sbIdDatas.ToString());
			sb.Replace(CreateCode("AddressDatas"), sbAddressDatas.ToString());
			sb.Replace(CreateCode("AccountDatas"), sbAccountDatas.ToString());
			sb.Replace(CreateCode("RequestDatas"), sbRequestDatas.ToString());
			sb.Replace(CreateCode("InquiryDatas"), sbInquiryDatas.ToString());

			return sb.ToString();
		}
	}
}
