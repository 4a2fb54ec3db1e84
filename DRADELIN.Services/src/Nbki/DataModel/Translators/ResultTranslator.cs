/*
 * Converts parsed credit-report responses into the service's output models.
 * MakeCreditHistoryResult rejects replies that carry errors, creates a CreditHistory, and passes
 * each part of the report to a private extension helper. Each helper maps its source entries,
 * drops null results and appends them to a list that the result object already holds. Aggregate
 * figures come from the report's calc block when it is present and are otherwise computed from the
 * account list. The two MakeQBCHResult overloads copy payment entries, and in the newer response
 * shape also restrictions, into a QBCHData, and they reject responses that have no payments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs;
using DRADELIN.Services.Nbki.DataModel.SimpleModel.ModelsQBCH;
using DRADELIN.Services.Nbki.DataModel.SimpleModel.Out;
using DRADELIN.Services.Nbki.DataModel.SimpleModel.Out.Base;

namespace DRADELIN.Services.Nbki.DataModel.Translators
{
    public static class ResultTranslator
    {
        /// <summary>
        /// Adds amounts into a dictionary keyed by currency code, so repeated codes accumulate. For
        /// example, entries {RUB,100,specified}, {RUB,50,specified} and {USD,unspecified} leave RUB
        /// at 150 and USD at 0. Entries with a null code are skipped. A null values sequence leaves
        /// the dictionary unchanged, and a null dictionary throws.
        /// </summary>
        private static void ExtractTotalAmounts(this Dictionary<string, decimal> instance, IEnumerable<CurrencyCode> values)
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));
            if (values == null) return;
            foreach (var item in values)
            {
                if (item?.Code == null) continue;
                // The key must exist before the += below, because the Dictionary indexer throws
                // KeyNotFoundException when it reads a missing key. A currency whose value is
                // unspecified still gets a zero entry.
                if (!instance.ContainsKey(item.Code)) instance[item.Code] = 0.0m;
                if (item.ValueSpecified) instance[item.Code] += item.Value;
            }
        }
        /// <summary>
        /// Fills the requestor member code from the request. It takes the control number and issue
        /// time from preply when its report has a calc block, and from preply2 otherwise.
        /// </summary>
        private static void ExtractRequestResponseData(this RequestResponseData instance, ProductType data)
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));
            // Each level of the chain is null-conditional, so a missing level produces null
            // instead of an exception.
            instance.MemberCode = data?.prequest?.req?.RequestorReq?.MemberCode;
            instance.RequestCode = (data?.preply?.report?.calc != null ?
                data?.preply?.report?.inqControlNum : data?.preply2?.report?.inqControlNum);
            // The two branches read the time differently. The preply2 value is copied as it is,
            // while the calc value goes through ExtractDateTime together with its specified flag.
            instance.ResponseDateTime = data?.preply?.report?.calc == null ? 
                data?.preply2?.report?.reportIssueDateTime
                : ExtractionUtils.ExtractDateTime(data?.preply?.report?.calc?.reportIssueDateTimeSpecified, 
                                                  data?.preply?.report?.calc?.reportIssueDateTime);
        }
        /// <summary>
        /// Has two paths, chosen by whether calc is null. Without calc, the figures are computed
        /// from dataReport's accounts and inquiries. AccountsNegative, TotalLimits, TotalPayment
        /// and the request and bankruptcy fields are not touched on that path. With calc, the
        /// bureau's precomputed totals are copied.
        /// </summary>
        private static void ExtractAggregationData(this SimpleModel.Out.Calc instance, CreditReport dataReport, Calculations data)
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));
            if (data == null)
            {
                // When AccountReply is null these counts and sums become null through ?., and they
                // do not become zero.
                instance.AccountsTotal = dataReport?.AccountReply?.Count();
                // An account is counted as opened only when its rating text equals this exact
                // literal, so any other spelling or casing is not counted.
                instance.AccountsOpened = dataReport?.AccountReply?.Count(x => x.accountRatingText
                                                                               == "Активный");
                instance.BalanceTotalBalance = dataReport?.AccountReply?.Sum(x =>
                                                            ExtractionUtils.ExtractDecimal(x.curBalanceAmt));
                instance.BalanceTotalLoan = dataReport?.AccountReply?.Sum(x =>
                                                       ExtractionUtils.ExtractDecimal(x.amtOutstanding));
                instance.BalanceTotalLoanFailed = dataReport?.AccountReply?.Sum(x =>
                                                            ExtractionUtils.ExtractDecimal(x.amtPastDue));
                // On this path each per-currency dictionary gets a single entry holding the whole
                // sum, filed under the first account's currency code. For example, balances of 100
                // and 200 with a first account in RUB give TotalBalance["RUB"] = 300. A null sum
                // is stored as 0.
                ExtractTotalAmounts(instance.TotalBalance, new List<CurrencyCode>
                {
                    new CurrencyCode
                    {
                        Code = dataReport?.AccountReply?.FirstOrDefault()?.currencyCode ?? "",
                        ValueSpecified = true,
                        Value = instance.BalanceTotalBalance == null ? 0.0m : instance.BalanceTotalBalance.Value
                    }
                });
                ExtractTotalAmounts(instance.TotalLoan, new List<CurrencyCode>
                {
                    new CurrencyCode
                    {
                        Code = dataReport?.AccountReply?.FirstOrDefault()?.currencyCode ?? "",
                        ValueSpecified = true,
                        Value = instance.BalanceTotalLoan == null ? 0.0m : instance.BalanceTotalLoan.Value
                    }
                });
                ExtractTotalAmounts(instance.TotalLoanFailed, new List<CurrencyCode>
                {
                    new CurrencyCode
                    {
                        Code = dataReport?.AccountReply?.FirstOrDefault()?.currencyCode ?? "",
                        ValueSpecified = true,
                        Value = instance.BalanceTotalLoanFailed == null ? 0.0m : instance.BalanceTotalLoanFailed.Value
                    }
                });
                // First and last are taken by position in the list. They are not found by
                // comparing the opening dates.
                instance.FirstAccountOpened = dataReport?.AccountReply?.FirstOrDefault()?.openedDt;
                instance.LastAccountOpened = dataReport?.AccountReply?.LastOrDefault()?.openedDt;
                instance.AllInquiries = dataReport?.InquiryReply?.Count();
            }
            else
            {
                // Unlike the computed path, the multi-currency totals here go through
                // ExtractTotalAmounts entry by entry, so each currency keeps its own sum.
                instance.AccountsTotal = ExtractionUtils.ExtractInt(data.totalAccts);
                instance.AccountsNegative = ExtractionUtils.ExtractInt(data.negativeRating);
                instance.AccountsOpened = ExtractionUtils.ExtractInt(data.totalActiveBalanceAccounts);
                ExtractTotalAmounts(instance.TotalLimits, data?.totalHighCredit);
                ExtractTotalAmounts(instance.TotalPayment, data?.totalScheduledPaymnts);
                ExtractTotalAmounts(instance.TotalBalance, data?.totalCurrentBalance);
                ExtractTotalAmounts(instance.TotalLoan, data?.totalOutstandingBalance);
                ExtractTotalAmounts(instance.TotalLoanFailed, data?.totalPastDueBalance);
                instance.FirstAccountOpened = ExtractionUtils.ExtractDateTime(data?.oldestSpecified, data?.oldest);
                instance.LastAccountOpened = ExtractionUtils.ExtractDateTime(data?.mostRecentAccSpecified, data?.mostRecentAcc);
                instance.AllInquiries = ExtractionUtils.ExtractInt(data.totalInquiries);
                instance.AllInquiriesLastMonth = ExtractionUtils.ExtractInt(data.recentInquiries);
                instance.AllInquiriesLastTwoYears = ExtractionUtils.ExtractInt(data.collectionsInquiries);
                instance.LastInquiryPerioud = data?.mostRecentInqText;
                instance.RequestsCount = ExtractionUtils.ExtractInt(data.totalIPRecords);
                instance.FirstRequestDate = ExtractionUtils.ExtractDateTime(data?.oldestLoanAppDtSpecified, data?.oldestLoanAppDt);
                instance.LastRequestDate = ExtractionUtils.ExtractDateTime(data?.mostRecentLoanAppDtSpecified, data?.mostRecentLoanAppDt);
                instance.RequestsRejectedCount = ExtractionUtils.ExtractInt(data.totalRejectedIPRecords);
                instance.RequestsSuccededCount = ExtractionUtils.ExtractInt(data.totalApprovedIPRecords);
                instance.RequestsDefaultedCount = ExtractionUtils.ExtractInt(data.totalDefaultFlagIPRecords);
                instance.BamkruptcyCount = ExtractionUtils.ExtractInt(data.totalBankruptcies);
                instance.LastBamkruptcyDate = ExtractionUtils.ExtractDateTime(data?.mostRecentBankruptcySpecified, data?.mostRecentBankruptcy);
                instance.FinishedForLastFiveYears = ExtractionUtils.ExtractInt(data.totalClosedBankruptcies);
            }
        }
        /// <summary>
        /// Maps one account to AccountData and returns null for a null account. Each date is passed
        /// with its specified flag so that ExtractDateTime can tell an unset value from a real one.
        /// Numeric text fields go through ExtractDecimal or ExtractInt.
        /// </summary>
        private static AccountData ExtractAccountData(this Account instance)
        {
            if (instance == null) return null;
            var result = new AccountData
            {
                Type = instance.acctTypeText,
                Relation = instance.ownerIndicText,
				Currency = instance.currencyCode,

				AggreementLimitAmount = ExtractionUtils.ExtractDecimal(instance.creditLimit),
				AggreementFullCostAmount = instance.creditTotalAmt,
				AggreementFinalPaymentDate = ExtractionUtils.ExtractDateTime(instance.paymentDueDateSpecified, instance.paymentDueDate),
				AggreementFinalPaymentDatePercents = ExtractionUtils.ExtractDateTime(instance.interestPaymentDueDateSpecified, instance.interestPaymentDueDate),
				AggreementPaymentType = instance.paymtFreqText,
				AggreementPaymentTypePercents = instance.interestPaymentFrequencyText,

				StateOpenDate = ExtractionUtils.ExtractDateTime(instance.openedDtSpecified, instance.openedDt),
				StateStatus = instance.accountRatingText,
				StateStatusCode = ExtractionUtils.ExtractInt(instance.accountRating),
				StateStatusDate = ExtractionUtils.ExtractDateTime(instance.accountRatingDateSpecified, instance.accountRatingDate),
				StateLastPaymentDate = ExtractionUtils.ExtractDateTime(instance.lastPaymtDtSpecified, instance.lastPaymtDt),
				StateFullAcomplished =  null,
				StateLastUpdateDate = ExtractionUtils.ExtractDateTime(instance.lastUpdatedDtSpecified, instance.lastUpdatedDt),

				BalanceTotalPaymentAmount = ExtractionUtils.ExtractDecimal(instance.curBalanceAmt),
				BalanceArrearsAmount = ExtractionUtils.ExtractDecimal(instance.amtOutstanding),
				BalanceFailedAmount = ExtractionUtils.ExtractDecimal(instance.amtPastDue),
				BalanceNextPaymentAmount = ExtractionUtils.ExtractDecimal(instance.termsAmt),

				CollateralType = instance.collateral2Text,
				CollateralValue = instance.collateralValue,
				CollateralValueDate = ExtractionUtils.ExtractDateTime(instance.collateralDateSpecified, instance.collateralDate),
				CollateralValueDateDue = ExtractionUtils.ExtractDateTime(instance.collateralExpirationDateSpecified,instance.collateralExpirationDate),

				GuarantorSumm = ExtractionUtils.ExtractDecimal(instance.guaranteeAmt),
				GuarantorValue = instance.guaranteeVolumeCodeText,
				GuarantorDateDue = ExtractionUtils.ExtractDateTime(instance.guaranteeTermSpecified, instance.guaranteeTerm),

				BankGuarantorSumm = ExtractionUtils.ExtractDecimal(instance.bankGuaranteeAmt),
				BankGuarantorValue = instance.bankGuaranteeVolumeCodeText,
				BankGuarantorDateDue = ExtractionUtils.ExtractDateTime(instance.bankGuaranteeTermSpecified, instance.bankGuaranteeTerm),
				BankGuarantorSpecialCases = instance.bankGuaranteeIndicatorCodeText,

				PaymentFails1 = ExtractionUtils.ExtractInt(instance.numDays30),
				PaymentFails2 = ExtractionUtils.ExtractInt(instance.numDays60),
				PaymentFails3 = ExtractionUtils.ExtractInt(instance.numDays90),

			};

			// Each character of the payment pattern string becomes one payment entry, in string
			// order, through PaymenTimeUtils.ToPaymentTime. A null pattern is treated as empty, so
			// no entries are added.
			result.Payments.AddRange((instance.paymtPat ?? "").Select(PaymenTimeUtils.ToPaymentTime));

			return result;
        }
        /// <summary>
        /// Appends the mapped accounts to the existing list without clearing it. Null accounts map
        /// to null and are filtered out. A null array leaves the list as it is.
        /// </summary>
        private static void ExtractAccountDatas(this List<AccountData> instance, Account[] data)
        {
            if (instance == null) throw new ArgumentNullException(nameof(data));
            if (data == null) return;
            instance.AddRange(data.Select(ExtractAccountData).Where(item => item != null));
        }
        /// <summary>
        /// Builds AddressData from one address. The postal code, city, street and house parts are
        /// joined with single spaces in this fixed order to form AddressValue.
        /// </summary>
        private static AddressData ExtractAddressData(this Address instance)
        {
            if (instance == null) return null;
            return new AddressData
            {
                AddressType = instance.addressTypeText,
                AddressTypeCode = instance.addressType,
                AddressValue = ExtractionUtils.ExtractCompositeString(" ", new [] { instance.postal,
                                                    instance.city, instance.street, instance.streetTypeText, 
                                                    instance.houseNumber, instance.block, instance.building,
                                                    instance.apartment }),
                Country = instance.countryCodeText,
                Region = instance.provText,
                District = instance.district,
                AddressDate = ExtractionUtils.ExtractDateTime(instance.fileSinceDtSpecified, instance.fileSinceDt)
            };
        }
        /// <summary>
        /// Appends the mapped addresses in array order, skipping null entries, and does nothing for
        /// a null array.
        /// </summary>
        private static void ExtractAddressDatas(this List<AddressData> instance, Address[] data)
        {
            if (instance == null) throw new ArgumentNullException(nameof(data));
            if (data == null) return;
            instance.AddRange(data.Select(ExtractAddressData).Where(item => item != null));
        }
        /// <summary>
        /// The shared counter decides IsMain, because only the call that sees index 0 sets it true,
        /// and every call that maps a person advances it. A null person returns before the
        /// increment, so it does not use up the main slot. The first non-null person becomes main.
        /// </summary>
        private static PersonData ExtractPersonData(this Person instance, ref int index)
        {
            if (instance == null) return null;
            return new PersonData
            {
                Fio = ExtractionUtils.ExtractCompositeString(" ", new [] { instance.name1, instance.first, instance.paternal }),
                BirthDate = ExtractionUtils.ExtractDateTime(instance.birthDtSpecified, instance.birthDt),
                BirthPlace = instance.placeOfBirth,
                IsMain = index++ == 0
            };
        }
        private static void ExtractPersonDatas(this List<PersonData> instance, Person[] data)
        {
            if (instance == null) throw new ArgumentNullException(nameof(data));
            if (data == null) return;
            // The lambda captures this local and passes it by reference, so all persons share one
            // counter. AddRange enumerates the Select once, so the counter advances in array
            // order.
            var index = 0;
            instance.AddRange(data.Select(item => item.ExtractPersonData(ref index)).Where(item => item != null));
        }
        /// <summary>
        /// Maps one identity document and joins the series and the number with a space into
        /// PassportSerNum.
        /// </summary>
        private static IdData ExtractIdData(this Id instance)
        {
            if (instance == null) return null;
            return new IdData
            {
                LastUpdateDate = ExtractionUtils.ExtractDateTime(instance.fileSinceDtSpecified, instance.fileSinceDt),
                PassportSerNum = ExtractionUtils.ExtractCompositeString(" ", new [] { instance.seriesNumber,
                                                    instance.idNum }),
                PassportWhen = ExtractionUtils.ExtractDateTime(instance.issueDateSpecified, instance.issueDate),
                PassportWho = instance.issueAuthority,
                IdTypeText = instance.idTypeText
            };
        }
        /// <summary>
        /// Appends the mapped documents in array order, skipping null entries, and does nothing for
        /// a null array.
        /// </summary>
        private static void ExtractIdDatas(this List<IdData> instance, Id[] data)
        {
            if (instance == null) throw new ArgumentNullException(nameof(data));
            if (data == null) return;
            instance.AddRange(data.Select(ExtractIdData).Where(item => item != null));
        }
        /// <summary>
        /// Copies the inquiry fields one to one without conversion. It returns null for a null
        /// inquiry.
        /// </summary>
        private static InquiryData ExtractInjuryData(this Inquiry instance)
        {
            if (instance == null) return null;
            return new InquiryData
            {
                Perioud = instance.inquiryPeriod,
                Purpose = instance.inqPurposeText,
                Currency = instance.currencyCode,
                Amount = instance.inqAmount,
                InquryDate = instance.inquiryDt
            };
        }
        /// <summary>
        /// Orders inquiries so that those with a real date come first in ascending order, followed
        /// by those dated at or before MinSystemDate. For example, dates D2, unset and D1 with D1
        /// earlier than D2 end up as D1, D2, unset.
        /// </summary>
        private static void ExtractInjuryDatas(this List<InquiryData> instance, Inquiry[] data)
        {
            if (instance == null) throw new ArgumentNullException(nameof(data));
            if (data == null) return;
            // The mapped sequence is materialised once, so that the two filters below do not run
            // the mapping twice.
            var f = data.Select(ExtractInjuryData).Where(item => item != null).ToList();
            instance.AddRange(f.Where(x => x.InquryDate > OBBELOR.Libs.DateTime2.MinSystemDate).OrderBy(x => x.InquryDate));
            // Entries at or before MinSystemDate keep their original relative order, because no
            // sort is applied to them.
            instance.AddRange(f.Where(x => x.InquryDate <= OBBELOR.Libs.DateTime2.MinSystemDate));
        }
        private static void ExtractRequestDatas(this List<RequestData> instance, InformationPart[] data)
        {
            if (instance == null) throw new ArgumentNullException(nameof(data));
        }
        private static void ExtractBankruptcyDatas(this List<BankruptcyData> instance, ConsumerBankruptcy[][] data)
        {
            if (instance == null) throw new ArgumentNullException(nameof(data));
        }
        /// <summary>
        /// Keeps only the business name of each non-null entry. It does nothing for a null array.
        /// </summary>
        private static void ExtractBusinessData(this List<BusinessData> instance, Business[] data)
        {
            if (instance == null) throw new ArgumentNullException(nameof(data));
            if (data == null) return;
            instance.AddRange(data.Where(x => x != null).Select(x => new BusinessData { BusinessName = x.businessName }));
        }

        /// <summary>
        /// Throws ArgumentNullException when data or its preply is null. Any entry in preply.err
        /// turns the whole call into an NbkiResponseException. A null report reaches every helper
        /// as null, so the lists stay empty, and aggregation takes the computed path with null
        /// counts and zero currency entries.
        /// </summary>
        public static CreditHistory MakeCreditHistoryResult(ProductType data)
        {
            if (data?.preply == null) throw new ArgumentNullException(nameof(data));
            var errs = data.preply.err;
            // A null err array makes the comparison false, so the check passes. For errors with
            // texts A and B the message is "A", a newline, "B", a newline, and a null text becomes
            // an empty line.
            if (errs?.Length > 0) throw new NbkiResponseException(errs.Aggregate(new System.Text.StringBuilder(),
                    (sb, err) => sb.Append(err?.Text ?? "").Append(Environment.NewLine)).ToString());

            var result = new CreditHistory();
            // The helpers are extension methods called in static form. Each one throws if
            // CreditHistory leaves the collection passed to it null.
            ExtractBusinessData(result.BusinessDatas, data.preply.report?.BusinessReply);
            ExtractRequestResponseData(result.RequestResponseData, data);
            // Passing calc as the last argument selects the aggregation path. When calc is null
            // the counts are computed from the report's own lists.
            ExtractAggregationData(result.AggregationData, data.preply?.report, data.preply?.report?.calc);
            ExtractAccountDatas(result.AccountDatas, data.preply.report?.AccountReply);
            ExtractAddressDatas(result.AddressDatas, data.preply.report?.AddressReply);
            ExtractPersonDatas(result.PersonDatas, data.preply.report?.PersonReply);
            ExtractIdDatas(result.IdDatas, data.preply.report?.IdReply);
            ExtractInjuryDatas(result.InquiryDatas, data.preply.report?.InquiryReply);
            ExtractRequestDatas(result.RequestDatas, data.preply.report?.InformationPartReply);
            ExtractBankruptcyDatas(result.BankruptcyDatas, data.preply.report?.ConsumerBankruptcyReply);
            return result;
        }
        /// <summary>
        /// Requires a response whose payment list exists and is not empty. Otherwise it throws
        /// ArgumentNullException, even when data itself is not null. Each payment must carry
        /// PaymentInner, because its fields are read without a null check.
        /// </summary>
        public static QBCHData MakeQBCHResult(Response data)
        {
            if (data?.Info?.ResponseData?.Responsibilities?.Data?.Payments == null ||
                data.Info?.ResponseData?.Responsibilities?.Data?.Payments.Count == 0)
                throw new ArgumentNullException(nameof(data));

            var result = new QBCHData();
            result.Client = data.Info.Client;
            result.Payments = new List<PaymentData>();
            // Prohibitions is always created here, so callers get an empty list when the response
            // has no restrictions.
            result.Prohibitions = new List<ProhibitionData>();

            foreach (var item in data.Info.ResponseData.Responsibilities.Data.Payments)
            {
                result.Payments.Add(new PaymentData
                {
                    ContractId = item.ContractId,
                    Currency = item.PaymentInner.Currency,
                    DatePayment = item.PaymentInner.DatePayment,
                    Value = item.PaymentInner.Value
                });
            }

            // The ?. chain makes the comparison false when Restrictions or its Data is null, which
            // skips the loop.
            if (data.Info.ResponseData.Restrictions?.Data?.Count > 0)
                foreach (var item in data.Info.ResponseData.Restrictions.Data)
                {
                    result.Prohibitions.Add(new ProhibitionData
                    {
                        ApplicationDate = item.ApplicationDate,
                        ApplicationTime = item.ApplicationTime,
                        StartDate = item.DateStart,
                        Type = item.Value
                    });
                }

            return result;
        }

        /// <summary>
        /// Handles the older, flat response shape, where Client and ResponseData sit directly on
        /// the response. It applies the same non-empty payment rule. Prohibitions is not set in
        /// this overload.
        /// </summary>
        public static QBCHData MakeQBCHResult(SimpleModel.ModelsQBCH.Old.Response data)
        {
            if (data?.ResponseData?.Responsibilities?.Data?.Payments == null ||
                data.ResponseData?.Responsibilities?.Data?.Payments.Count == 0)
                throw new ArgumentNullException(nameof(data));

            var result = new QBCHData();
            result.Client = data.Client;
            result.Payments = new List<PaymentData>();

            foreach (var item in data.ResponseData.Responsibilities.Data.Payments)
            {
                result.Payments.Add(new PaymentData
                {
                    ContractId = item.ContractId,
                    Currency = item.PaymentInner.Currency,
                    DatePayment = item.PaymentInner.DatePayment,
                    Value = item.PaymentInner.Value
                });
            }

            return result;
        }
    }
}
