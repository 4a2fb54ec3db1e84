using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Tortalor.Aquilon2.Core;
using static RennoLio.Dogovor;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Payments;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Base.Print;
using DRADELIN.Base.Users;
using DRADELIN.Base.Sources;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Money;
using DRADELIN.Common.Tarifs;

namespace DRADELIN.Common
{
    /// <summary>
    /// Builds the print arguments for cash orders. In these arguments, 997 always goes with a "ПКО"
    /// (receipt) title and 998 always goes with a "РКО" (disbursement) title.
    /// </summary>
    public class KassaDocuments
    {
        /// <summary>
        /// Fills the placeholders %dogNumber% and %banText% in a configured order text. The tariff
        /// placeholders are filled only when dogovor is a DogovorInfo; for any other contract type
        /// they stay in the text unchanged.
        /// </summary>
        public static string FormatKOText(string text, string dogNumber, double banSumm, BaseDogovor dogovor)
        {
            // The as-cast gives null for any BaseDogovor that is not a DogovorInfo, and that null
            // is what turns off the tariff placeholders below. In the ExtendedOpened state the
            // parent contract is passed in for the payment and repayment orders, so their tariff
            // values then come from the parent's tariff and not from the current contract.
            DogovorInfo di = dogovor as DogovorInfo;

            // The genitive title is read from configuration on every call, even when banSumm is
            // zero and the title is not used. If the setting is null, string concatenation treats
            // it as empty, so the inserted text is just " и ".
            string banText = RennoLio.Config.InterafaceSettings.BanTitleGenitive;

            // This call throws NullReferenceException when text is null, which is why callers test
            // String.IsNullOrEmpty before they call this method. A null dogNumber removes the
            // placeholder, because String.Replace treats a null replacement as empty. Each Replace
            // changes every occurrence, so a placeholder that appears twice is filled twice.
            text = text.Replace("%dogNumber%", dogNumber);

            // A zero banSumm removes the placeholder entirely. Any other value, including a
            // negative one, inserts " и " plus the genitive title.
            if (banSumm == 0)
            {
                // The test is exact floating-point equality. A tiny leftover from adding doubles,
                // such as 0.0000001, therefore counts as non-zero and still inserts the ban text.
                text = text.Replace("%banText%", "");
            }
            else
            {
                text = text.Replace("%banText%", " и "+banText);
            }
           
            if (di != null)
            {
               // The day count is followed by its word form from GetDaysCountString, so the result
               // reads as "N <days word>".
               text = text.Replace("%countZaymDays%", 
                                di.Tarif.CountPeriods+" "
                                +CommonTools.GetDaysCountString(di.Tarif.CountPeriods, false));
               // The three percent values use the parameterless ToString, which formats with the
               // current thread culture. For example, 0.5 prints as "0,5" under a Russian culture.
               // Each placeholder is replaced on its own, so a text that contains only
               // %zaymDayPercent% gets only that value filled.
               text = text.Replace("%zaymPercent%", di.Tarif.PeriodPercent.ToString());
               text = text.Replace("%zaymDayPercent%", di.Tarif.DayPercent.ToString());
               text = text.Replace("%zaymYearPercent%", di.Tarif.YearPercent.ToString()); 
            }

            // Placeholders are replaced in a fixed order: the contract number first, then the ban
            // text, then the tariff values. Text inserted by an earlier step is searched again by
            // the later ones. So a contract number that itself contained %banText% would be
            // expanded as well.
            return text;
        }

        /// <summary>
        /// Fills up to four orders: args1 is the main payment, args2 is the loan body, args3 is the
        /// cross disbursement for the linked contract, and args4 is the additional services. Any
        /// output that no branch sets stays null, and callers must handle that. The config flag
        /// FactPaymentsSumInKassaDocs decides where the amounts come from. When it is "1", they are
        /// taken from the payments actually posted by paymentOperation. Otherwise they are taken
        /// from the contract's computed sums. The method returns the timing log, not an error.
        /// </summary>
        public static string InitKassaPrintArgs(long userId, Operation operation, Operation paymentOperation, SourceObject source, DogovorInfo di, ClientInfo client, DogovorState state, IDbTransaction transaction, out PrintArgs args1, out PrintArgs args2, out PrintArgs args3, out PrintArgs args4)
        {
            // This flag is always true, so every timed step below writes one line to the returned
            // log.
            bool bEnableLog = true;

            // strTimeLog collects one line per timed step, in the form "InitKassaPrintArgs-<step>:
            // <seconds>", and it is the method's return value. The orders themselves reach the
            // caller only through the out parameters.
            string strTimeLog = "";
            // start is reset before each timed call. This first value is always overwritten before
            // it is read, because every log line is preceded by its own reset.
            DateTime start = DateTime.Now;

            // This text, "<number> от dd.MM.yyyy г.", is passed as dogNumber to FormatKOText in
            // most branches, so %dogNumber% expands to the number together with the date.
            string note = di.StringNumber + " от " + di.FactCreationDate.ToString("dd.MM.yyyy") + " г.";
            // parentNote and childNote use the same "<number> от dd.MM.yyyy г." pattern as note.
            // They start empty and are filled only when GetParentContract or GetChildContract
            // returns a contract.
            string parentNote = "", childNote = "";
            // opCalcs and the two payment lists start as empty lists rather than null, so the LINQ
            // filters later in the method never receive null even when the matching operation is
            // missing.
            List<CalculationInfo> opCalcs = new List<CalculationInfo>();
            double discountSumm = 0, billSumm = 0;
            // With no operation, opCalcs stays empty and both sums stay 0. The DealClosed and
            // ClosedTransition totals then come out as 0.
            if (operation != null)
            {
                start = DateTime.Now;
                // All calculations of the operation are kept in opCalcs. The DogovorState.Closed
                // order sums the whole list, the KomissionClose order takes its absolute sum, and
                // the plain extension branch filters it to loan-body entries.
                opCalcs = operation.GetCalculations(transaction);

                if (bEnableLog)
                {
                    strTimeLog += "InitKassaPrintArgs-GetCalculations: " + (DateTime.Now - start).TotalSeconds + Environment.NewLine;
                }

                // discountSumm and billSumm are added into the closing and extension totals
                // further down.
                discountSumm = opCalcs.Where(x => x.CategoryId == PaysStandartCategories.ClientDiscount).CalculationsSum();
                // Only the DogovorBill category is taken here, while payIdSumm further down also
                // includes DogovorPeny. The computed-mode totals therefore add this operation's
                // bill but not a penalty calculation.
                billSumm = opCalcs.Where(x => x.CategoryId == PaysStandartCategories.DogovorBill).CalculationsSum();
            }

            double bsFactSumm = 0, prSumm = 0;
            double paySumm = 0;
            // All fact-mode sums default to 0. With no payment operation, every fact-mode amount
            // comes out as 0, except amounts taken directly from a contract, such as args3 in
            // ExtendedOpened, which always uses di.ContractSum.
            double payIdSumm = 0, payDiscSumm = 0, payAddServiceSumm = 0;
            List<PayTask> payAll = new List<PayTask>();
            List<PayTask> payAllWithoutFine = new List<PayTask>();
            if (paymentOperation != null)
            {
                // paySumm is the operation's Sum property taken as it is, without the inner-source
                // filter applied to the lists below. It is read only by the Purchase advance order
                // in the Opened state.
                paySumm = paymentOperation.Sum;

                start = DateTime.Now;
                payAll = paymentOperation.GetPayments(transaction);

                if (bEnableLog)
                {
                    strTimeLog += "InitKassaPrintArgs-GetPayments: " + (DateTime.Now - start).TotalSeconds + Environment.NewLine;
                }

                // Payments with SourceTypeId 101 are dropped here. Every sum below is computed
                // from this filtered list. The unfiltered payAll is read only in the Opened and
                // Prolongated branches.
                payAllWithoutFine = payAll.Where(x => x.SourceTypeId != SourcesManager.InnerSourceCode).ToList();
                
                // Each payment counts only by its CategoryId. Payments in categories other than
                // the six tested in this block go into none of these sums. Only the Opened
                // Commission Payment branch, which sums every category except the loan body, picks
                // them up.
                bsFactSumm = payAllWithoutFine.Where(x => x.CategoryId == PaysStandartCategories.DogovorBaseSummPay).PaymentsSum();
                prSumm = payAllWithoutFine.Where(x => x.CategoryId == PaysStandartCategories.DogovorPercentPay).PaymentsSum();

                // The services category comes from a configuration value and not from
                // PaysStandartCategories, so which payments count here depends on that setting.
                payAddServiceSumm = payAllWithoutFine.Where(x => x.CategoryId == DRADELIN.Base.PaymentCategories.Config.PaysCategoryAddServices).PaymentsSum();
                
                // Discount payments are summed separately and, in fact mode, added into the
                // payment order. Because the value is added, a negative discount lowers that
                // order's amount.
                payDiscSumm = payAllWithoutFine.Where(x => x.CategoryId == PaysStandartCategories.ClientDiscount).PaymentsSum();
               
                // Bills and penalties are counted together. This combined sum is also what
                // fact-mode order texts pass as banSumm, so whether " и " plus the ban title
                // appears depends on it being non-zero.
                payIdSumm = payAllWithoutFine.Where(x => x.CategoryId == PaysStandartCategories.DogovorBill || x.CategoryId == PaysStandartCategories.DogovorPeny).PaymentsSum();
            }

            start = DateTime.Now;
            // The parent and child contracts are looked up for every state, even though only the
            // extension states use them.
            BaseDogovor parent = di.GetParentContract(transaction);
            
            if (bEnableLog)
            {
                strTimeLog += "InitKassaPrintArgs-GetParentContract: " + (DateTime.Now - start).TotalSeconds + Environment.NewLine;
            }
            
            if (parent != null) {
                // The parent's number and date are formatted the same way as note. parentNote is
                // read only in the ExtendedOpened branch, where it labels both the payment order
                // and the repayment order of the parent.
                parentNote = parent.StringNumber + " от " + parent.FactCreationDate.ToString("dd.MM.yyyy") + " г.";
            }

            start = DateTime.Now;
            BaseDogovor child = di.GetChildContract(transaction);
            
            if (bEnableLog)
            {
                strTimeLog += "InitKassaPrintArgs-GetChildContract: " + (DateTime.Now - start).TotalSeconds + Environment.NewLine;
            }

            if (child != null) {
                // childNote is read only in the ExtendedClosed cross documents, where it labels
                // the payout of the child's loan body.
                childNote = child.StringNumber + " от " + child.FactCreationDate.ToString("dd.MM.yyyy") + " г.";
            }

            // Every out parameter has to be assigned before the branches run, because many
            // branches set only args1 or set nothing at all.
            args1 = null;
            args2 = null;
            args3 = null;
            args4 = null;

            // The states are tested in this order and only the first match runs, so each call
            // builds the orders for a single state. A state that matches none of the tests falls
            // through to the Purchase family check at the end. When that check fails as well, all
            // four orders stay null, and the branch data step at the bottom still runs, but
            // AppendCompanyDataToArgs skips each null order.
            if (state == DogovorState.Closed) //Закрытие сделки
            {
                // The closing order is a disbursement for the total of all the operation's
                // calculations. For example, calculations of -5000 and 1200 set Summ to -3800.
                // This order depends neither on the fact-mode setting nor on paymentOperation.
                args1 = new PrintArgs(998);
                // Every disbursement order (998) in this method sets Date explicitly. Most
                // receipts do not set it. DateTime.Now.Date is the local date with the time cut
                // off.
                args1.Date = DateTime.Now.Date;
                // The signed sum is used here. ClosedTransition, by contrast, takes Math.Abs of
                // the same sum.
                args1.Summ = opCalcs.CalculationsSum();
                args1.Text1 = "На основании договора " + note;
                args1.ClientId = di.ClientId;
                args1.DocumentTitle = "РКО - сумма сделки";
                // Each order gets a new PaymentItemsFactory. The category and direction passed in
                // choose the account numbers attached to the order. Wherever the factory is used
                // in this method, the direction follows the order type: Out for 998 and In for
                // 997.
                args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.ClientBalanceFlow, MoneyDirection.Out);
                args1.DogovorId = di.ID;
                args1.DogovorStringNumber = di.StringNumber;
            }
            else if (state == DogovorState.KomissiaBillConfirmed) //Печать ПКО на сумму комиссии Банка
            {
                // The bank commission receipt takes its amount straight from the contract. It
                // ignores both operations and the fact-mode setting.
                args1 = new PrintArgs(997);
                // Convert.ToInt64 rounds to the nearest even integer. For example, 1500.5 becomes
                // 1500 and 1501.5 becomes 1502.
                args1.Summ = Convert.ToInt64(di.KomissiaBanSumm);
                args1.Text1 = "На основании договора " + note;
                args1.ClientId = di.ClientId;
                args1.DocumentTitle = "ПКО - сумма сделки";
                args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.KomissiaBill, MoneyDirection.In);
                args1.DogovorId = di.ID;
                args1.DogovorStringNumber = di.StringNumber;
            }
            else if (state == DogovorState.KomissionClose) //Переход сделки на состояние закрытой
            {
                // For any family other than ComissionSale, this state produces no orders.
                if (di.Family == DogovorFamily.Commission) {
                    args1 = new PrintArgs(998);
                    args1.Date = DateTime.Now.Date;
                    // Math.Abs makes the amount positive whatever the sign of the calculations.
                    // For example, calculations of -70000 and 500 add up to -69500, which is
                    // printed as 69500. Unlike the order for state Closed, this order also records
                    // BuyCar as its payment category.
                    args1.Summ = Math.Abs(opCalcs.CalculationsSum());
                    args1.Text1 = "На основании договора " + note;
                    args1.ClientId = di.ClientId;
                    args1.DocumentTitle = "РКО - сумма сделки";
                    args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.BuyCar, MoneyDirection.Out);
                    args1.PaymentCategories = PaysStandartCategories.BuyCar.ToString();
                    args1.DogovorId = di.ID;
                    args1.DogovorStringNumber = di.StringNumber;
                }
            }
            else if (state == DogovorState.Realisation) //Печать продажи по продаже ТС
            {
                // The sale receipt is built from CarSaleInfo and not from either operation, and
                // the fact-mode setting does not affect it. CarSaleInfo is read with no null
                // check, so it must be set for this state.
                args1 = new PrintArgs(997);
                double sumForKO = di.CarSaleInfo.SaleSumm;

                // With this setting, the printed amount is the contract sale sum. The %banText%
                // test at the FormatKOText call below still uses SaleSumm.
                if (RennoLio.Config.SalonUseContractSumInPKO == "1")
                {
                    sumForKO = di.CarSaleInfo.DogovorSaleSumm;
                }

                args1.Summ = Convert.ToInt64(sumForKO);
                // When the configured text is empty, a fixed text with the sale contract number
                // and the sale date is used. When the text is set, %dogNumber% is filled with the
                // bare sale contract number, without a date.
                args1.Text1 = RennoLio.Config.KO1.KO1SaleOsn;

                if (String.IsNullOrEmpty(args1.Text1))
                {
                    args1.Text1 = "На основании договора " + di.CarSaleInfo.SaleDogNumber + " от " + di.CarSaleInfo.SaledDate.ToString("dd.MM.yyyy") + " г.";
                }
                else
                {
                    // Convert.ToInt32 rounds SaleSumm and throws OverflowException above
                    // int.MaxValue. Only whether the result is zero affects the text.
                    args1.Text1 = FormatKOText(args1.Text1, di.CarSaleInfo.SaleDogNumber, Convert.ToInt32(di.CarSaleInfo.SaleSumm), di);
                }

                // The buyer from CarSaleInfo is the client here. As long as that id is positive,
                // AppendCompanyDataToArgs keeps it and does not replace it with the client passed
                // to this method.
                args1.ClientId = di.CarSaleInfo.ClientId;
                args1.DocumentTitle = "ПКО - сумма сделки";
                args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.Saled, MoneyDirection.In);
                args1.PaymentCategories = PaysStandartCategories.Saled.ToString();
                args1.DogovorId = di.ID;
                args1.DogovorStringNumber = di.StringNumber;
            }
            else if (state == DogovorState.Closed) //Закрытие сделки
            {
                int billPeny;
                double billPenyRate, debt, totalPeny, totalPenyRate;
                double addServicesSumm;
                ClosedPayTypes paymentType;

                start = DateTime.Now;
                // The returned total is the amount due at FactClosedDate. billPeny, the loan-body
                // part, is returned as an int.
                double totalClosedSumm = di.GetPaymentSumm(false, out billPeny, out billPenyRate, out debt, out totalPeny, out totalPenyRate, out addServicesSumm, out paymentType, di.FactClosedDate, false, transaction);

                if (bEnableLog)
                {
                    strTimeLog += "InitKassaPrintArgs-totalClosedSumm-GetPaymentSumm: " + (DateTime.Now - start).TotalSeconds + Environment.NewLine;
                }

                // The bill and discount from the current operation are added so the printed total
                // matches what was charged in this operation.
                totalClosedSumm += billSumm;
                totalClosedSumm += discountSumm;

                // Without a payment graph, ClosedDogovorDocuments "1" splits the payment into
                // separate percent and loan-body orders. Any other value prints a single order.
                if (di.CurrentPaymentGraph == null)
                {
                    if (di.ClosedDogovorDocuments == "1")
                    {
                        if (Settings.CreateCustomPKOForAdditionalServices(di.ContractTypeName) && addServicesSumm > 0)
                        {
                            args1 = new PrintArgs(997);
                            args1.DocumentTitle = "ПКО - платеж по договору";

                            if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                            {
                                // The computed total is split across three orders. For example,
                                // with a total of 12000, billPeny of 10000 and services of 500:
                                // args1 is 1500, args4 is 500 and args2 is 10000, which adds back
                                // up to 12000.
                                args1.Summ = totalClosedSumm - billPeny - addServicesSumm;
                            }else{
                                args1.Summ = prSumm + payIdSumm + payDiscSumm;
                            }

                            args1.Text1 = RennoLio.Config.KO1.KO1ZaimCloseOsnForZaymPeny;

                            if (String.IsNullOrEmpty(args1.Text1))
                            {
                                args1.Text1 = "На основании договора " + note;
                            }
                            else
                            {
                                if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                                {
                                    args1.Text1 = FormatKOText(args1.Text1, note, totalPeny + billSumm, di);
                                }
                                else
                                {
                                    args1.Text1 = FormatKOText(args1.Text1, note, payIdSumm, di);
                                }
                            }

                            args1.ClientId = di.ClientId;
                            args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorPercentPay, MoneyDirection.In);
                            args1.PaymentCategories = PaysStandartCategories.DogovorPercentPay.ToString();
                            args1.DogovorId = di.ID;
                            args1.DogovorStringNumber = di.StringNumber;

                            args4 = new PrintArgs(997);
                            args4.DocumentTitle = "ПКО - доп. услуги";

                            if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                            {
                                args4.Summ = addServicesSumm;
                            }
                            else
                            {
                                args4.Summ = payAddServiceSumm;
                            }

                            args4.IsNds = true;
                            args4.Text1 = RennoLio.Config.KO1.KO1AddServicesOsn;

                            if (String.IsNullOrEmpty(args4.Text1))
                            {
                                args4.Text1 = "Оплата дополнительных услуг по договору " + note;
                            }
                            else
                            {
                                if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                                {
                                    args4.Text1 = FormatKOText(args4.Text1, di.StringNumber, addServicesSumm, di);
                                }
                                else
                                {
                                    args4.Text1 = FormatKOText(args4.Text1, di.StringNumber, payAddServiceSumm, di);
                                }
                            }

                            args4.ClientId = di.ClientId;
                            args4.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorPercentPay, MoneyDirection.In);
                            args4.PaymentCategories = DRADELIN.Base.PaymentCategories.Config.PaysCategoryAddServices.ToString();
                            args4.DogovorId = di.ID;
                            args4.DogovorStringNumber = di.StringNumber;
                        }
                        else
                        {
                            args1 = new PrintArgs(997);
                            args1.DocumentTitle = "ПКО - платеж по договору";

                            if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                            {
                                // Here the services stay inside args1. Only the loan body,
                                // billPeny, is moved out to args2.
                                args1.Summ = totalClosedSumm - billPeny;
                            }
                            else
                            {
                                args1.Summ = prSumm + payIdSumm + payDiscSumm + payAddServiceSumm;
                            }
                            args1.Text1 = RennoLio.Config.KO1.KO1ZaimCloseOsnForZaymPeny;

                            if (String.IsNullOrEmpty(args1.Text1))
                            {
                                args1.Text1 = "На основании договора " + note;
                            }
                            else
                            {
                                if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                                {
                                    args1.Text1 = FormatKOText(args1.Text1, note, totalPeny + billSumm, di);
                                }
                                else
                                {
                                    args1.Text1 = FormatKOText(args1.Text1, note, payIdSumm, di);
                                }
                            }

                            args1.ClientId = di.ClientId;
                            args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorPercentPay, MoneyDirection.In);
                            args1.PaymentCategories = PaysStandartCategories.DogovorPercentPay.ToString();
                            args1.DogovorId = di.ID;
                            args1.DogovorStringNumber = di.StringNumber;
                        }
                        args2 = new PrintArgs(997);
                        args2.DocumentTitle = "ПКО - сумма займа";

                        if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                        {
                            // This order carries the loan body that was subtracted from args1
                            // above, so the two orders together equal totalClosedSumm.
                            args2.Summ = billPeny;
                        }
                        else
                        {
                            args2.Summ = bsFactSumm;
                        }

                        args2.Text1 = RennoLio.Config.KO1.KO1ZaimCloseOsnForZaymSumm;

                        if (String.IsNullOrEmpty(args2.Text1))
                        {
                            args2.Text1 = "На основании договора " + note;
                        }
                        else
                        {
                            if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                            {
                                args2.Text1 = FormatKOText(args2.Text1, note, totalPeny + billSumm, di);
                            }
                            else
                            {
                                args2.Text1 = FormatKOText(args2.Text1, note, payIdSumm, di);
                            }
                        }

                        args2.ClientId = di.ClientId;
                        args2.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorBaseSummPay, MoneyDirection.In);
                        args2.PaymentCategories = PaysStandartCategories.DogovorBaseSummPay.ToString();
                        args2.DogovorId = di.ID;
                        args2.DogovorStringNumber = di.StringNumber;
                    }
                    else
                    {
                       
                        if (Settings.CreateCustomPKOForAdditionalServices(di.ContractTypeName) && addServicesSumm > 0) {
                            args1 = new PrintArgs(997);

                            if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                            {
                                // Only the services are split off here, and the loan body stays in
                                // args1. For example, a total of 12000 with 500 in services gives
                                // 11500 and 500.
                                args1.Summ = totalClosedSumm - addServicesSumm;
                            }
                            else
                            {
                                args1.Summ = bsFactSumm + prSumm + payIdSumm + payDiscSumm;
                            }

                            args1.Text1 = RennoLio.Config.KO1.KO1ZaimCloseOsn;

                            if (String.IsNullOrEmpty(args1.Text1))
                            {
                                args1.Text1 = "На основании договора " + note;
                            }
                            else
                            {
                                if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                                {
                                    args1.Text1 = FormatKOText(args1.Text1, note, totalPeny + billSumm, di);
                                }
                                else
                                {
                                    args1.Text1 = FormatKOText(args1.Text1, note, payIdSumm, di);
                                }
                            }
                            args1.ClientId = di.ClientId;
                            args1.DocumentTitle = "ПКО - платеж по договору";
                            args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorBaseSummPay, MoneyDirection.In);
                            args1.PaymentCategories = PaysStandartCategories.DogovorBaseSummPay.ToString();
                            args1.DogovorId = di.ID;
                            args1.DogovorStringNumber = di.StringNumber;

                            args4 = new PrintArgs(997);
                            args4.DocumentTitle = "ПКО - доп. услуги";

                            if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                            {
                                args4.Summ = addServicesSumm;
                            }
                            else
                            {
                                args4.Summ = payAddServiceSumm;
                            }

                            args4.IsNds = true;
                            args4.Text1 = RennoLio.Config.KO1.KO1AddServicesOsn;

                            if (String.IsNullOrEmpty(args4.Text1))
                            {
                                args4.Text1 = "Оплата дополнительных услуг по договору " + note;
                            }
                            else
                            {
                                if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                                {
                                    args4.Text1 = FormatKOText(args4.Text1, di.StringNumber, addServicesSumm, di);
                                }
                                else
                                {
                                    args4.Text1 = FormatKOText(args4.Text1, di.StringNumber, payAddServiceSumm, di);
                                }
                            }

                            args4.ClientId = di.ClientId;
                            args4.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorPercentPay, MoneyDirection.In);
                            args4.PaymentCategories = DRADELIN.Base.PaymentCategories.Config.PaysCategoryAddServices.ToString();
                            args4.DogovorId = di.ID;
                            args4.DogovorStringNumber = di.StringNumber;
                        }
                        else
                        {
                            args1 = new PrintArgs(997);

                            if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                            {
                                args1.Summ = totalClosedSumm;
                            }
                            else
                            {
                                args1.Summ = bsFactSumm + payIdSumm + payDiscSumm + payAddServiceSumm + prSumm;
                            }

                            args1.Text1 = RennoLio.Config.KO1.KO1ZaimCloseOsn;

                            if (String.IsNullOrEmpty(args1.Text1))
                            {
                                args1.Text1 = "На основании договора " + note;
                            }
                            else
                            {
                                if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                                {
                                    args1.Text1 = FormatKOText(args1.Text1, note, totalPeny + billSumm, di);
                                }
                                else
                                {
                                    args1.Text1 = FormatKOText(args1.Text1, note, payIdSumm, di);
                                }
                            }

                            args1.ClientId = di.ClientId;
                            args1.DocumentTitle = "ПКО - платеж по договору";
                            args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorBaseSummPay, MoneyDirection.In);
                            args1.PaymentCategories = PaysStandartCategories.DogovorBaseSummPay.ToString();
                            args1.DogovorId = di.ID;
                            args1.DogovorStringNumber = di.StringNumber;
                        }
                    }
                }
                else if (di.CurrentPaymentGraph != null)
                {
                    // With a payment graph, a single order is printed. In computed mode its amount
                    // comes from operation.Sum, so operation must not be null here.
                    args1 = new PrintArgs(997);

                    if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                    {
                        args1.Summ = operation.Sum;
                    }
                    else
                    {
                        args1.Summ = bsFactSumm + prSumm + payIdSumm + payDiscSumm + payAddServiceSumm;
                    }

                    args1.Text1 = "Платеж по договору " + note;
                    args1.ClientId = di.ClientId;
                    args1.DocumentTitle = "ПКО - платеж по договору";
                    args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorBaseSummPay, MoneyDirection.In);
                    args1.PaymentCategories = PaysStandartCategories.DogovorBaseSummPay.ToString();
                    args1.DogovorId = di.ID;
                    args1.DogovorStringNumber = di.StringNumber;
                }
            }
            else if (state == DogovorState.Opened) //Открытие новой сделки
            {
                // Two families are handled in the Opened state. Commission contracts get a loan
                // disbursement or payment orders, and Purchase contracts get an advance receipt.
                // Any other family leaves all orders null here and does not reach the Purchase
                // check at the end of the chain.
                if (di.Family == DogovorFamily.Commission) {
                    // With a payment graph, the orders depend on operation.OperationType.
                    // OpenContract prints the loan disbursement, Payment prints loan-body and
                    // other-payment orders, and any other type prints one receipt. Without a
                    // graph, the else below prints the loan disbursement whatever the operation
                    // is.
                    if (di.CurrentPaymentGraph != null)
                    {
                        // operation is dereferenced here, so the Opened state for Commission
                        // contracts with a graph requires a non-null operation.
                        if (operation.OperationType == OperationTypes.OpenContract)
                        {
                            args1 = new PrintArgs(998);
                            // Text1 and Text2 both come from the KO2 settings. They are read
                            // before the amount is set but formatted only after every field is
                            // filled. Because banSumm is 0, %banText% is always removed from them.
                            args1.Text1 = RennoLio.Config.KO2.KO2ZaimOsn;
                            args1.Text2 = RennoLio.Config.KO2.KO2ZaimOsn2;

                            if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                            {
                                // Computed mode prints the full contract sum. Fact mode prints the
                                // absolute value of the posted loan-body payments, so a sum of
                                // -30000 prints as 30000.
                                args1.Summ = di.ContractSum;
                            }
                            else
                            {
                                args1.Summ = Math.Abs(bsFactSumm);
                            }
                           
                            args1.Date = DateTime.Now.Date;
                            args1.ClientId = di.ClientId;
                            args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorBaseSummPay, MoneyDirection.Out);
                            args1.PaymentCategories = PaysStandartCategories.DogovorBaseSummPay.ToString();
                            args1.DogovorId = di.ID;
                            args1.DogovorStringNumber = di.StringNumber;

                            if (String.IsNullOrEmpty(args1.Text1))
                            {
                                args1.Text1 = "На основании договора " + note;
                            }
                            else
                            {
                                args1.Text1 = FormatKOText(args1.Text1, note, 0, di);
                            }

                            if (String.IsNullOrEmpty(args1.Text2))
                            {
                                // An empty setting leaves Text2 as an empty string rather than
                                // null, even when the setting itself was null.
                                args1.Text2 = "";
                            }
                            else
                            {
                                args1.Text2 = FormatKOText(args1.Text2, note, 0, di);
                            }

                            args1.DocumentTitle = "РКО - сумма займа";
                        }
                        else if (operation.OperationType == OperationTypes.Payment)
                        {
                            // When paymentOperation is null, both payment lists are empty and
                            // opSum stays 0. In that case neither args1 nor args2 is created, and
                            // this branch returns no orders.
                            double opSum = 0;

                            if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                            {
                                // In computed mode, payments with SourceTypeId 101 are included.
                                // In fact mode they are excluded.
                                opSum = payAll.Where(x => x.CategoryId == PaysStandartCategories.DogovorBaseSummPay).PaymentsSum();
                            }
                            else
                            {
                                opSum = payAllWithoutFine.Where(x => x.CategoryId == PaysStandartCategories.DogovorBaseSummPay).PaymentsSum();
                            }

                            if (opSum != 0)
                            {
                                // The sign decides the document type: a negative loan-body
                                // movement is a disbursement (998), and a positive one is a
                                // receipt (997). The printed amount is always the absolute value.
                                args1 = new PrintArgs(opSum < 0 ? 998 : 997);
                                args1.Text1 = RennoLio.Config.KO2.KO2ZaimOsn;
                                args1.Text2 = RennoLio.Config.KO2.KO2ZaimOsn2;
                                // For example, loan-body payments of -25000 give a 998 order of
                                // 25000, with Out account numbers and the title "РКО - сумма
                                // займа". A loan-body sum of +4000 gives a 997 order of 4000, with
                                // In numbers and "ПКО - сумма займа".
                                args1.Summ = Math.Abs(opSum);
                                args1.Date = DateTime.Now.Date;
                                args1.ClientId = di.ClientId;
                                args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorBaseSummPay, opSum < 0 ? MoneyDirection.Out : MoneyDirection.In);
                                args1.PaymentCategories = PaysStandartCategories.DogovorBaseSummPay.ToString();
                                args1.DogovorId = di.ID;
                                args1.DogovorStringNumber = di.StringNumber;

                                if (String.IsNullOrEmpty(args1.Text1))
                                {
                                    args1.Text1 = "На основании договора " + note;
                                }
                                else
                                {
                                    args1.Text1 = FormatKOText(args1.Text1, note, 0, di);
                                }

                                if (String.IsNullOrEmpty(args1.Text2))
                                {
                                    args1.Text2 = "";
                                }
                                else
                                {
                                    args1.Text2 = FormatKOText(args1.Text2, note, 0, di);
                                }

                                args1.DocumentTitle = opSum < 0 ? "РКО - сумма займа" : "ПКО - сумма займа";
                            }

                            // opSum is reused for everything except the loan body. Any non-zero
                            // rest is printed as one receipt, with the absolute value as its
                            // amount.
                            if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                            {
                                // Continuing the example, payments of -25000 loan body, 1200
                                // percent and 300 penalty give args1 of 25000 from the first pass
                                // and 1500 here for args2. Positive and negative amounts in these
                                // categories cancel each other out before Math.Abs is applied.
                                opSum = payAll.Where(x => x.CategoryId != PaysStandartCategories.DogovorBaseSummPay).PaymentsSum();
                            }
                            else
                            {
                                opSum = payAllWithoutFine.Where(x => x.CategoryId != PaysStandartCategories.DogovorBaseSummPay).PaymentsSum();
                            }

                            if (opSum != 0)
                            {
                                args2 = new PrintArgs(997);
                                args2.Summ = Math.Abs(opSum);
                                args2.Text1 = "Платеж по договору " + note;
                                args2.ClientId = di.ClientId;
                                args2.DocumentTitle = "ПКО - платеж по договору";
                                args2.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorBaseSummPay, MoneyDirection.In);
                                args2.PaymentCategories = PaysStandartCategories.DogovorBaseSummPay.ToString();
                                args2.DogovorId = di.ID;
                                args2.DogovorStringNumber = di.StringNumber;
                            }
                        }
                        else
                        {
                            // For any other operation type, one receipt covers the whole
                            // operation. The ?? 0 gives 0 when the chosen operation is null. In
                            // fact mode the amount is paymentOperation.Sum, without the
                            // inner-source filter.
                            args1 = new PrintArgs(997);

                            if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                            {
                                args1.Summ = operation?.Sum ?? 0;
                            }
                            else
                            {
                                args1.Summ = paymentOperation?.Sum ?? 0;
                            }

                            args1.Text1 = "Платеж по договору " + note;
                            args1.ClientId = di.ClientId;
                            args1.DocumentTitle = "ПКО - платеж по договору";
                            args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorBaseSummPay, MoneyDirection.In);
                            args1.PaymentCategories = PaysStandartCategories.DogovorBaseSummPay.ToString();
                            args1.DogovorId = di.ID;
                            args1.DogovorStringNumber = di.StringNumber;
                        }
                    }
                    else
                    {
                        // Without a graph, every Opened Commission contract prints this loan
                        // disbursement, whatever the operation type. It is built the same way as
                        // the OpenContract case above.
                        args1 = new PrintArgs(998);
                        args1.Text1 = RennoLio.Config.KO2.KO2ZaimOsn;
                        args1.Text2 = RennoLio.Config.KO2.KO2ZaimOsn2;

                        if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                        {
                            args1.Summ = di.ContractSum;
                        }
                        else
                        {
                            args1.Summ = Math.Abs(bsFactSumm);
                        }

                        args1.Date = DateTime.Now.Date;
                        args1.ClientId = di.ClientId;
                        args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorBaseSummPay, MoneyDirection.Out);
                        args1.PaymentCategories = PaysStandartCategories.DogovorBaseSummPay.ToString();
                        args1.DogovorId = di.ID;
                        args1.DogovorStringNumber = di.StringNumber;

                        if (String.IsNullOrEmpty(args1.Text1))
                        {
                            args1.Text1 = "На основании договора " + note;
                        }
                        else
                        {
                            args1.Text1 = FormatKOText(args1.Text1, note, 0, di);
                        }

                        if (String.IsNullOrEmpty(args1.Text2))
                        {
                            args1.Text2 = "";
                        }
                        else
                        {
                            args1.Text2 = FormatKOText(args1.Text2, note, 0, di);
                        }

                        args1.DocumentTitle = "РКО - сумма займа";
                    }
                }
                else if (di.Family == DogovorFamily.Purchase) {
                    // For a CarBuy advance, the amount is paymentOperation.Sum. It is 0 when there
                    // is no payment operation.
                    args1 = new PrintArgs(997);
                    args1.Summ = paySumm;
                    args1.Date = DateTime.Now.Date;
                    args1.ClientId = di.ClientId;
                    // This order sets no AdditionalParams, unlike the receipts in the other
                    // branches, and its payment category is BuyCar.
                    args1.PaymentCategories = PaysStandartCategories.BuyCar.ToString();
                    args1.DogovorId = di.ID;
                    args1.DogovorStringNumber = di.StringNumber;

                    // There is no configured text for this order. Text1 gets the default unless
                    // the PrintArgs constructor has already set it, and Text2 becomes empty under
                    // the same condition.
                    if (String.IsNullOrEmpty(args1.Text1))
                    {
                        args1.Text1 = "На основании договора " + note;
                    }

                    if (String.IsNullOrEmpty(args1.Text2))
                    {
                        args1.Text2 = "";
                    }

                    // Text1 and Text2 are always run through FormatKOText here, including the
                    // default texts set just above.
                    args1.Text1 = FormatKOText(args1.Text1, note, 0, di);
                    args1.Text2 = FormatKOText(args1.Text2, note, 0, di);
                    args1.DocumentTitle = "ПКО - авансовый платеж";
                }
            }
            else if (state == DogovorState.Extended) //Продление
            {
                // curSumm holds the loan-body change of this extension. In fact mode it is read
                // again when args1 is computed, so it must be set before args1 below. In the
                // services branch it stays 0.
                double curSumm = 0;
                double paymentBill, paymentBillRate, paymentBillDebt, paymentTotal, paymentTotalRate;
                double paymentAddServices;

                start = DateTime.Now;
                // The out values are split into parts of the amount due at ClosedDate.
                double totalProlongationSumm = di.GetProlongationSumm(di.ClosedDate, out paymentBill, out paymentBillRate, out paymentBillDebt, out paymentTotal, out paymentTotalRate, out paymentAddServices);
                
                if (bEnableLog)
                {
                    strTimeLog += "InitKassaPrintArgs-totalProlongationSumm-GetProlongationSumm: " + (DateTime.Now - start).TotalSeconds + Environment.NewLine;
                }

                // Additional services get their own order only when the contract type allows it
                // and the services amount is positive.
                if (Settings.CreateCustomPKOForAdditionalServices(di.ContractTypeName) && paymentAddServices > 0)
                {
                    // This branch splits the extension payment into a payment receipt (args1) and,
                    // when a positive services amount remains, a services receipt (args4). The
                    // outer else further down prints one payment receipt plus an optional
                    // loan-body order.
                    args1 = new PrintArgs(997);
                    if (paymentAddServices > 0)
                    {
                        double addserviceCalc = 0;
                        double addserviceFine = 0;

                        if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                        {
                            // Whatever the penalty totals take away from the services becomes a
                            // fine. For example, services of 300, a total of 400 and a rate of 50
                            // give -150, so the fine is 150 and the services amount is 0.
                            addserviceCalc = paymentAddServices - paymentTotal - paymentTotalRate;

                            if (addserviceCalc < 0)
                            {
                                addserviceFine = Math.Abs(addserviceCalc);
                                addserviceCalc = 0;
                            }
                        }
                        else
                        {
                            // For example, services payments of 500 with a discount of -200 give
                            // 300 for args4. A discount of -700 gives -200, which is then moved
                            // out of args4 as described below.
                            addserviceCalc = payAddServiceSumm + payDiscSumm;

                            if (addserviceCalc < 0)
                            {
                                // In fact mode, a negative services-plus-discount amount is
                                // deducted from the percent sum rather than printed as a negative
                                // services order.
                                prSumm -= Math.Abs(addserviceCalc);
                                addserviceCalc = 0;
                            }
                        }

                        double zaimCalc = 0;

                        if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                        {
                            // Subtracting both parts keeps args1 plus args4 equal to
                            // totalProlongationSumm when there is no fine. For example, a total of
                            // 2000 with services of 150 gives 1850 and 150.
                            zaimCalc = totalProlongationSumm - addserviceCalc - addserviceFine;
                        }
                        else
                        {
                            // In fact mode, the payment order is the loan body plus the possibly
                            // reduced percent plus bills and penalties, and services and discount
                            // are left to args4. For example, bsFactSumm 0, prSumm 1500 reduced by
                            // 200 to 1300, and payIdSumm 100 give 1400.
                            zaimCalc = bsFactSumm + prSumm + payIdSumm;
                        }

                        // With a fine in computed mode, args1 is the total minus the fine and no
                        // args4 is created. For example, a total of 2000 with a fine of 150 gives
                        // args1 of 1850 and nothing else.
                        args1.Summ = zaimCalc;
                        args1.Text1 = RennoLio.Config.KO1.KO1ZaimProlongationOsn;

                        if (String.IsNullOrEmpty(args1.Text1))
                        {
                            args1.Text1 = "На основании договора " + note;
                        }
                        else
                        {
                            if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                            {
                                // In computed mode, whether %banText% is filled depends on
                                // paymentBillDebt, a separate out value of GetProlongationSumm,
                                // and not on the amount printed on the order.
                                args1.Text1 = FormatKOText(args1.Text1, note, paymentBillDebt, di);
                            }
                            else
                            {
                                args1.Text1 = FormatKOText(args1.Text1, note, payIdSumm, di);
                            }
                        }

                        args1.ClientId = di.ClientId;
                        args1.DocumentTitle = "ПКО - платеж по договору";
                        args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorPercentPay, MoneyDirection.In);
                        args1.PaymentCategories = PaysStandartCategories.DogovorPercentPay.ToString();
                        args1.DogovorId = di.ID;
                        args1.DogovorStringNumber = di.StringNumber;

                        // The services order is printed only when a positive amount remains after
                        // the fine adjustment.
                        if (addserviceCalc > 0)
                        {
                            args4 = new PrintArgs(997);
                            args4.DocumentTitle = "ПКО - доп. услуги";
                            // args4 prints addserviceCalc in both modes. In fact mode that means
                            // services plus discount, not the services payments alone, and the
                            // same value decides %banText% below.
                            args4.Summ = addserviceCalc;
                            args4.IsNds = true;
                            args4.Text1 = RennoLio.Config.KO1.KO1AddServicesOsn;

                            if (String.IsNullOrEmpty(args4.Text1))
                            {
                                args4.Text1 = "Оплата дополнительных услуг по договору " + note;
                            }
                            else
                            {
                                args4.Text1 = FormatKOText(args4.Text1, di.StringNumber, addserviceCalc, di);
                            }

                            args4.ClientId = di.ClientId;
                            args4.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorPercentPay, MoneyDirection.In);
                            args4.PaymentCategories = DRADELIN.Base.PaymentCategories.Config.PaysCategoryAddServices.ToString();
                            args4.DogovorId = di.ID;
                            args4.DogovorStringNumber = di.StringNumber;
                        }
                    }
                    else
                    {
                        if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                        {
                            args1.Summ = totalProlongationSumm;
                        }
                        else
                        {
                            args1.Summ = paymentOperation?.Sum ?? 0;
                        }

                        args1.Text1 = RennoLio.Config.KO1.KO1ZaimProlongationOsn;

                        if (String.IsNullOrEmpty(args1.Text1))
                        {
                            args1.Text1 = "На основании договора " + note;
                        }
                        else
                        {
                            if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                            {
                                args1.Text1 = FormatKOText(args1.Text1, note, paymentBillDebt, di);
                            }
                            else
                            {
                                args1.Text1 = FormatKOText(args1.Text1, note, payIdSumm, di);
                            }
                        }

                        args1.ClientId = di.ClientId;
                        args1.DocumentTitle = "ПКО - платеж по договору";
                        args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorPercentPay, MoneyDirection.In);
                        args1.PaymentCategories = PaysStandartCategories.DogovorPercentPay.ToString();
                        args1.DogovorId = di.ID;
                        args1.DogovorStringNumber = di.StringNumber;
                    }
                }
                else
                {
                    // In computed mode, the loan-body change comes from the operation's
                    // calculations. In fact mode it comes from payAll, which still holds
                    // inner-source payments, unlike the fact-mode sums computed at the top.
                    if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                    {
                        curSumm = opCalcs.Where(x => x.CategoryId == PaysStandartCategories.DogovorBaseSummPay).CalculationsSum();
                    }
                    else
                    {
                        curSumm = payAll.Where(x => x.CategoryId == PaysStandartCategories.DogovorBaseSummPay).PaymentsSum();
                    }

                    // A loan-body change during extension gets its own order. A positive change is
                    // a repayment receipt, and a negative one is an extra disbursement.
                    if (curSumm != 0)
                    {
                        // For example, curSumm of 3000 gives a 997 receipt of 3000 in args2, while
                        // curSumm of -3000 gives a 998 disbursement of 3000 dated today.
                        if (curSumm > 0)
                        {
                            args2 = new PrintArgs(997);
                            args2.DocumentTitle = "ПКО - сумма займа";

                            args2.Summ = curSumm;
                            args2.Text1 = RennoLio.Config.KO1.KO1ZaimCloseOsnForZaymSumm;
                           

                            if (String.IsNullOrEmpty(args2.Text1))
                            {
                                args2.Text1 = "На основании договора " + note;
                            }
                            else
                            {
                                // curSumm is passed as banSumm. Inside this branch it is always
                                // positive, so %banText% is always filled in this receipt's text.
                                args2.Text1 = FormatKOText(args2.Text1, note, curSumm, di);
                            }

                            args2.ClientId = di.ClientId;
                            args2.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorBaseSummPay, MoneyDirection.In);
                            args2.PaymentCategories = PaysStandartCategories.DogovorBaseSummPay.ToString();
                            args2.DogovorId = di.ID;
                            args2.DogovorStringNumber = di.StringNumber;
                        }
                        else
                        {
                            args2 = new PrintArgs(998);
                            args2.Text1 = RennoLio.Config.KO2.KO2ZaimOsn;
                            args2.Text2 = RennoLio.Config.KO2.KO2ZaimOsn2;
                            args2.Summ = Math.Abs(curSumm);
                            args2.Date = DateTime.Now.Date;
                            args2.ClientId = di.ClientId;
                            args2.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorBaseSummPay, MoneyDirection.Out);
                            args2.PaymentCategories = PaysStandartCategories.DogovorBaseSummPay.ToString();
                            args2.DogovorId = di.ID;
                            args2.DogovorStringNumber = di.StringNumber;

                            if (String.IsNullOrEmpty(args2.Text1))
                            {
                                args2.Text1 = "На основании договора " + note;
                            }
                            else
                            {
                                args2.Text1 = FormatKOText(args2.Text1, note, 0, di);
                            }

                            if (String.IsNullOrEmpty(args2.Text2))
                            {
                                args2.Text2 = "";
                            }
                            else
                            {
                                args2.Text2 = FormatKOText(args2.Text2, note, 0, di);
                            }

                            args2.DocumentTitle = "РКО - сумма займа";
                        }
                    }

                    // args1 is created after both outcomes of the curSumm test, so this branch
                    // always returns at least one order. In fact mode args1 is DirectionSum minus
                    // curSumm. For example, a DirectionSum of 5000 with curSumm 2000 gives args1
                    // of 3000 next to args2 of 2000, and with curSumm -1000 args1 becomes 6000.
                    args1 = new PrintArgs(997);
                    if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                    {
                        args1.Summ = totalProlongationSumm;
                    }
                    else
                    {
                        // The loan-body part already printed in args2 is subtracted from the
                        // directed sum, so the same money does not appear on both orders.
                        args1.Summ = paymentOperation != null ? (double)(paymentOperation.DirectionSum - curSumm) : 0;
                    }

                    args1.Text1 = RennoLio.Config.KO1.KO1ZaimProlongationOsn;

                    if (String.IsNullOrEmpty(args1.Text1))
                    {
                        args1.Text1 = "На основании договора " + note;
                    }
                    else
                    {
                        if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                        {
                            // As in the services branch, paymentBillDebt decides %banText% in
                            // computed mode, and the combined bill and penalty payments decide it
                            // in fact mode.
                            args1.Text1 = FormatKOText(args1.Text1, note, paymentBillDebt, di);
                        }
                        else
                        {
                            args1.Text1 = FormatKOText(args1.Text1, note, payIdSumm, di);
                        }
                    }

                    args1.ClientId = di.ClientId;
                    args1.DocumentTitle = "ПКО - платеж по договору";
                    args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorPercentPay, MoneyDirection.In);
                    args1.PaymentCategories = PaysStandartCategories.DogovorPercentPay.ToString();
                    args1.DogovorId = di.ID;
                    args1.DogovorStringNumber = di.StringNumber;
                }
            }
            else if (state == DogovorState.ExtendedClosed) //Закрытие при продлении и еще есть продленная сделка
            {
                double childbillPeny, childbillPenyRate, childdebt, childtotalPeny, childtotalPenyRate;
                ClosedPayTypes paymentType; int childPenyCount;
                double extendedTotal = 0;

                start = DateTime.Now;
                // The amounts are taken at the current contract's FactClosedDate. The int out
                // value is a count and is not added into any of the sums below.
                di.GetPaymentSumm(true, out childPenyCount, out childbillPeny, out childbillPenyRate, out childdebt, out childtotalPeny, out childtotalPenyRate, out paymentType, di.FactClosedDate, false, transaction);
                
                if (bEnableLog)
                {
                    strTimeLog += "InitKassaPrintArgs-ExtendedClosed-GetPaymentSumm: " + (DateTime.Now - start).TotalSeconds + Environment.NewLine;
                }
                
                // The penalty total is subtracted and the additional-services amount,
                // childtotalPenyRate, is added back. The services are then split off into args4
                // when a custom services order is enabled.
                extendedTotal = childbillPeny + childbillPenyRate + childdebt + billSumm + childtotalPenyRate + discountSumm - childtotalPeny;

                // For example, childbillPeny 1000, childbillPenyRate 200, childdebt 300, billSumm
                // 50, childtotalPenyRate 150, discountSumm 0 and childtotalPeny 100 give an
                // extendedTotal of 1600. With the services order enabled, args1 gets 1450 and
                // args4 gets 150.
                if (Settings.CreateCustomPKOForAdditionalServices(di.ContractTypeName) && childtotalPenyRate > 0)
                {
                    args1 = new PrintArgs(997);

                    if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                    {
                        args1.Summ = extendedTotal - childtotalPenyRate;
                    }
                    else
                    {
                        args1.Summ = prSumm + payIdSumm + payDiscSumm;
                    }

                    args1.Text1 = RennoLio.Config.KO1.KO1ZaimProlongationOsn;

                    if (String.IsNullOrEmpty(args1.Text1))
                    {
                        // Unlike most branches, the default text here uses the bare contract
                        // number without the creation date, and FormatKOText is also given
                        // di.StringNumber. Only the services order uses note.
                        args1.Text1 = "На основании договора " + di.StringNumber;
                    }
                    else
                    {
                        if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                        {
                            // The ban amount subtracts childtotalPenyRate. With the numbers above
                            // it is 300 + 50 - 150 = 200, so %banText% is filled. If the services
                            // amount equalled debt plus bill, the result would be 0 and the ban
                            // text would be removed.
                            args1.Text1 = FormatKOText(args1.Text1, di.StringNumber, childdebt + billSumm - childtotalPenyRate, di);
                        }
                        else
                        {
                           args1.Text1 = FormatKOText(args1.Text1, di.StringNumber, payIdSumm, di);
                        }
                    }

                    args1.ClientId = di.ClientId;

                    args1.DocumentTitle = "ПКО - платеж по договору";
                    args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorPercentPay, MoneyDirection.In);
                    args1.PaymentCategories = PaysStandartCategories.DogovorPercentPay.ToString();
                    args1.DogovorId = di.ID;
                    args1.DogovorStringNumber = di.StringNumber;

                    args4 = new PrintArgs(997);
                    args4.DocumentTitle = "ПКО - доп. услуги";

                    if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                    {
                        args4.Summ = childtotalPenyRate;
                    }
                    else
                    {
                        args4.Summ = payAddServiceSumm;
                    }
                    
                    args4.IsNds = true;
                    args4.Text1 = RennoLio.Config.KO1.KO1AddServicesOsn;

                    if (String.IsNullOrEmpty(args4.Text1))
                    {
                        args4.Text1 = "Оплата дополнительных услуг по договору " + note;
                    }
                    else
                    {
                        if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                        {
                            args4.Text1 = FormatKOText(args4.Text1, di.StringNumber, childtotalPenyRate, di);
                        }
                        else
                        {
                            args4.Text1 = FormatKOText(args4.Text1, di.StringNumber, payAddServiceSumm, di);
                        }
                    }

                    args4.ClientId = di.ClientId;
                    args4.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorPercentPay, MoneyDirection.In);
                    args4.PaymentCategories = DRADELIN.Base.PaymentCategories.Config.PaysCategoryAddServices.ToString();
                    args4.DogovorId = di.ID;
                    args4.DogovorStringNumber = di.StringNumber;
                }
                else
                {
                    args1 = new PrintArgs(997);

                    if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                    {
                        args1.Summ = extendedTotal;
                    }
                    else
                    {
                        args1.Summ = prSumm + payIdSumm + payDiscSumm + payAddServiceSumm;
                    }

                    args1.Text1 = RennoLio.Config.KO1.KO1ZaimProlongationOsn;

                    if (String.IsNullOrEmpty(args1.Text1))
                    {
                        args1.Text1 = "На основании договора " + di.StringNumber;
                    }
                    else
                    {
                        if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                        {
                            args1.Text1 = FormatKOText(args1.Text1, di.StringNumber, childdebt + billSumm, di);
                        }
                        else
                        {
                            args1.Text1 = FormatKOText(args1.Text1, di.StringNumber, payIdSumm, di);
                        }
                    }

                    args1.ClientId = di.ClientId;

                    args1.DocumentTitle = "ПКО - платеж по договору";
                    args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorPercentPay, MoneyDirection.In);
                    args1.PaymentCategories = PaysStandartCategories.DogovorPercentPay.ToString();
                    args1.DogovorId = di.ID;
                    args1.DogovorStringNumber = di.StringNumber;
                }

                // Cross documents show the extension as the old loan body being repaid (args2) and
                // the child's body being paid out (args3), which is dated at the child's creation.
                if (RennoLio.Config.EnableKrossDocuments == "1" && child != null)
                {
                    args2 = new PrintArgs(997);
                    args2.DocumentTitle = "ПКО - сумма займа";

                    if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                    {
                        // Computed mode prints the whole contract sums of both contracts, not
                        // amounts from the operation. Fact mode prints absolute posted loan-body
                        // sums split by contract.
                        args2.Summ = di.ContractSum;
                    }
                    else
                    {
                        // Only loan-body payments tied to this contract by FirstSlaveObjectId are
                        // counted, so payments for the child are kept out of this amount.
                        args2.Summ = Math.Abs(payAllWithoutFine.Where(x => x.FirstSlaveObjectId == di.ID && x.CategoryId == PaysStandartCategories.DogovorBaseSummPay).PaymentsSum());
                    }
                    
                    args2.Text1 = RennoLio.Config.KO1.KO1ZaimCloseOsnForZaymSumm;

                    if (String.IsNullOrEmpty(args2.Text1))
                    {
                        args2.Text1 = "На основании договора " + di.StringNumber;
                    }
                    else
                    {
                        args2.Text1 = FormatKOText(args2.Text1, di.StringNumber, 0, di);
                    }

                    args2.ClientId = di.ClientId;
                    args2.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorBaseSummPay, MoneyDirection.In);
                    args2.PaymentCategories = PaysStandartCategories.DogovorBaseSummPay.ToString();
                    args2.DogovorId = di.ID;
                    args2.DogovorStringNumber = di.StringNumber;

                    args3 = new PrintArgs(998);
                    args3.DocumentTitle = "РКО - сумма займа";

                    if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                    {
                        args3.Summ = child.ContractSum;
                    }
                    else
                    {
                        args3.Summ = Math.Abs(payAllWithoutFine.Where(x => x.FirstSlaveObjectId == child.ID && x.CategoryId == PaysStandartCategories.DogovorBaseSummPay).PaymentsSum());
                    }
                    
                    // Only the disbursement gets a date, the child's CreationDate, which can
                    // differ from today. The repayment receipt args2 leaves Date unset.
                    args3.Date = child.CreationDate;
                    args3.Text1 = RennoLio.Config.KO2.KO2ZaimOsn;

                    if (String.IsNullOrEmpty(args3.Text1))
                    {
                        args3.Text1 = "На основании договора " + childNote;
                    }
                    else
                    {
                        // The child's number and date fill %dogNumber%, but the tariff
                        // placeholders are still filled from di, the current contract.
                        args3.Text1 = FormatKOText(args3.Text1, childNote, 0, di);
                    }

                    args3.Text2 = RennoLio.Config.KO2.KO2ZaimOsn2;

                    if (String.IsNullOrEmpty(args3.Text2))
                    {
                        args3.Text2 = "";
                    }
                    else
                    {
                        args3.Text2 = FormatKOText(args3.Text2, childNote, 0, di);
                    }

                    // The client, DogovorId and number all belong to the child, so this order is
                    // filed under the child contract while args2 stays with the current one.
                    args3.ClientId = child.ClientId;
                    args3.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorBaseSummPay, MoneyDirection.Out);
                    args3.PaymentCategories = PaysStandartCategories.DogovorBaseSummPay.ToString();
                    args3.DogovorId = child.ID;
                    args3.DogovorStringNumber = child.StringNumber;
                }
            }
            else if (state == DogovorState.ExtendedOpened) //Открытие при продлении и есть предыдущая сделка
            {
                // This state is the ExtendedClosed case seen from the new contract's side. The
                // amounts are computed for the parent at its FactClosedDate, and the payment and
                // repayment orders are filed under the parent. parent must be a non-null
                // DogovorInfo for this state, because it is cast and dereferenced directly.
                double parentbillPeny, parentbillPenyRate, parentdebt, parenttotalPeny, parenttotalPenyRate;
                ClosedPayTypes paymentType; int parentPenyCount;
              
                start = DateTime.Now;
                ((DogovorInfo)parent).GetPaymentSumm(true, out parentPenyCount, out parentbillPeny, out parentbillPenyRate, out parentdebt, out parenttotalPeny, out parenttotalPenyRate, out paymentType, parent.FactClosedDate, false, transaction);
                
                if (bEnableLog)
                {
                    strTimeLog += "InitKassaPrintArgs-ExtendedOpened-GetPaymentSumm: " + (DateTime.Now - start).TotalSeconds + Environment.NewLine;
                }
                
                // This combines the parent's debt at its closing date with this operation's bill
                // and discount, the same way as in ExtendedClosed.
                var parentTotal = parentbillPeny + parentbillPenyRate + parentdebt + billSumm + discountSumm - parenttotalPeny + parenttotalPenyRate;

                // Unlike ExtendedClosed, no separate services order is created here. Services are
                // included in args1 in both modes: parenttotalPenyRate in computed mode and
                // payAddServiceSumm in fact mode.
                args1 = new PrintArgs(997);

                if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                {
                    args1.Summ = parentTotal;
                }
                else
                {
                    args1.Summ = prSumm + payIdSumm + payDiscSumm + payAddServiceSumm;
                }
                
                args1.Text1 = RennoLio.Config.KO1.KO1ZaimProlongationOsn;

                if (String.IsNullOrEmpty(args1.Text1))
                {
                    args1.Text1 = "На основании договора " + parentNote;
                }
                else
                {
                    if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                    {
                        // The parent is passed to FormatKOText, so the tariff placeholders in this
                        // text are filled from the parent's tariff, together with the parent's
                        // number and date.
                        args1.Text1 = FormatKOText(args1.Text1, parentNote, parentdebt + billSumm, parent);
                    }
                    else
                    {
                        args1.Text1 = FormatKOText(args1.Text1, parentNote, payIdSumm, parent);
                    }
                }

                args1.ClientId = di.ClientId;

                args1.DocumentTitle = "ПКО - платеж по договору";
                args1.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorPercentPay, MoneyDirection.In);
                args1.PaymentCategories = PaysStandartCategories.DogovorPercentPay.ToString();
                // The payment order is tied to the parent contract, even though the client is
                // taken from the current one.
                args1.DogovorId = parent.ID;
                args1.DogovorStringNumber = parent.StringNumber;
                // Only the setting is checked here. parent has already been dereferenced above, so
                // it is known to be present.
                if (RennoLio.Config.EnableKrossDocuments == "1")
                {
                    args2 = new PrintArgs(997);
                    args2.DocumentTitle = "ПКО - сумма займа";

                    if (RennoLio.Config.KO2.FactPaymentsSumInKassaDocs != "1")
                    {
                        args2.Summ = parent.ContractSum;
                    }
                    else
                    {
                        args2.Summ = Math.Abs(payAllWithoutFine.Where(x => x.FirstSlaveObjectId == parent.ID && x.CategoryId == PaysStandartCategories.DogovorBaseSummPay).PaymentsSum());
                    }
                    
                    args2.Text1 = RennoLio.Config.KO1.KO1ZaimCloseOsnForZaymSumm;

                    if (String.IsNullOrEmpty(args2.Text1))
                    {
                        args2.Text1 = "На основании договора " + parentNote;
                    }
                    else
                    {
                        args2.Text1 = FormatKOText(args2.Text1, parentNote, 0, parent);
                    }

                    args2.ClientId = di.ClientId;
                    args2.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorBaseSummPay, MoneyDirection.In);
                    args2.PaymentCategories = PaysStandartCategories.DogovorBaseSummPay.ToString();
                    args2.DogovorId = parent.ID;
                    args2.DogovorStringNumber = parent.StringNumber;

                    args3 = new PrintArgs(998);
                    args3.DocumentTitle = "РКО - сумма займа";
                    // The payout of the new contract's loan body prints di.ContractSum in both
                    // modes. It is dated at di.CreationDate, and its client, id and number are all
                    // di's own.
                    args3.Summ = di.ContractSum;
                    args3.Date = di.CreationDate;
                    args3.Text1 = RennoLio.Config.KO2.KO2ZaimOsn;

                    if (String.IsNullOrEmpty(args3.Text1))
                    {
                        args3.Text1 = "На основании договора " + note;
                    }
                    else
                    {
                        args3.Text1 = FormatKOText(args3.Text1, note, 0, di);
                    }

                    args3.Text2 = RennoLio.Config.KO2.KO2ZaimOsn2;

                    if (String.IsNullOrEmpty(args3.Text2))
                    {
                        args3.Text2 = "";
                    }
                    else
                    {
                        args3.Text2 = FormatKOText(args3.Text2, note, 0, di);
                    }

                    args3.ClientId = di.ClientId;
                    args3.AdditionalParams = new PaymentItemsFactory().GetAccountNumbersForCategory(PaysStandartCategories.DogovorBaseSummPay, MoneyDirection.Out);
                    args3.PaymentCategories = PaysStandartCategories.DogovorBaseSummPay.ToString();
                    args3.DogovorId = di.ID;
                    args3.DogovorStringNumber = di.StringNumber;
                }
            }
            else if (di.Family == DogovorFamily.Purchase)
            {
                // This branch handles any state not matched above when the contract is a Purchase
                // one. It reads operation directly, so operation must be non-null here. The date
                // and the client come from the operation, not from today or from the contract.
                args1 = new PrintArgs(998);
                args1.Text1 = "Покупка транспортного средства по договору №" + di.StringNumber;

                args1.Summ = operation.Sum;
                args1.Date = operation.AccountingDate;
                args1.ClientId = operation.DogovorClientId;
                // AdditionalParams is set to an empty string, so no account numbers are attached
                // to this order.
                args1.AdditionalParams = "";
                args1.PaymentCategories = PaysStandartCategories.DogovorBaseSummPay.ToString();
                args1.DogovorId = di.ID;
                args1.DogovorStringNumber = di.StringNumber;
                args1.DocumentTitle = "РКО - покупка ТС";
            }
            // When the branch is not in the buffer, no branch, company or cashier data is added to
            // any order.
            if (DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(di.FilialId))
            {
                // When no user is found, the empty cashier name is still written to Kassir on each
                // order.
                string filialKassir = "";

                // Setting "0" names the calling user as cashier. Any other value names the
                // operation's documents user, and leaves the cashier name empty when that user is
                // missing.
                if (RennoLio.Config.KassaDocs_KassirUserType == "0")
                {
                    // A userId of 0 or less skips the lookup and leaves the cashier name empty.
                    if (userId > 0)
                    {
                        start = DateTime.Now;
                        var user = UserItemsFactory.Instance.GetUser(userId, false, transaction);
                        if (bEnableLog)
                        {
                            strTimeLog += "InitKassaPrintArgs-GetUser: " + (DateTime.Now - start).TotalSeconds + Environment.NewLine;
                        }

                        // .Result blocks until the name is loaded.
                        filialKassir = user.GetFio().Result;
                    }
                }
                else
                {
                    if (operation != null && operation.DocumentsUserId > 0)
                    {
                        start = DateTime.Now;
                        var user = UserItemsFactory.Instance.GetUser(operation.DocumentsUserId, false, transaction);

                        if (bEnableLog)
                        {
                            strTimeLog += "InitKassaPrintArgs-GetUser2: " + (DateTime.Now - start).TotalSeconds + Environment.NewLine;
                        }

                        if (user != null)
                        {
                            filialKassir = user.GetFio().Result;
                        }
                    }
                }

                // The branch was confirmed in the buffer above, so this indexer runs only with a
                // key that is present. The company lookup has its own check and leaves company
                // null when the company is missing.
                var filial = DRADELIN.Base.Filials.Config.FilialsBuffer[di.FilialId];
                Company company = null;
                if (DRADELIN.Base.Companies.Config.CompaniesBuffer.ContainsKey(di.CompanyId))
                {
                    company = DRADELIN.Base.Companies.Config.CompaniesBuffer[di.CompanyId];
                }

                start = DateTime.Now;
                // Null arguments are skipped inside the helper, so all four can be passed without
                // checks.
                AppendCompanyDataToArgs(args1, filial, company, client, filialKassir);
                AppendCompanyDataToArgs(args2, filial, company, client, filialKassir);
                AppendCompanyDataToArgs(args3, filial, company, client, filialKassir);
                AppendCompanyDataToArgs(args4, filial, company, client, filialKassir);
                
                if (bEnableLog)
                {
                    strTimeLog += "InitKassaPrintArgs-AppendCompanyDataToArgs: " + (DateTime.Now - start).TotalSeconds + Environment.NewLine;
                }
            }

            // Because bEnableLog is true, the log has two to seven lines. The two contract lookups
            // are always logged, and the operation, payment, state total, user and branch-data
            // steps each add at most one line when they run.
            return strTimeLog;
        }
        
        /// <summary>
        /// Adds branch, company and cashier details to one order. Nothing happens when args is
        /// null. When company is null, the company fields become null and the structure title falls
        /// back to the branch.
        /// </summary>
        private static void AppendCompanyDataToArgs(PrintArgs args, Filial filial, Company company, ClientInfo client, string kassirFio)
        {
            if (args != null)
            {
                // filial is dereferenced whenever args is non-null, so a non-null branch must be
                // passed. InitKassaPrintArgs takes it from FilialsBuffer.
                args.FilialId = filial.ID;
                args.FilialTitle = filial.Title;
                
                // The client passed in fills only orders that have no client yet. Orders for the
                // sale buyer or the child contract keep their own client.
                if (args.ClientId <= 0)
                {
                    // client is read only on this path. A null client is therefore accepted as
                    // long as every order passed in already has a positive ClientId.
                    args.ClientId = client.ID;
                    args.ClientName = client.DisplayShortName;
                }

                args.CompanyName = company?.CompanyName;
                args.CompanyShortName = company?.CompanyShortName;
                // A company whose StructTitle is empty is handled the same as a missing company
                // for this field, and falls back to the branch's StructName below.
                args.StructTitle = company != null ? company.StructTitle : null;
                args.CompanyOkpo = company?.OKPO;

                if (String.IsNullOrEmpty(args.StructTitle))
                {
                    args.StructTitle = filial.StructName;
                }

                args.Director = company?.DirectorFIO;
                args.Accountant = company?.BuxFIO;
                // Kassir is overwritten on every call, including with an empty string, so any
                // cashier name set earlier on the order is replaced.
                args.Kassir = kassirFio;
            }
        }
    }
}
