/*
 * Builds the placeholder-to-text dictionary used to print a contract prolongation document.
 * GetTagsForDogProlongation wraps the contract in a DogovorInfo, optionally shifts its sum by a
 * delta and recomputes the payment, then fills tags through shared Add* helpers before adding its
 * own amounts, dates, percents and word forms. Most dates and sums depend on whether a
 * prolongation with the given closed date already exists: an existing one supplies its own dates
 * and sums, otherwise the next prolongation is projected from the contract's closed date or a
 * custom extension date. Dictionary.Add throws on a repeated key, so each key may be added only
 * once per call, which AddTagForCurrentDate guards against itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using OBBELOR.Libs;
using OBBELOR.Libs.Text;

using Tortalor.Aquilon2.Core;

using static RennoLio.Dogovor;

using DRADELIN.Base;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Common;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.FinTech;
using DRADELIN.Base.Utils;
using DRADELIN.Common;
using DRADELIN.Common.Tarifs;
using Config = DRADELIN.Base.Config;

public partial class Print
{
    /// <summary>
    /// Returns the filled tag dictionary and hands back, through contextResult, whatever
    /// AddTagsForPaymentGraph returns. A zero deltaContractSum leaves the contract sum untouched,
    /// and a customExtendDate no later than DateTime2.MinSystemDate means no custom extension date
    /// was given.
    /// </summary>
    public static Dictionary<string, string> GetTagsForDogProlongation(Item dog, Item dogUser, DateTime prolongationClosedDate, DateTime dogovorClosedDate, DateTime operationDate, long deltaContractSum, DateTime customExtendDate, out object contextResult)
    {
        DogovorInfo di = new DogovorInfo(dog);
        // The sum is changed on the wrapper before any tag helper runs, so every tag below sees
        // the adjusted sum and the recomputed payment values.
        if (deltaContractSum != 0)
        {
            di.DBItem.Properties[72].ObjectValue = (di.DBItem.Properties[72] as IntegerProperty).TypedValue + deltaContractSum;
            // пересчитываем процент
            double minDaysPay = 0;
            // Without a custom percent the tariff computes the period payment and also fills
            // minDaysPay; with one, the custom percent computes the sum and minDaysPay stays 0.
            double paySumm = (di.CustomPercent == null ? di.Tarif.CalcPeriodPay(out minDaysPay) : di.CustomPercent.CalcSum(di.Tarif.DogovorSumm, di.Tarif.CountPeriods, false));
            di.DBItem.AliasProperties["paymentSumm"].ObjectValue = paySumm;
            di.DBItem.AliasProperties["minPay"].ObjectValue = minDaysPay;
        }
        // May return null; that null picks the "projected next prolongation" branch in both blocks
        // further down.
        ProlongationInfo selectedProl = di.ProlongationsInfo.GetProlongationByClosedDate(prolongationClosedDate);
        Dictionary<string, string> tags = new Dictionary<string, string>();
        AddTagForCurrentDate(tags);
        AddTagsForOperationDate(tags, operationDate);
        AddTagDogovorNumber(tags, di);
        if (selectedProl != null)
        {
            // The document date is the action date of the existing prolongation, or today when
            // none matches.
            AddTagDate(tags, selectedProl.ActionDate, "");
        }
        else
        {
            AddTagDate(tags, DateTime.Now.Date, "");
        }
        AddTagForFizLico(tags, di, di.Client, di.CompanySignInfo, null, "");
        AddTagsForGuarantors(tags, di);
        AddTagsCompany(tags, di, dogUser, false, true);

        // The collateral found here is reused by the payment graph and leasing helpers, so this
        // call must come before them.
        CollateralBase collFromContext = AddTagForCollateral(tags, di, "");
        contextResult = AddTagsForPaymentGraph(tags, di, collFromContext);
        AddTagsForLeasing(tags, di, collFromContext);
        AddTagsForAttorney(tags, di);
        // The split percent is printed as a number, in words, and in words upper-cased for
        // templates that need capitals.
        tags.Add("splitPercentValue", PrintedSumm(di.SplitPercent));
        tags.Add("splitPercentValueWritting", Morfology.ConvertNumericToText(di.SplitPercent, true).Trim());
        tags.Add("splitPercentValueWrittingUpper", Morfology.ConvertNumericToText(di.SplitPercent, true).Trim().ToUpper());
        AddTagsForContractAttributes(tags, di);
        AddTagActionsTable(tags, di);

        int prolCount = 0;
        int prevCountDays = 0;
        double penySumm = 0;
        double banSumm = 0;
        double payBanSumm = 0;
        double discountSumm = 0;
        double actDiscount = 0;
        double calculatedBanSumm = 0;
        double additionalServiceSumm = 0;
        ClosedPayTypes paidPayType = ClosedPayTypes.ZeroPay;
        double contractSum = di.ContractSum;
        double endClosedSumm = di.EndClosedSumm;
        if ((di.ProlongationsInfo != null) && (di.ProlongationsInfo.ReverseList.Count > 0))
        {
            double prolongationSum = new List<ProlongationInfo>(from x in di.ProlongationsInfo.ReverseList where !x.IsBan select x)
                .Sum(x => x.OriginalSumm + x.LegalPeriodPercentSumm);
        }
        int usedDays = 0;
        double splitPercentSum = 0;
        if (selectedProl != null)
        {
            // For an existing prolongation the amounts are those due up to its end date, and used
            // days are counted up to the same date; calculatedBanSumm stays 0 on this path.
            splitPercentSum = di.GetProlongationSumm(selectedProl.ProlongationToDate, out penySumm, out banSumm, out payBanSumm, out discountSumm, out actDiscount, out additionalServiceSumm);
            usedDays = di.CountUsedDays(di.CurrentPaymentGraph, selectedProl.ProlongationToDate);
        }
        else
        {
            // For a projected prolongation the payment is taken at the contract's closed date. The
            // calculated ban sum, rounded to an integer by Convert.ToInt32, is added both to the
            // ban tag value and to this sum, and the calculated discount, rounded the same way, is
            // subtracted.
            splitPercentSum = di.GetPaymentSumm(true, out prevCountDays, out penySumm, out banSumm, out payBanSumm, out actDiscount, out additionalServiceSumm, out paidPayType, dogovorClosedDate, false, null);
            calculatedBanSumm = Convert.ToInt32(di.GetCalculatedBanSumm(null));
            payBanSumm = payBanSumm + calculatedBanSumm;
            discountSumm = Convert.ToInt32(di.GetCalculatedDiscountSumm(null));
            splitPercentSum = splitPercentSum + calculatedBanSumm;
            splitPercentSum = splitPercentSum - discountSumm;
            usedDays = di.CountUsedDays(di.CurrentPaymentGraph, dogovorClosedDate);
            splitPercentSum = splitPercentSum - prevCountDays;
        }

        DateTime prolDate = DateTime2.MinSystemDate;
        DateTime prolTo = DateTime2.MinSystemDate;
        DateTime legalPeriodBegin = DateTime2.MinSystemDate;
        DateTime prevPeriodFrom = DateTime2.MinSystemDate;
        DateTime prevPeriodTo = DateTime2.MinSystemDate;
        if (selectedProl != null)
        {
            prolDate = selectedProl.ProngationDate;
            prolTo = selectedProl.ProlongationToDate;
            legalPeriodBegin = prolTo.AddDays(1); //начало ЛП
            prolCount = selectedProl.Number;
        }
        else
        {
            // An explicit extension date wins; otherwise the next period starts from the date
            // GetNextStartDate derives from the closed date.
            if (customExtendDate > DateTime2.MinSystemDate)
            {
                prolDate = customExtendDate;
            }
            else
            {
                prolDate = di.GetNextStartDate(dogovorClosedDate);
            }
            // The end date counts the start day itself. Example: start 01.03 with CountPeriods 30
            // gives 30.03, or 31.03 when OneDayPlusToPaymentDate is set, and the legal period then
            // begins the next day.
            prolTo = prolDate.AddDays(di.Tarif.CountPeriods - 1);
            if (di.OneDayPlusToPaymentDate)
            {
                prolTo = prolTo.AddDays(1);
            }
            legalPeriodBegin = prolTo.AddDays(1);
            if ((di.ProlongationsInfo != null) && (di.ProlongationsInfo.ReverseList.Count > 0))
            {
                // The new prolongation is numbered one past the Number of the first ReverseList
                // entry, e.g. 2 becomes 3; with no prolongations it is the first.
                prolCount = di.ProlongationsInfo.ReverseList[0].Number + 1;
            }
            else
            {
                prolCount = 1;
            }
        }
        // For a contract with a parent, the previous period runs from creation to the actual
        // close, or to the given closed date while no actual close date is set. Otherwise it spans
        // the preceding prolongation, or, when there is none, creation to the current period's
        // closed date.
        if (di.ParentContractId > 0)
        {
            prevPeriodFrom = di.CreationDate;
            if (di.FactClosedDate == DateTime2.MinSystemDate)
            {
                prevPeriodTo = dogovorClosedDate;
            }
            else
            {
                prevPeriodTo = di.FactClosedDate;
            }
        }
        else if (selectedProl != null)
        {
            if (selectedProl.PrevProlongation != null)
            {
                prevPeriodFrom = selectedProl.PrevProlongation.ProngationDate;
                prevPeriodTo = selectedProl.PrevProlongation.ProlongationToDate;
            }
            else
            {
                prevPeriodFrom = di.CreationDate.Date;
                prevPeriodTo = di.GetCurrentPeriodClosedDate(dogovorClosedDate);
            }
        }
        else
        {
            prevPeriodFrom = di.CreationDate.Date;
            prevPeriodTo = di.GetCurrentPeriodClosedDate(dogovorClosedDate);
        }
        Tarif tarif = di.Tarif;
        // From here on the tags are filled from the values settled above; only the per-day custom
        // percent block below adds new branching.
        tags.Add("countUsedDays", usedDays.ToString());
        tags.Add("yearPercent", PSK.GetPercentString(tarif.YearPercent));
        tags.Add("yPer", PSK.GetPercentString(tarif.YearPercent));
        tags.Add("yearPercentWritting", Morfology.ConvertNumericToText(tarif.YearPercent, true).Trim());
        tags.Add("yearPercentWrittingUpper", Morfology.ConvertNumericToText(tarif.YearPercent, true).Trim().ToUpper());
        tags.Add("pskPercent", PSK.GetPercentString(tarif.PSK));
        tags.Add("pskPercentWritting", Morfology.ConvertNumericToText(tarif.PSK, true).Trim());
        tags.Add("pskPercentWrittingUpper", Morfology.ConvertNumericToText(tarif.PSK, true).Trim().ToUpper());
        tags.Add("yearPercentByMonth", PSK.GetPercentString(tarif.YearPercentByMonth));
        tags.Add("yPerBM", PSK.GetPercentString(tarif.YearPercentByMonth));
        tags.Add("yearPercentByMonthWritting", Morfology.ConvertNumericToText(tarif.YearPercentByMonth, true).Trim());
        string cpIp_Period_F = "";
        string cpIp_0 = "";
        string cpIp_1 = "";
        string cpIp_2 = "";
        // Custom percent tags are produced only when a custom percent with at least one entry
        // exists; otherwise the four custom keys below are still added, all empty.
        if ((di.CustomPercent != null) && (di.CustomPercent.PercentData != null) && (di.CustomPercent.PercentData.Count > 0))
        {
            for (int i = 0; i < di.CustomPercent.PercentData.Count; i++)
            {
                // Добавлние доступа к точным данным процентов за день
                tags.Add("CPIPF-" + i, di.CustomPercent.PercentData[i].NotRoundedDayPercent.ToString());
            }
            cpIp_Period_F = "в день:^^^";
            int k = 0;
            // Only the first three entries by DayBegin get their own CPIP-0..2 tag; every entry,
            // including any beyond three, is appended to the period string, each followed by the
            // "^^^" marker.
            foreach (CustomPercentInfo cpi in from x in di.CustomPercent.PercentData orderby x.DayBegin select x)
            {
                switch (k)
                {
                    case 0:
                        {
                            cpIp_0 = cpi.DayPercent + "%";
                            break;
                        }
                    case 1:
                        {
                            cpIp_1 = cpi.DayPercent + "%";
                            break;
                        }
                    case 2:
                        {
                            cpIp_2 = cpi.DayPercent + "%";
                            break;
                        }
                }
                k++;
                cpIp_Period_F += " с " + cpi.DayBegin + " - " + cpi.DayEnd + ": " + cpi.DayPercent + "%^^^";
            }
        }
        tags.Add("customPercentDayPercent", cpIp_Period_F);
        tags.Add("CPIP-0", cpIp_0);
        tags.Add("CPIP-1", cpIp_1);
        tags.Add("CPIP-2", cpIp_2);
        // The same contract sum is exposed under several key names; kop_ variants include kopecks
        // and Writing variants spell the amount out.
        tags.Add("price", PrintedSumm(contractSum));
        tags.Add("kop_price", PrintedSummWithKop(contractSum));
        tags.Add("priceWriting", PrintedLetterSum(contractSum));
        tags.Add("kop_priceWriting", PrintedLetterSummWithKop(contractSum));
        tags.Add("currentContractSum", PrintedSumm(contractSum));
        tags.Add("kop_currentContractSum", PrintedSummWithKop(contractSum));
        tags.Add("currentContractSumWriting", PrintedLetterSum(contractSum));
        tags.Add("kop_currentContractSumWriting", PrintedLetterSummWithKop(contractSum));
        tags.Add("closedSumm", PrintedSumm(endClosedSumm));
        tags.Add("cSumm", PrintedSumm(endClosedSumm));
        tags.Add("kop_cSumm", PrintedSummWithKop(endClosedSumm));
        tags.Add("closedSummWriting", PrintedLetterSum(endClosedSumm));
        // The dogovorSumm tags carry the computed prolongation payment, not the contract sum.
        tags.Add("dogovorSumm", PrintedSumm(splitPercentSum));
        tags.Add("dogovorSummString", PrintedLetterSum(splitPercentSum));
        tags.Add("penySumm", PrintedSumm(penySumm));
        tags.Add("kop_penySumm", PrintedSummWithKop(penySumm));
        tags.Add("penySummString", PrintedLetterSum(penySumm));
        tags.Add("banSumm", PrintedSumm(payBanSumm));
        tags.Add("banSummString", PrintedLetterSum(payBanSumm));
        tags.Add("actionsSumm", PrintedSumm(actDiscount));
        tags.Add("actionsSummString", PrintedLetterSum(actDiscount));
        tags.Add("prolongationDate", prolTo.ToString("dd.MM.yyyy"));
        tags.Add("prolongationFromDate", prolDate.ToString("dd.MM.yyyy"));
        tags.Add("legalPreriodBegin", legalPeriodBegin.ToString("dd.MM.yyyy") + " г.");
        tags.Add("lpBegin", legalPeriodBegin.ToString("dd.MM.yyyy"));
        // The legal period spans GetLegalPeriodCountDays days from its first day, and the sale
        // date is the day after it ends. Example: begin 01.04 with 10 days gives end 10.04 and
        // sale date 11.04.
        tags.Add("legalPreriodEnd", legalPeriodBegin.AddDays(di.GetLegalPeriodCountDays(prolTo) - 1).ToString("dd.MM.yyyy") + " г.");
        tags.Add("lpEnd", legalPeriodBegin.AddDays(di.GetLegalPeriodCountDays(prolTo) - 1).ToString("dd.MM.yyyy"));
        tags.Add("saleDate", legalPeriodBegin.AddDays(di.GetLegalPeriodCountDays(prolTo)).ToString("dd.MM.yyyy") + " г.");
        tags.Add("prevPeriodDateFrom", prevPeriodFrom.ToString("dd.MM.yyyy") + " г.");
        tags.Add("prevPeriodDateTo", prevPeriodTo.ToString("dd.MM.yyyy") + " г.");
        tags.Add("openedDate", di.CreationDate.ToString("dd.MM.yyyy"));
        tags.Add("oDate", di.CreationDate.ToString("dd.MM.yyyy"));
        tags.Add("numberDaysForProperty", di.Tarif.CountPeriods.ToString());
        tags.Add("numberDaysForPropertyWritting", Morfology.ConvertNumericToText(di.Tarif.CountPeriods).Trim());
        tags.Add("periodString", di.Tarif.FullPeriodString);
        // The fixed automatic-prolongation clause is printed only when the contract has no current
        // payment graph.
        if (di.CurrentPaymentGraph == null)
        {
            tags.Add("xProlongationString", "Стороны договорились, что при внесении в конце срока действия договора только процентов за пользование микрозаймом настоящий договор пролонгируется на новый срок на прежних условиях, при этом размер полной стоимости кредита и процентная ставка по кредиту не изменяется.");
        }
        else
        {
            tags.Add("xProlongationString", "");
        }
        tags.Add("prolongationNumber", prolCount.ToString());
        string prolSeparator = "";
        // The separator grows with the prolongation number: number 3 yields two repetitions,
        // number 1 an empty string.
        for (int i = 1; i < prolCount; i++)
        {
            prolSeparator += " ### ### ### ###";
        }
        tags.Add("prolongationSeparator", prolSeparator);
        tags.Add("fine", di.Tarif.PeriodPercent.ToString());
        tags.Add("fineWritting", Morfology.ConvertNumericToText(di.Tarif.PeriodPercent, true).Trim());
        // When GetFloorPart returns 0 the word "процент" is declined for the integer part of the
        // percent; otherwise the fixed form "процента" is used. The same rule repeats for the day
        // and legal-period percents.
        int prt = CommonTools.GetFloorPart(di.Tarif.PeriodPercent);
        if (prt == 0)
        {
            tags.Add("fineTitle", Morfology.GetNumericWordForm("процент", "", "а", "ов", (int)di.Tarif.PeriodPercent));
        }
        else
        {
            tags.Add("fineTitle", "процента");
        }
        tags.Add("fineSumm", PrintedSumm(di.EndPaymentsSumm));
        tags.Add("fSumm", PrintedSumm(di.EndPaymentsSumm));
        tags.Add("kop_fSumm", PrintedSummWithKop(di.EndPaymentsSumm));
        tags.Add("fineSummString", PrintedLetterSum(di.EndPaymentsSumm));
        tags.Add("dogovorSummMoneyStringUpper", PrintedMoneySum(di.EndPaymentsSumm, false).ToUpper()); // сумма догова прописью
        tags.Add("fineDay", di.Tarif.DayPercent.ToString());
        tags.Add("fineDayWritting", Morfology.ConvertNumericToText(di.Tarif.DayPercent, true).Trim());
        prt = CommonTools.GetFloorPart(di.Tarif.DayPercent);
        if (prt == 0)
        {
            tags.Add("fineDayTitle", Morfology.GetNumericWordForm("процент", "", "а", "ов", (int)di.Tarif.DayPercent));
        }
        else
        {
            tags.Add("fineDayTitle", "процента");
        }
        tags.Add("zaimParkingCost", di.ZaimParkingCost.ToString());
        tags.Add("zaimParkingCostWritting", PrintedLetterSum(di.ZaimParkingCost));

        int wholePart = 0;
        int kopPart = 0;

        double prefDayPercent = CommonTools.GetDouble(di.PreferentialPeriodDayPercent);
        // GetDouble signals an unparsable value with double.MinValue; it is treated as 0 here, and
        // 0 then falls back to the tariff's day percent, so an empty, bad or zero preferential
        // rate all print the tariff rate.
        if (prefDayPercent == double.MinValue)
        {
            prefDayPercent = 0;
        }
        if (prefDayPercent == 0)
        {
            prefDayPercent = tarif.DayPercent;
        }
        // The daily payment is split into whole and kopeck parts so the kopecks can be printed
        // separately.
        CommonTools.SplitSum(di.LegalPeriodDaylyPaymentSumm, out wholePart, out kopPart);
        tags.Add("legalPeriodDaylyPay", PrintedSumm((long)wholePart));
        // Kopecks are always two digits: 0 gives "00", 5 gives "05", 42 gives "42".
        tags.Add("legalPeriodDaylyPayKop", kopPart == 0 ? "00" : kopPart < 10 ? "0" + kopPart : "" + kopPart);
        tags.Add("legalPeriodFine", prefDayPercent.ToString());
        tags.Add("legalPeriodFineWritting", Morfology.ConvertNumericToText(prefDayPercent, true).Trim());
        prt = CommonTools.GetFloorPart(prefDayPercent);
        if (prt == 0)
        {
            tags.Add("legalPeriodFineTitle", Morfology.GetNumericWordForm("процент", "", "а", "ов", (int)prefDayPercent));
        }
        else
        {
            tags.Add("legalPeriodFineTitle", "процента");
        }
        tags.Add("discountSumm", PrintedSumm(discountSumm));
        tags.Add("discountSummString", PrintedLetterSum(discountSumm));
        tags.Add("actDiscountSumm", PrintedSumm(actDiscount));
        tags.Add("actDiscountSummString", PrintedLetterSum(actDiscount));
        tags.Add("totalDiscountSumm", PrintedSumm(discountSumm + actDiscount));
        tags.Add("totalDiscountSummString", PrintedLetterSum(discountSumm + actDiscount));
        tags.Add("addSrvSumm", PrintedSumm(additionalServiceSumm));
        tags.Add("kop_addSrvSumm", PrintedSummWithKop(additionalServiceSumm));
        double percentValue = CommonTools.GetPercent(di.ContractSum, additionalServiceSumm);
        tags.Add("percent_addSrvSumm", PrintedSumm(percentValue));
        tags.Add("addSrvSummString", PrintedLetterSum(additionalServiceSumm));

        // The discount is expressed as a percentage twice, against the additional service sum here
        // and against penySumm below; each "WithotDiscount" pair takes the amount less the
        // discount, relative to the contract sum and as an amount with kopecks.
        double discountAdditionalSrvPercent = CommonTools.GetPercent(additionalServiceSumm, discountSumm);
        tags.Add("discountAdditionalServiceSummPercent", PrintedSumm(Math.Round(discountAdditionalSrvPercent, 2)));
        double discountAdditionalSrvPercentWithotDiscount = CommonTools.GetPercent(di.ContractSum, additionalServiceSumm - discountSumm);
        tags.Add("discountAdditionalServicePecentWithotDiscount", PrintedSumm(discountAdditionalSrvPercentWithotDiscount));
        tags.Add("additionalServicePecentWithotDiscount", PrintedSummWithKop(additionalServiceSumm - discountSumm));

        double discountSummPercent = CommonTools.GetPercent(penySumm, discountSumm);
        tags.Add("discountSummPercent", PrintedSumm(Math.Round(discountSummPercent, 2)));
        double costPercentValueWithotDiscount = CommonTools.GetPercent(di.ContractSum, penySumm - discountSumm);
        tags.Add("percentValueWithotDiscount", PrintedSumm(costPercentValueWithotDiscount));
        tags.Add("percentWithotDiscount", PrintedSummWithKop(penySumm - discountSumm));
        return tags;
    }

    /// <summary>
    /// Adds the raw attribute and its number-in-words form under the given suffix; both keys are
    /// always added, the second left empty when the value does not parse or is 2147483647 or more.
    /// </summary>
    private static void AddTagForSinglAttribute(Dictionary<string, string> tags, string sufix, string attrVal)
    {
        double dblVal = 0;
        string numText = "";
        tags.Add("cAttr_" + sufix, attrVal);
        dblVal = CommonTools.GetDouble(attrVal);
        if ((dblVal != double.MinValue) && (dblVal < 2147483647))
        {
            numText = Morfology.ConvertNumericToText(dblVal, true).Trim();
        }
        tags.Add("cAttr_NumText_" + sufix, numText);
    }


    /// <summary>
    /// Fills cAttr_1..cAttr_10 and their cAttr_NumText_ counterparts, one pair per custom contract
    /// attribute.
    /// </summary>
    private static void AddTagsForContractAttributes(Dictionary<string, string> tags, DogovorInfo di)
    {
        AddTagForSinglAttribute(tags, "1", di.CustomAttribute1);
        AddTagForSinglAttribute(tags, "2", di.CustomAttribute2);
        AddTagForSinglAttribute(tags, "3", di.CustomAttribute3);
        AddTagForSinglAttribute(tags, "4", di.CustomAttribute4);
        AddTagForSinglAttribute(tags, "5", di.CustomAttribute5);
        AddTagForSinglAttribute(tags, "6", di.CustomAttribute6);
        AddTagForSinglAttribute(tags, "7", di.CustomAttribute7);
        AddTagForSinglAttribute(tags, "8", di.CustomAttribute8);
        AddTagForSinglAttribute(tags, "9", di.CustomAttribute9);
        AddTagForSinglAttribute(tags, "10", di.CustomAttribute10);
    }

    /// <summary>
    /// Each key is added only if absent, so values already present are kept and a repeated call
    /// does not throw. A single DateTime.Now reading feeds every tag, so the date, time and
    /// +30/+45/+60 minute values are consistent with one another.
    /// </summary>
    protected static void AddTagForCurrentDate(Dictionary<string, string> tags, DateTime? customDate = null)
    {
        DateTime currentDate = DateTime.Now;
        if (!tags.ContainsKey("currentDate"))
        {
            tags.Add("currentDate", currentDate.Date.ToString(Config.DefaultDateFormat));
        }
        if (!tags.ContainsKey("currentDateDay"))
        {
            tags.Add("currentDateDay", currentDate.Date.ToString("dd"));
        }
        if (!tags.ContainsKey("currentDateMonth"))
        {
            tags.Add("currentDateMonth", DateTime2.GetMonthTitle(currentDate.Date, true));
        }
        if (!tags.ContainsKey("currentDateYear"))
        {
            tags.Add("currentDateYear", currentDate.Date.Year.ToString());
        }
        if (!tags.ContainsKey("currentDateTime"))
        {
            tags.Add("currentDateTime", currentDate.ToString(Config.DefaultTimeMediumFormat));
        }
        if (!tags.ContainsKey("currentDateTimePlus30Min"))
        {
            tags.Add("currentDateTimePlus30Min", currentDate.AddMinutes(30).ToString(Config.DefaultTimeMediumFormat));
        }
        if (!tags.ContainsKey("currentDateTimePlus45Min"))
        {
            tags.Add("currentDateTimePlus45Min", currentDate.AddMinutes(45).ToString(Config.DefaultTimeMediumFormat));
        }
        if (!tags.ContainsKey("currentDateTimePlus60Min"))
        {
            tags.Add("currentDateTimePlus60Min", currentDate.AddMinutes(60).ToString(Config.DefaultTimeMediumFormat));
        }
        if (!tags.ContainsKey("currentTime"))
        {
            tags.Add("currentTime", currentDate.ToString(Config.OnlyTimeDateFormat));
        }
        if (!tags.ContainsKey("currentTimePlus30Min"))
        {
            tags.Add("currentTimePlus30Min", currentDate.AddMinutes(30).ToString(Config.OnlyTimeDateFormat));
        }
        if (!tags.ContainsKey("currentTimePlus45Min"))
        {
            tags.Add("currentTimePlus45Min", currentDate.AddMinutes(45).ToString(Config.OnlyTimeDateFormat));
        }
        if (!tags.ContainsKey("currentTimePlus60Min"))
        {
            tags.Add("currentTimePlus60Min", currentDate.AddMinutes(60).ToString(Config.OnlyTimeDateFormat));
        }
    }
}
