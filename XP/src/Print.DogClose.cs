/*
 * Builds the tag dictionary that fills a contract-closing print form. GetTagsForDogClose wraps the
 * contract item in a DogovorInfo and settles the closing date. It then adds tags through the
 * shared Print helpers for dates, parties, company, collateral and attributes, and computes the
 * money tags itself from the contract's payment calculation as of that date. When a payment graph
 * and a stored last payment exist, another block of tags describes that payment and the sums paid
 * up to the closing date. Tariff rates and custom daily percent ranges finish the set. Every tag
 * goes in through Dictionary.Add, so a key added twice, here or inside a helper, throws
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base;
using DRADELIN.Base.Money;
using DRADELIN.Base.Utils;
using DRADELIN.Common.Tarifs;
using DRADELIN.Base.Dogovors;
using System.Data;

/// <summary>
/// Общие методы для печати документов
/// </summary>
public partial class Print
{
    /// <summary>
    /// Общий метод для получения тегов при закрытии договора
    /// </summary>
    /// <param name="dog">Договор</param>
    /// <param name="dogUser">Пользователь админки</param>
    /// <param name="closedDate">Дата закрытия договора</param>
    /// <param name="operationDate">Дата операции (если параметр не пуст - используется эта дата вместо текущей даты, в случае если не задана дата закрытия)</param>
    /// <returns>Набор тегов</returns>
    public static Dictionary<string, string> GetTagsForDogClose(Item dog, Item dogUser, DateTime closedDate, DateTime operationDate)
    {
        // Every value below is read from this wrapper; the raw item is used again only for its ID
        // in the count query.
        var bizDog = new RennoLio.Dogovor.DogovorInfo(dog);
        var result = new Dictionary<string, string>();
        // The current-date and operation-date tags are added first, before any calculation that
        // could throw.
        AddTagForCurrentDate(result);
        AddTagsForOperationDate(result, operationDate);
        // The closing date is chosen in this order: a fact closing date stored on the contract,
        // then the argument, then today. For example, with no fact date and closedDate equal to
        // MinSystemDate, the date becomes DateTime.Now.Date, and every later sum is computed as of
        // today.
        if (bizDog.FactClosedDate > OBBELOR.Libs.DateTime2.MinSystemDate)
        {
            closedDate = bizDog.FactClosedDate;
        }
        if (closedDate == OBBELOR.Libs.DateTime2.MinSystemDate)
        {
            closedDate = DateTime.Now.Date;
        }
        AddTagDogovorNumber(result, bizDog);
        // Both branches pass the same suffix "2", so the global state does not change which tags
        // are added here.
        if (bizDog.GlobalState == DogovorGlobalState.Bankrupt)
            AddTagDate(result, closedDate, "2");
        else
            AddTagDate(result, closedDate, "2");
        // The date is added again without a suffix, so templates get both the suffixed and the
        // plain date tags.
        AddTagDate(result, closedDate);
        // The client is tagged without a suffix. The "88" set uses the property owner when one is
        // set and otherwise the client again, so templates can rely on "88" tags in both cases.
        AddTagForFizLico(result, bizDog, bizDog.Client, bizDog.CompanySignInfo, null, "");
        if (bizDog.PropertyOwner != null)
            AddTagForFizLico(result, bizDog, bizDog.PropertyOwner, bizDog.CompanySignInfo, null, "88");
        else
            AddTagForFizLico(result, bizDog, bizDog.Client, bizDog.CompanySignInfo, null, "88");
        AddTagsForGuarantors(result, bizDog);
        AddTagsCompany(result, bizDog, dogUser, false, true);
        // The collateral returned here is passed on to the leasing tags, so these two calls must
        // stay in this order.
        var bizCollateral = AddTagForCollateral(result, bizDog, "");
        AddTagsForLeasing(result, bizDog, bizCollateral);
        AddTagsForAttorney(result, bizDog);
        // The split percent is given three ways from the same SplitPercent value: as a printed
        // number, in words, and in words upper-cased.
        result.Add("splitPercentValue", PrintedSumm(bizDog.SplitPercent));
        result.Add("splitPercentValueWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(bizDog.SplitPercent, true).Trim());
        result.Add("splitPercentValueWrittingUpper", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(bizDog.SplitPercent, true).Trim().ToUpper());
        AddTagsForContractAttributes(result, bizDog);
        // These locals are filled through the out parameters of GetPaymentSumm below; paydBaseSumm
        // is then overwritten with the contract sum.
        int paydBaseSumm = 0;
        double debt_sum = 0, debt_sum_days = 0, paydFinePeny = 0;
        // The fine (ban) sum and the discount come from the contract's own calculation before the
        // payment sum is built.
        double banSumm = bizDog.GetCalculatedBanSumm(null);
        double actDiscountSumm = 0;
        double discountSumm = bizDog.GetCalculatedDiscountSumm(null);
        // When no discount is calculated, the code takes the first client-discount operation of
        // the contract, then that operation's first outgoing client-discount calculation, and uses
        // its sum. If either is missing, the discount stays zero.
        if (discountSumm == 0)
        {
            try
            {
                DRADELIN.Base.Operations.Operation oper = bizDog.GetContractOperations(true).Where(x => x.OperationType == DRADELIN.Base.Operations.OperationTypes.ClientDiscount).FirstOrDefault();
                if (oper != null)
                {
                    DRADELIN.Base.Calculations.CalculationInfo calc = oper.GetCalculations(null).Where(x => x.CategoryId == DRADELIN.Base.PaymentCategories.PaysStandartCategories.ClientDiscount && x.Direction == DRADELIN.Base.Money.MoneyDirection.Out).FirstOrDefault();

                    if (calc != null)
                    {
                        discountSumm = calc.Sum;
                    }
                }
            }
            catch
            {
                // Any exception while reading operations or calculations leaves the discount at
                // zero instead of stopping the print.
                discountSumm = 0;
            }
        }

        double addServicesSumm = 0;
        DRADELIN.Common.Tarifs.ClosedPayTypes cpt = default(DRADELIN.Common.Tarifs.ClosedPayTypes);
        bool bIsElect = false;
        // bIsElect becomes true when at least one row in items_16 has property_1_111 equal to this
        // contract's ID. It is passed as the first argument of GetPaymentSumm.
        if (OBBELOR.Libs.DB.Exec.ExecuteScalar(Tortalor.Aquilon2.Core.BaseInfo.ConfigSettings.ConnectionString, "select count(*) from items_16 where property_1_111 = " + dog.ID) > 0) bIsElect = true;

        // GetPaymentSumm works as of closedDate and fills debt_sum, debt_sum_days, paydFinePeny,
        // actDiscountSumm, addServicesSumm and cpt through out parameters. Nearly every sum tag
        // below is built from these values.
        double paySumm = bizDog.GetPaymentSumm(bIsElect, out paydBaseSumm, out debt_sum, out debt_sum_days, out paydFinePeny, out actDiscountSumm, out addServicesSumm, out cpt, closedDate, false, null);
        // The printed base sum is the contract sum, not the value returned through the out
        // parameter. Convert.ToInt32 throws OverflowException if the contract sum does not fit in
        // an int.
        paydBaseSumm = Convert.ToInt32(bizDog.ContractSum);
        paySumm += banSumm;
        paySumm -= discountSumm;
        // Used days are counted on the current payment graph up to closedDate and then split at
        // the tariff's period count.
        int calculatedDays = bizDog.CountUsedDays(bizDog.CurrentPaymentGraph, closedDate);
        result.Add("oDays", calculatedDays.ToString());
        int prolongationDays = 0, lDogovorDays = 0;
        // With CountPeriods 30, 45 used days give pDays 30 and lpDays 15, with lpDaysStr starting
        // "за 15". Exactly 30 or 20 used days go to the else branch, which gives lpDays 0 and an
        // empty lpDaysStr.
        if (calculatedDays > bizDog.Tarif.CountPeriods)
        {
            prolongationDays = bizDog.Tarif.CountPeriods;
            lDogovorDays = calculatedDays - bizDog.Tarif.CountPeriods;
        }
        else
        {
            prolongationDays = calculatedDays;
            lDogovorDays = 0;
        }
        result.Add("pDays", prolongationDays.ToString());
        result.Add("pDaysStr", prolongationDays + " " + DRADELIN.Base.Utils.CommonTools.GetDaysCountString(prolongationDays, false));
        result.Add("lpDays", lDogovorDays.ToString());
       
        if (lDogovorDays > 0)
        {
            result.Add("lpDaysStr", "за " + lDogovorDays + " " + DRADELIN.Base.Utils.CommonTools.GetDaysCountString(lDogovorDays, false));
        }
        else
        {
            result.Add("lpDaysStr", "");
        }

        // && binds tighter than ||, so each of the four bilet contract types is paired with the
        // UseOriginalDogovorForProlongation setting of its own config section, Bilet or Bilet2.
        // The setting must equal "1" for the linked contract to be looked up.
        if (bizDog.ContractTypeName == "bilet" && RennoLio.Config.Bilet.Bilet_UseOriginalDogovorForProlongation == "1" || bizDog.ContractTypeName == "bilet_pts" && RennoLio.Config.Bilet.Bilet_UseOriginalDogovorForProlongation == "1"
            || bizDog.ContractTypeName == "bilet2" && RennoLio.Config.Bilet2.Bilet_UseOriginalDogovorForProlongation == "1" || bizDog.ContractTypeName == "bilet2_pts" && RennoLio.Config.Bilet2.Bilet_UseOriginalDogovorForProlongation == "1"
            )
        {
                // The filter matches contracts whose field 111 equals this contract's ItemID. The
                // result is cast with as, so a missing item or an item of another type gives null.
                var filter = new ContractItemsFactory().CreateNewFilter()
                    .Condition(111L, bizDog.ItemID);


            var originBizPropDogovor = new ContractItemsFactory().GetItemByFilter(filter) as RennoLio.Dogovor.DogovorInfo;

            if (originBizPropDogovor != null)
            {
                // With a linked contract, the string names that contract's number, and the base
                // sum becomes the difference of the two contract sums. For example, 15000 − 10000
                // gives 5000.
                result.Add("biletCString", "Заключено соглашение, по З/Б " + originBizPropDogovor.StringNumber);
                paydBaseSumm = Convert.ToInt32(bizDog.ContractSum - originBizPropDogovor.ContractSum);
            }
            else
            {
                // Without a linked contract, the client's short name is used, the same as for all
                // other contract types.
                result.Add("biletCString", bizDog.Client.FIO.ShortValue);
            }    
        }
        else
        {
            result.Add("biletCString", bizDog.Client.FIO.ShortValue);
        }

        // For example, base 10000 + interest 1500 + 300 + paid fine 200 + ban 100 − discount 400 −
        // act discount 100 + services 0 gives 11600.
        double allDebtSumm = paydBaseSumm + debt_sum + debt_sum_days + paydFinePeny + banSumm - discountSumm - actDiscountSumm + addServicesSumm;

        // Each date is given twice: with the " г." suffix and in bare dd.MM.yyyy form.
        result.Add("closedDate", closedDate.ToString("dd.MM.yyyy") + " г.");
        result.Add("cDate", closedDate.ToString("dd.MM.yyyy"));
        result.Add("openedDate", bizDog.CreationDate.ToString("dd.MM.yyyy") + " г.");
        result.Add("oDate", bizDog.CreationDate.ToString("dd.MM.yyyy"));
        result.Add("zaymSumm", PrintedSumm(paydBaseSumm));
        result.Add("zaumSummString", PrintedLetterSum(paydBaseSumm));
        result.Add("dogovorSumm", PrintedSumm(allDebtSumm));
        result.Add("dogovorSummString", PrintedLetterSum(allDebtSumm));
        result.Add("zaimPlusPercentsSumm", PrintedSumm(paydBaseSumm + debt_sum));
        result.Add("zaimPlusPercentsSummString", PrintedLetterSum(paydBaseSumm + debt_sum));
        result.Add("summ", PrintedSumm(paydBaseSumm));
        result.Add("summString", PrintedLetterSum(paydBaseSumm));
        // The services sum is the decimal total over opened services, or 0 when the list is null.
        // The (long) cast drops kopecks before subtraction, so 15000 − 1200.50 gives 13800.
        decimal addServicesSum = bizDog.OpenedServicesList != null ? bizDog.OpenedServicesList.Sum(x => x.Summ) : 0;
        result.Add("addServicesSumX", PrintedSumm(addServicesSum));
        result.Add("addServicesSumXWriting", PrintedLetterSummWithKop(addServicesSum, false, false));
        long priceWithotAddServices = bizDog.ContractSum - (long)addServicesSum;
        result.Add("priceWithotAddServices", PrintedSumm(priceWithotAddServices));
        result.Add("kop_priceWithotAddServices", PrintedSummWithKop(priceWithotAddServices));
        result.Add("kop_priceWithotAddServicesEx", PrintedSummWithKopEx(priceWithotAddServices));
        result.Add("priceWithotAddServicesWriting", PrintedLetterSum(priceWithotAddServices));
        result.Add("kop_priceWithotAddServicesWriting", PrintedLetterSummWithKop(priceWithotAddServices, false, false));
        AddTagsForSum(result, "additionalComissionSum", bizDog.AdditionalComissionSum);
        // This is the 5/105 share of the commission, rounded to two decimals; for example, 1050
        // gives 50.
        AddTagsForSum(result, "additionalComissionSum5Percent", Math.Round(bizDog.AdditionalComissionSum * 5 / 105, 2));
        // acp is allDebtSumm without the base sum. acpwdts below keeps only fines and ban minus
        // both discounts.
        double acp = debt_sum + debt_sum_days + paydFinePeny + banSumm - discountSumm - actDiscountSumm + addServicesSumm;
        result.Add("penySumm", PrintedSumm(acp));
        result.Add("penySummString", PrintedLetterSum(acp));
        result.Add("percentSumm", PrintedSumm(debt_sum));
        result.Add("kop_percentSumm", PrintedSummWithKop(debt_sum));
        result.Add("percentSummString", PrintedLetterSum(debt_sum));
        double acpwdts = paydFinePeny + banSumm - discountSumm - actDiscountSumm;
        result.Add("penyMinusDiscountSum", PrintedSumm(acpwdts));
        result.Add("penyMinusDiscountSumString", PrintedLetterSum(acpwdts));

        // The discount left after the act discount is applied first to fines and ban (ckp), then
        // to interest (cs). For example, tmp 200, fines 150 and interest 300 give ckp 0, leave 50,
        // and give cs 250. Nothing changes when tmp is zero or less.
        double tmp = discountSumm - actDiscountSumm;
        double lsd = tmp; //lsd - скидка, которая осталась после вычетов
        double lsp = paydFinePeny + banSumm; //лсп - штрафы по закрываемому договору
        double ckp = lsp;
        double ls = debt_sum + debt_sum_days; // ls - проценты по закрываемому договору
        double cs = ls;
        double sk = ls;
        if (lsd > 0)
        { //Пени
            if (ckp > 0)
            {
                if (lsd >= ckp)
                {
                    lsd -= ckp;
                    ckp = 0;
                }
                else
                {
                    ckp -= lsd;
                    lsd = 0;
                }
            }
            //Проценты
            if (cs > 0 && lsd > 0)
            {
                if (lsd >= cs)
                {
                    lsd -= cs;
                    cs = 0;
                }
                else
                {
                    cs -= lsd;
                    lsd = 0;
                }
            }
        }
        //Проценты невзысканные с клиента
        lsd = tmp;
        if (lsd > 0 && sk > 0)
        {
            if (lsd >= sk)
            {
                lsd -= sk;
                sk = 0;
            }
            else
            {
                sk -= lsd;
            }
        }

        result.Add("totalPercentsWDTOSum", PrintedSumm(sk));
        result.Add("totalPercentsWDTOSumString", PrintedLetterSum(sk));
        result.Add("totalPenyWDSum", PrintedSumm(ckp));
        result.Add("totalPenyWDSumString", PrintedLetterSum(ckp));
        result.Add("totalPercentsWDSum", PrintedSumm(cs));
        result.Add("totalPercentsWDSumString", PrintedLetterSum(cs));
        result.Add("percentWithLegalPercentSumm", PrintedSumm(debt_sum + debt_sum_days));
        result.Add("percentWithLegalPercentSummString", PrintedLetterSum(debt_sum + debt_sum_days));
        // The tariff period percent is given as plain ToString text and in words.
        result.Add("fine", bizDog.Tarif.PeriodPercent.ToString());
        result.Add("fineWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(bizDog.Tarif.PeriodPercent, true));
        result.Add("lpPercentSumm", PrintedSumm(debt_sum_days));
        result.Add("lpPercentSummString", PrintedLetterSum(debt_sum_days).Trim());
        result.Add("banSumm", PrintedSumm(paydFinePeny + banSumm));
        result.Add("banSummString", PrintedLetterSum(paydFinePeny + banSumm));
        result.Add("lpAndBanSumm", PrintedSumm(paydFinePeny + banSumm + debt_sum_days));
        result.Add("lpAndBanSummString", PrintedLetterSum(paydFinePeny + banSumm + debt_sum_days));
        result.Add("discountSumm", PrintedSumm(discountSumm));
        result.Add("discountSummString", PrintedLetterSum(discountSumm));
        // GetPercent is called with interest and discount in that order, and the result is rounded
        // to two decimals before printing.
        double discountSummPercent = DRADELIN.Base.Utils.CommonTools.GetPercent(debt_sum, discountSumm);
        result.Add("discountSummPercent", PrintedSumm(Math.Round(discountSummPercent, 2)));
        // percentWithotDiscount prints interest minus discount with kopecks; for example, 1500 −
        // 400 gives 1100.
        double percentValueWithotDiscount = DRADELIN.Base.Utils.CommonTools.GetPercent(paydBaseSumm, debt_sum - discountSumm);
        result.Add("percentValueWithotDiscount", PrintedSumm(percentValueWithotDiscount));
        result.Add("percentWithotDiscount", PrintedSummWithKop(debt_sum - discountSumm));

        result.Add("actDiscountSumm", PrintedSumm(actDiscountSumm));
        result.Add("actDiscountSummString", PrintedLetterSum(actDiscountSumm));

        // The total discount adds the calculated or fallback discount to the act discount from
        // GetPaymentSumm.
        result.Add("totalDiscountSumm", PrintedSumm(discountSumm + actDiscountSumm));
        result.Add("totalDiscountSummString", PrintedLetterSum(discountSumm + actDiscountSumm));
        result.Add("addSrvSumm", PrintedSumm(addServicesSumm));
        result.Add("addSrvSummString", PrintedLetterSum(addServicesSumm).Trim());



        // The detailed last-payment tags need both a payment graph and a non-empty
        // LastGraphPaymentString. In every other case only empty lastPaymentSumm and
        // lastPaymentSummString tags are added.
        if (bizDog.CurrentPaymentGraph != null)
        {
            DRADELIN.Base.FinTech.PaymentGraph.KassaPaymentInfo lastFactPayment = null;
            if (!string.IsNullOrEmpty(bizDog.LastGraphPaymentString))
            {
                // The stored JSON is read into KassaPaymentInfo with the project's JSON date
                // settings. The as cast gives null when the object is not of that type, and the
                // empty tags are added then.
                lastFactPayment = Newtonsoft.Json.JsonConvert.DeserializeObject(bizDog.LastGraphPaymentString, typeof(DRADELIN.Base.FinTech.PaymentGraph.KassaPaymentInfo), DRADELIN.Base.Config.JsonDateFormatSettings) as DRADELIN.Base.FinTech.PaymentGraph.KassaPaymentInfo;
            }
            else
            {
                var lastFactPayment2 = bizDog.CurrentPaymentGraph.FactPayments.LastOrDefault();
            }

            if (lastFactPayment != null)
            {

                decimal penySum = lastFactPayment.InputSumms.PaydPenySum;
                result.Add("lastPaymentSumm", PrintedSumm(lastFactPayment.TotalPaymentSumm));
                result.Add("lastPaymentSummString", PrintedLetterSum(lastFactPayment.TotalPaymentSumm));
                result.Add("lastPaymentSummStringWithKop", PrintedLetterSummWithKop(lastFactPayment.TotalPaymentSumm, true, true));

                // The base part of the last payment includes its recalculation sum.
                decimal baseSumm = lastFactPayment.BaseSumm + lastFactPayment.RecalculationSumm;
                result.Add("lastPaymentBaseSumm", PrintedSumm(baseSumm));
                result.Add("lastPaymentBaseSummString", PrintedLetterSum(baseSumm));
                result.Add("lastPaymentBaseSummStringWithKop", PrintedLetterSummWithKop(baseSumm, true, true));


                decimal percentSumm = lastFactPayment.PercentSumm;
                decimal percentPDPFineSumm = 0;
                // When PaymentGraph_SetPDPPeriodsByBan is "1", interest left unpaid on PDPMonth
                // items is moved out of interest into a separate PDP fine. For example, interest
                // 1000 with 200 unpaid on PDP months gives 800 interest and a 200 PDP fine. A
                // total of zero or less leaves interest unchanged.
                if (RennoLio.Config.PaymentGraph.PaymentGraph_SetPDPPeriodsByBan == "1")
                {
                    percentPDPFineSumm = lastFactPayment.PaymentItems.Where(x => x.PDPMonth).Sum(x => x.PercentSumm - x.PaydPercentSum);
                    if (percentPDPFineSumm > 0) percentSumm = percentSumm - percentPDPFineSumm;

                }


                result.Add("lastPaymentPercentSumm", PrintedSumm(percentSumm));
                result.Add("lastPaymentPercentSummString", PrintedLetterSum(percentSumm));
                result.Add("lastPaymentPercentSummStringWithKop", PrintedLetterSummWithKop(percentSumm, true, true));

                result.Add("lastPaymentPDPFineSumm", PrintedSumm(percentPDPFineSumm));
                result.Add("lastPaymentPDPFineSummString", PrintedLetterSum(percentPDPFineSumm));
                result.Add("lastPaymentPDPFineSummStringWithKop", PrintedLetterSummWithKop(percentPDPFineSumm, true, true));

                // The fine tag joins paid peny and ban from the payment's input sums.
                decimal penyOrBaseFineSumm = lastFactPayment.InputSumms.PaydPenySum + lastFactPayment.InputSumms.BanSumm;
                result.Add("lastPaymentPenySum", PrintedSumm(penyOrBaseFineSumm));
                result.Add("lastPaymentPenySumString", PrintedLetterSum(penyOrBaseFineSumm));
                result.Add("lastPaymentPenySumStringWithKop", PrintedLetterSummWithKop(penyOrBaseFineSumm, true, true));

                // The WD values start at the full amounts, and only the discount logic below
                // lowers them.
                decimal percentWiloutDisScId = percentSumm;
                decimal penyOrBaseWiloutDisScId = penyOrBaseFineSumm;

                decimal outPdpFineDisScId = percentPDPFineSumm;
                decimal percentDisScId = 0;
                // With a split discount, each part is reduced by its own discount: interest,
                // fines, and the PDP fine.
                if (lastFactPayment.InputSumms.SplitDiscount)
                {
                    percentWiloutDisScId = percentSumm - lastFactPayment.InputSumms.PercentDiscount;
                    percentDisScId = lastFactPayment.InputSumms.PercentDiscount;
                    penyOrBaseWiloutDisScId = penyOrBaseFineSumm - lastFactPayment.InputSumms.PenyDescount;
                    outPdpFineDisScId = percentPDPFineSumm - lastFactPayment.InputSumms.FineDiscount;
                }
                else
                {
                    // A manual discount goes to fines first, then to interest. With fines 200 and
                    // interest 400, a discount of 300 gives fines 0, interest 300 and
                    // percentDisScId 100. A discount of 150 gives fines 50 and leaves interest as
                    // is. A discount of 700 zeroes both while percentDisScId stays 0.
                    decimal tms = lastFactPayment.InputSumms.ManualDiscountSumm;
                    if (tms > penyOrBaseFineSumm)
                    {
                        penyOrBaseWiloutDisScId = 0;
                        tms = tms - penyOrBaseFineSumm;
                        if (tms > percentSumm)
                        {
                            percentWiloutDisScId = 0;
                        }
                        else
                        {
                            percentWiloutDisScId = percentSumm - tms;
                            percentDisScId = tms;
                        }
                    }
                    else
                    {
                        penyOrBaseWiloutDisScId = penyOrBaseFineSumm - tms;
                    }
                    // In the manual case the PDP fine is never discounted.
                    outPdpFineDisScId = percentPDPFineSumm;
                }



                result.Add("lastPaymentPercentWDSumm", PrintedSumm(percentWiloutDisScId));
                result.Add("lastPaymentPercentWDSummString", PrintedLetterSum(percentWiloutDisScId));
                result.Add("lastPaymentPercentWDSummStringWithKop", PrintedLetterSummWithKop(percentWiloutDisScId, true, true));

                result.Add("lastPaymentPdpFineWDSumm", PrintedSumm(outPdpFineDisScId));
                result.Add("lastPaymentPdpFineWDSummString", PrintedLetterSum(outPdpFineDisScId));
                result.Add("lastPaymentPdpFineWDSummStringWithKop", PrintedLetterSummWithKop(outPdpFineDisScId, true, true));

                result.Add("lastPaymentPenyWDSum", PrintedSumm(penyOrBaseWiloutDisScId));
                result.Add("lastPaymentPenyWDSumString", PrintedLetterSum(penyOrBaseWiloutDisScId));
                result.Add("lastPaymentPenyWDSumStringWithKop", PrintedLetterSummWithKop(penyOrBaseWiloutDisScId, true, true));


                // This sum covers interest and fines after discount. The next sum also adds the
                // PDP fine after discount.
                decimal percentPlusPDPException = percentWiloutDisScId + penyOrBaseWiloutDisScId;
                result.Add("lastPaymentPercentPlusPenyWDSumm", PrintedSumm(percentPlusPDPException));
                result.Add("lastPaymentPercentPlusPenyWDSummString", PrintedLetterSum(percentPlusPDPException));
                result.Add("lastPaymentPercentPlusPenyWDSummStringWithKop", PrintedLetterSummWithKop(percentPlusPDPException, true, true));

                decimal fullPayValue = percentWiloutDisScId + penyOrBaseWiloutDisScId + outPdpFineDisScId;
                result.Add("lastPaymentPercentPlusPenyPlusPdpFineWDSumm", PrintedSumm(fullPayValue));
                result.Add("lastPaymentPercentPlusPenyPlusPdpFineWDSummString", PrintedLetterSum(fullPayValue));
                result.Add("lastPaymentPercentPlusPenyPlusPdpFineWDSummStringWithKop", PrintedLetterSummWithKop(fullPayValue, true, true));



                // All payment tasks of the contract are loaded once and filtered several times
                // below.
                List<DRADELIN.Base.Payments.PayTask> dogovorTasks = bizDog.GetAllContractPayments();


                if (bizDog.Family == DogovorFamily.ServicesContract)
                {
                    var advPay = dogovorTasks.Where(x => x.Direction == DRADELIN.Base.Money.MoneyDirection.In
                    && x.MoneyDescription.StartsWith("Авансовый платеж")
                    && x.CategoryId == DRADELIN.Base.PaymentCategories.PaysStandartCategories.DogovorBaseSummPay)
                        .PaymentsSum();
                }



                // Interest paid counts tasks of the interest category with an accounting date on
                // or before closedDate, in any direction.
                var paydPercentToClosedDate = dogovorTasks.Where(x => x.AccountingDate.Date <= closedDate
                    && x.CategoryId == DRADELIN.Base.PaymentCategories.PaysStandartCategories.DogovorPercentPay).PaymentsSum();


                result.Add("paydPercentToClosedDate", PrintedSumm(paydPercentToClosedDate));
                result.Add("paydPercentToClosedDateString", PrintedLetterSum(paydPercentToClosedDate));
                result.Add("paydPercentToClosedDateStringWithKop", PrintedLetterSummWithKop(paydPercentToClosedDate, true, true));

                // Base paid counts incoming base-category tasks up to closedDate.
                var paydBaseSumToClosedDate = dogovorTasks.Where(x => x.AccountingDate.Date <= closedDate
                    && x.Direction == DRADELIN.Base.Money.MoneyDirection.In
                    && x.CategoryId == DRADELIN.Base.PaymentCategories.PaysStandartCategories.DogovorBaseSummPay).PaymentsSum();

                result.Add("paydBaseSumToClosedDate", PrintedSumm(paydBaseSumToClosedDate));
                result.Add("paydBaseSumToClosedDateString", PrintedLetterSum(paydBaseSumToClosedDate));
                result.Add("paydBaseSumToClosedDateStringWithKop", PrintedLetterSummWithKop(paydBaseSumToClosedDate, true, true));

                // Outgoing base-category tasks are summed over all dates and negated. The saldo is
                // that value minus the base paid up to closedDate.
                var totalBaseSumToClosedDate = -1 * dogovorTasks.Where(x => x.Direction == DRADELIN.Base.Money.MoneyDirection.Out
                    && x.CategoryId == DRADELIN.Base.PaymentCategories.PaysStandartCategories.DogovorBaseSummPay).PaymentsSum();

                var saldoToClosedDate = totalBaseSumToClosedDate - paydBaseSumToClosedDate;

                result.Add("saldoToClosedDate", PrintedSumm(saldoToClosedDate));
                result.Add("saldoToClosedDateString", PrintedLetterSum(saldoToClosedDate));
                result.Add("saldoToClosedDateStringWithKop", PrintedLetterSummWithKop(saldoToClosedDate, true, true));

                // The calculated totals add the last payment's base and interest (after the PDP
                // move) to what was paid up to closedDate.
                double totalBase = paydBaseSumToClosedDate + Convert.ToDouble(baseSumm);

                result.Add("totalBaseCalculatedSum", PrintedSumm(totalBase));
                result.Add("totalBaseCalculatedSumString", PrintedLetterSum(totalBase));
                result.Add("totalBaseCalculatedSumStringWithKop", PrintedLetterSummWithKop(totalBase, true, true));

                double totalPercent = paydPercentToClosedDate + Convert.ToDouble(percentSumm);



                result.Add("totalPercentCalculatedSum", PrintedSumm(totalPercent));
                result.Add("totalPercentCalculatedSumString", PrintedLetterSum(totalPercent));
                result.Add("totalPercentCalculatedSumStringWithKop", PrintedLetterSummWithKop(totalPercent, true, true));

                // percentDisScId is non-zero only from a split discount or a manual discount large
                // enough to reach interest.
                double totalPercentWD = totalPercent - Convert.ToDouble(percentDisScId);



                result.Add("totalPercentCalculatedWDSum", PrintedSumm(totalPercentWD));
                result.Add("totalPercentCalculatedWDSumString", PrintedLetterSum(totalPercentWD));
                result.Add("totalPercentCalculatedWDSumStringWithKop", PrintedLetterSummWithKop(totalPercentWD, true, true));


                // This debt adds the saldo, discounted interest and discounted fines. The PDP fine
                // is not included.
                decimal debtSum = (decimal)saldoToClosedDate + percentWiloutDisScId + penyOrBaseWiloutDisScId;

                result.Add("lastPaymentSummXXX", PrintedSumm(debtSum));
                result.Add("lastPaymentSummXXXString", PrintedLetterSum(debtSum));
                result.Add("lastPaymentSummXXXStringWithKop", PrintedLetterSummWithKop(debtSum, true, true));




            }
            else
            {
                result.Add("lastPaymentSumm", "");
                result.Add("lastPaymentSummString", "");
            }
        }
        else
        {
            result.Add("lastPaymentSumm", "");
            result.Add("lastPaymentSummString", "");
        }

        // The year percent and PSK tags are each given as a percent string, in words, and in words
        // upper-cased.
        Tarif tarif = bizDog.Tarif;
        result.Add("yearPercent", DRADELIN.Base.FinTech.PSK.GetPercentString(tarif.YearPercent));
        result.Add("yPer", DRADELIN.Base.FinTech.PSK.GetPercentString(tarif.YearPercent));
        result.Add("yearPercentWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(tarif.YearPercent, true).Trim());
        result.Add("yearPercentWrittingUpper", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(tarif.YearPercent, true).Trim().ToUpper());
        result.Add("pskPercent", DRADELIN.Base.FinTech.PSK.GetPercentString(tarif.PSK));
        result.Add("pskPercentWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(tarif.PSK, true).Trim());
        result.Add("pskPercentWrittingUpper", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(tarif.PSK, true).Trim().ToUpper());

        string cpInPercentForDayString = "";
        string cpInPercentForDay = "";
        string cpInPercentForDay1 = "";
        string cpInPercentForDay2 = "";

        // CPIPF-i tags follow the stored order and use the not-rounded day percent. The loop below
        // reorders the ranges by DayBegin and fills CPIP-0..2 from the first three.
        if (bizDog.CustomPercent != null && bizDog.CustomPercent.PercentData != null && bizDog.CustomPercent.PercentData.Count > 0)
        {
            for (int i = 0; i < bizDog.CustomPercent.PercentData.Count; i++)
            {
                result.Add("CPIPF-" + i, bizDog.CustomPercent.PercentData[i].NotRoundedDayPercent.ToString());

            }
            cpInPercentForDayString = "в день:^^^";
            int index = 0;
            foreach (DRADELIN.Common.CustomPercentInfo cpi in bizDog.CustomPercent.PercentData.OrderBy(x => x.DayBegin))
            {
                switch (index)
                {
                    case 0:
                        cpInPercentForDay = cpi.DayPercent + "%";
                        break;
                    case 1:
                        cpInPercentForDay1 = cpi.DayPercent + "%";
                        break;
                    case 2:
                        cpInPercentForDay2 = cpi.DayPercent + "%";
                        break;

                }

                index++;
                // Every range is added to the text, not only the first three. For example, ranges
                // 1–10 at 2 and 11–30 at 1 give "в день:^^^ с 1 - 10: 2%^^^ с 11 - 30: 1%^^^", and
                // CPIP-2 stays empty.
                cpInPercentForDayString += " с " + cpi.DayBegin + " - " + cpi.DayEnd + ": " + cpi.DayPercent + "%^^^";

            }
        }



        // These four tags are always added and stay empty when the contract has no custom
        // percents.
        result.Add("customPercentDayPercent", cpInPercentForDayString);
        result.Add("CPIP-0", cpInPercentForDay);
        result.Add("CPIP-1", cpInPercentForDay1);
        result.Add("CPIP-2", cpInPercentForDay2);

        // This fixed tag lets templates read which version of the tag set they received.
        result.Add("GetTagsForDogClose_Version", "1");

        return result;
    }




}
