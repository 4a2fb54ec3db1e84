/*
 * Builds the dictionary of template tags, each key mapped to a display string, used to print a
 * contract-related document from one contract item. The item is wrapped in DogovorInfo, and the
 * same dictionary is passed to helpers for dates, parties, company, collateral, payment graph,
 * leasing and attorney. Amounts, rates, dates and fixed document sentences are then computed
 * inline. Many amounts appear under several keys: figure, words, upper case, and the WithKop
 * forms. Dictionary.Add throws on a repeated key, so every key added here must be new, including
 * against keys the helpers may place.
 */
using OBBELOR.Libs;
using OBBELOR.Libs.Text;
using Tortalor.Aquilon2.Core;
using static RennoLio.Dogovor;
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Auto;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Classes.Documents;
using DRADELIN.Base.Classes.Vehicle;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Collaterals.Vehicle;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.FinTech;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Users;
using DRADELIN.Base.Utils;
using DRADELIN.Common;
using DRADELIN.Common.Helpers;
using DRADELIN.Common.Tarifs;
using Config = DRADELIN.Base.Config;

public partial class Print
{
    /// <summary>
    /// Returns the filled dictionary. contextResult receives whatever AddTagsForPaymentGraph
    /// returns. dogUser goes only to AddTagsCompany, and operationUser is optional. operationDate
    /// drives the operation-date tags and the moment for which the graph's cash payments are
    /// computed.
    /// </summary>
    public static Dictionary<string, string> GetTagsForDogOterDocument(Item dog, Item dogUser, DateTime operationDate, Item operationUser, out object contextResult)
    {
        // Contract data below is read through this DogovorInfo wrapper; the raw item is reached
        // again only through di.DBItem for the stored DATE field.
        RennoLio.Dogovor.DogovorInfo di = new DogovorInfo(dog);

        string dogovorNumber = di.StringNumber;
        Dictionary<string, string> tags = new Dictionary<string, string>();

        DateTime? opDate = null;

        // opDate stays null when the operation falls on today's date. For any other day it becomes
        // that date with the current time of day appended, and only AddTagForCurrentDate receives
        // it. AddTagsForOperationDate always gets the raw operationDate.
        if (operationDate.Date != DateTime.Now.Date)
            opDate = DateTools.AppenCurrentTimeToDate(operationDate);

        AddTagForCurrentDate(tags, opDate);
        AddTagsForOperationDate(tags, operationDate);

        // For prolongation type "1", the document date is the DATE field stored on the contract
        // record. If that field equals MinSystemDate it is treated as unset and the creation date
        // is used, as it is for every other prolongation type.
        if (di.ProlongationType == "1")
        {
            if (((DateTimeProperty)di.DBItem.Properties[DogovorFields.DATE]).TypedValue != OBBELOR.Libs.DateTime2.MinSystemDate)
                AddTagDate(tags, ((DateTimeProperty)di.DBItem.Properties[DogovorFields.DATE]).TypedValue);
            else
                AddTagDate(tags, di.CreationDate);
        }
        else
        {
            AddTagDate(tags, di.CreationDate);
        }

        AddTagsForBonuses(di, tags);
        AddTagDogovorNumber(tags, di);
        // The client is tagged here with an empty postfix and again just below under postfix "88".
        AddTagForFizLico(tags, di, di.Client, di.CompanySignInfo, null, "");
        AddTagsForContactsPersons(tags, null, di.Client);

        // Postfix "88" describes whoever owns the pledged property: the owner when
        // di.PropertyOwner is non-null, otherwise the client. The "88" tags are therefore
        // requested in both cases.
        if (di.PropertyOwner != null)
            AddTagForFizLico(tags, di, di.PropertyOwner, di.CompanySignInfo, null, "88");
        else
            AddTagForFizLico(tags, di, di.Client, di.CompanySignInfo, null, "88");

        AddTagsForGuarantors(tags, di);
        AddTagsCompany(tags, di, dogUser, false, true);
        // The creator tags use the contract user found by OpenManagerId. When no such user is
        // returned, the null-conditional passes a null userId to AddTagsForUser.
        AddTagsForUser(tags, userId: di.GetContractUser("OpenManagerId", true)?.CurrentItem, postFix: "-creator", company: di.CompanyId);

        // The collateral returned here is reused three times: by the payment-graph helper, by the
        // leasing helper, and later in a CollateralAuto check that builds the vehicle document
        // strings.
        CollateralBase coll = AddTagForCollateral(tags, di, "");

        // contextResult is assigned here and not changed afterwards.
        contextResult = AddTagsForPaymentGraph(tags, di, coll);

        AddTagsForLeasing(tags, di, coll);
        AddTagsForAttorney(tags, di);

        tags.Add("splitPercentValue", PrintedSumm(di.SplitPercent));
        tags.Add("splitPercentValueWritting", Morfology.ConvertNumericToText(di.SplitPercent, true).Trim());
        tags.Add("splitPercentValueWrittingUpper", Morfology.ConvertNumericToText(di.SplitPercent, true).Trim().ToUpper());

        AddTagsForContractAttributes(tags, di);
        AddTagActionsTable(tags, di);

        // calcSum drops the sign of the calculation debit and rounds to two places, so -1234.567
        // prints as 1234.57.
        double sum = Math.Round(Convert.ToDouble(Math.Abs(di.CurrentCalculationsDebitSumSt)), 2);
        tags.Add("calcSum", PrintedSumm(sum));
        tags.Add("calcSumWritting", PrintedLetterSum(sum));
        // nowDate always uses the machine clock, not operationDate.
        tags.Add("nowDate", DateTime.Now.Date.ToString(Config.DefaultDateFormat));
        tags.Add("currentPaymentDate", di.PaymentDateSt.ToString(Config.DefaultDateFormat));

        // With a payment graph, currentDebitToPaymentDate is the TotalSumForPayment of the graph
        // item whose PaymentDate equals PaymentDateSt exactly, or 0 when no item matches. Without
        // a graph it is CaclPercentSumSt.
        decimal currentDebitToPaymentDate = 0;

        if (di.CurrentPaymentGraph != null)
        {
            PaymentGraphItem sel = di.CurrentPaymentGraph.Items.FirstOrDefault(x => x.PaymentDate == di.PaymentDateSt);

            if (sel != null)
            {
                currentDebitToPaymentDate = sel.TotalSumForPayment;
            }
        }
        else
        {
            currentDebitToPaymentDate = di.CaclPercentSumSt;
        }

        // Until a payment date later than MinSystemDate exists, the creation date stands in. The
        // three LastPaymentDate tags and their one-day offsets are therefore always present.
        if (di.LastPaymentDateTime > OBBELOR.Libs.DateTime2.MinSystemDate)
        {
            tags.Add("LastPaymentDate", di.LastPaymentDateTime.Date.ToString(Config.DefaultDateFormat));
            tags.Add("LastPaymentDate+1d", di.LastPaymentDateTime.Date.AddDays(1).ToString(Config.DefaultDateFormat));
            tags.Add("LastPaymentDate-1d", di.LastPaymentDateTime.Date.AddDays(-1).ToString(Config.DefaultDateFormat));
        }
        else
        {
            tags.Add("LastPaymentDate", di.CreationDate.Date.ToString(Config.DefaultDateFormat));
            tags.Add("LastPaymentDate+1d", di.CreationDate.Date.AddDays(1).ToString(Config.DefaultDateFormat));
            tags.Add("LastPaymentDate-1d", di.CreationDate.Date.AddDays(-1).ToString(Config.DefaultDateFormat));
        }

        // These accumulators start at zero and are filled only for payment-graph contracts that
        // have a matching cash option. Their tags are added further down in every case, so a
        // template sees 0 rather than a missing key.
        decimal todayPaymentBaseSum = 0;
        decimal todayPaymentSaldoSum = 0;
        decimal todayPaymentBaseAndSaldoSum = 0;
        decimal todayPaymentPercentSum = 0;
        decimal todayPaymentPenySum = 0;
        decimal todayPaymentBaseAndPercentSum = 0;
        decimal todayPaymentBaseAndSaldoAndPercentSum = 0;
        decimal todayPaymentBaseAndPercentAndPenySum = 0;
        decimal todayPaymentBaseAndSaldoAndPercentAndPenySum = 0;
        decimal todayPaymentPercentAndPenySum = 0;

        decimal todayPaymentTotalSum = 0;
        decimal todayPaymentTotalAndSaldoSum = 0;
        decimal todayPaymentTotalWithDebitSum = 0;
        decimal todayPaymentTotalAndSaldoWithDebitSum = 0;

        decimal fullClosePaymentBaseSum = 0;
        decimal fullClosePaymentPercentSum = 0;
        decimal fullClosePaymentPenySum = 0;
        decimal fullClosePaymentBaseAndPercentSum = 0;
        decimal fullClosePaymentBaseAndPercentAndPenySum = 0;
        decimal fullClosePaymentPercentAndPenySum = 0;
        decimal fullClosePaymentTotalSum = 0;
        decimal fullClosePaymentTotalWithDebitSum = 0;

        decimal topDebit = 0;

        // topDebit turns a negative calculation balance into a positive debt and ignores a
        // positive one: -250 gives 250, while 300 gives 0. It is added to the WithDebit totals
        // below.
        if (di.CurrentCalculationsDebitSumSt < 0)
            topDebit = di.CurrentCalculationsDebitSumSt * (-1);

        AddTagsForSum(tags, "debitSum", topDebit);
        string overdueDatesString = "";
        string overdueDatesWithCurrentDateString = "";
        string firstOverdueDate = "";

        // Overdue dates and cash options are computed only for payment-graph contracts. Other
        // contracts keep empty date strings and zero sums.
        if (di.IsPaymentGraphContract)
        {
            // Items with OperationId zero or below are taken as open, and open items dated before
            // today are overdue. Dates keep the graph's item order, so firstOverdueDate is the
            // first overdue item in that order.
            List<DateTime> overdueDates = di.CurrentPaymentGraph.Items.Where(x => x.OperationId <= 0 && x.PaymentDate < DateTime.Now.Date).Select(x => x.PaymentDate).ToList();

            if (overdueDates.Count > 0)
            {
                overdueDatesString = string.Join(",", overdueDates.Select(x => x.ToString(Config.DefaultDateFormat)));
                firstOverdueDate = overdueDates.First().ToString(Config.DefaultDateFormat);
            }

            // overdueDatesWithCurrentDateString lists every overdue date plus only the first open
            // date from today on. If no such open date exists, it stays empty even when overdue
            // dates exist. For example, overdue 01.03 and 01.04 with open 01.05 and 01.06 yield
            // the three dates 01.03, 01.04 and 01.05, joined by commas.
            List<DateTime> openDates = di.CurrentPaymentGraph.Items.Where(x => x.OperationId <= 0 && x.PaymentDate >= DateTime.Now.Date).Select(x => x.PaymentDate).ToList();

            if (openDates.Count > 0)
            {
                List<DateTime> comList = new List<DateTime>();

                comList.AddRange(overdueDates);
                comList.Add(openDates.First());

                overdueDatesWithCurrentDateString = string.Join(",", comList.Select(x => x.ToString(Config.DefaultDateFormat)));
            }

            // Cash options are computed for operationDate with the current time appended. The
            // overdue split above compares against today instead.
            List<KassaPaymentInfo> kassaPayments = di.GetPaymentsForGraph(di.CurrentPaymentGraph, DateTools.AppenCurrentTimeToDate(operationDate));

            // The current-period option is matched by its exact title text. If no option carries
            // that title, every today* sum stays zero.
            KassaPaymentInfo todayPayment = kassaPayments.FirstOrDefault(x => x.PaymentTitle == "Оплатить текущий период");

            if (todayPayment != null)
            {
                // SetCurrentSum is called with the calculation sum plus recalculation before any
                // field is read, so the values below come after that call. Both config flags count
                // as on only when equal to "1", and a contract without a company passes NDS 0.
                todayPayment.SetCurrentSum(todayPayment.TotalCalculationSum + todayPayment.RecalculationSumm, di.CurrentPaymentGraph, RennoLio.Config.PaymentGraph.PaymentGraph_ClosePeriodWithPeny == "1", di.Company?.NDS ?? 0, RennoLio.Config.PaymentGraph.PaymentGraph_CalcNDSUpper == "1");

                // pPenySumm folds AdditionalPercentForOverdue into the percent figure, so the
                // *PercentSum tags include it while PenySumm stays separate. For example, percent
                // 500 plus overdue 40 with peny 60 gives a percent tag of 540 and PercentAndPeny
                // of 600.
                decimal pPenySumm = todayPayment.PercentSumm + todayPayment.InputSumms.AdditionalPercentForOverdue;

                todayPaymentBaseSum = todayPayment.TotalBaseSumm;
                todayPaymentSaldoSum = todayPayment.ResultSaldo;
                todayPaymentBaseAndSaldoSum = todayPayment.TotalBaseSumm + todayPayment.ResultSaldo;
                todayPaymentPercentSum = pPenySumm;
                todayPaymentPenySum = todayPayment.InputSumms.PenySumm;
                todayPaymentBaseAndPercentSum = pPenySumm + todayPayment.TotalBaseSumm;
                todayPaymentBaseAndSaldoAndPercentSum = pPenySumm + todayPayment.ResultSaldo + todayPayment.TotalBaseSumm;
                todayPaymentBaseAndPercentAndPenySum = todayPayment.TotalBaseSumm + pPenySumm + todayPayment.InputSumms.PenySumm;
                todayPaymentBaseAndSaldoAndPercentAndPenySum = todayPayment.TotalBaseSumm + todayPayment.ResultSaldo + pPenySumm + todayPayment.InputSumms.PenySumm;
                todayPaymentPercentAndPenySum = pPenySumm + todayPayment.InputSumms.PenySumm;

                // The WithDebit totals add topDebit to the option's TotalPaymentSumm, so 1000 with
                // a topDebit of 250 gives 1250. The AndSaldo totals add ResultSaldo first.
                todayPaymentTotalSum = todayPayment.TotalPaymentSumm;
                todayPaymentTotalAndSaldoSum = todayPayment.TotalPaymentSumm + todayPayment.ResultSaldo;
                todayPaymentTotalWithDebitSum = todayPaymentTotalSum + topDebit;
                todayPaymentTotalAndSaldoWithDebitSum = todayPaymentTotalAndSaldoSum + topDebit;
            }

            // When no option carries the full-close title, the full-close figures are read from
            // the current-period option instead. In that case both sets come from the same object.
            KassaPaymentInfo fullClosePayment = kassaPayments.FirstOrDefault(x => x.PaymentTitle == "Полное закрытие");

            if (fullClosePayment == null)
                fullClosePayment = kassaPayments.FirstOrDefault(x => x.PaymentTitle == "Оплатить текущий период");

            if (fullClosePayment != null)
            {
                fullClosePayment.SetCurrentSum(fullClosePayment.TotalCalculationSum + fullClosePayment.RecalculationSumm, di.CurrentPaymentGraph, RennoLio.Config.PaymentGraph.PaymentGraph_ClosePeriodWithPeny == "1", di.Company?.NDS ?? 0, RennoLio.Config.PaymentGraph.PaymentGraph_CalcNDSUpper == "1");

                decimal pPenySumm = fullClosePayment.PercentSumm + fullClosePayment.InputSumms.AdditionalPercentForOverdue;

                fullClosePaymentBaseSum = fullClosePayment.TotalBaseSumm;
                fullClosePaymentPercentSum = pPenySumm;
                fullClosePaymentPenySum = fullClosePayment.InputSumms.PenySumm;
                fullClosePaymentBaseAndPercentSum = pPenySumm + fullClosePayment.TotalBaseSumm;
                fullClosePaymentBaseAndPercentAndPenySum = fullClosePayment.TotalBaseSumm + pPenySumm + fullClosePayment.InputSumms.PenySumm;
                fullClosePaymentPercentAndPenySum = pPenySumm + fullClosePayment.InputSumms.PenySumm;

                fullClosePaymentTotalSum = fullClosePayment.TotalPaymentSumm;
                fullClosePaymentTotalWithDebitSum = fullClosePaymentTotalSum + topDebit;
            }
        }

        // These three date strings are added for every contract and are empty when not computed.
        tags.Add("overdueDatesWithCurrentDateString", overdueDatesWithCurrentDateString);
        tags.Add("overdueDatesString", overdueDatesString);
        tags.Add("firstOverdueDate", firstOverdueDate);

        AddTagsForSum(tags, "todayPaymentBaseSum", todayPaymentBaseSum);
        AddTagsForSum(tags, "todayPaymentSaldoSum", todayPaymentSaldoSum);
        AddTagsForSum(tags, "todayPaymentBaseAndSaldoSum", todayPaymentBaseAndSaldoSum);
        AddTagsForSum(tags, "todayPaymentPercentSum", todayPaymentPercentSum);
        AddTagsForSum(tags, "todayPaymentPenySum", todayPaymentPenySum);
        AddTagsForSum(tags, "todayPaymentBaseAndPercentSum", todayPaymentBaseAndPercentSum);
        AddTagsForSum(tags, "todayPaymentBaseAndSaldoAndPercentSum", todayPaymentBaseAndSaldoAndPercentSum);
        AddTagsForSum(tags, "todayPaymentBaseAndPercentAndPenySum", todayPaymentBaseAndPercentAndPenySum);
        AddTagsForSum(tags, "todayPaymentBaseAndSaldoAndPercentAndPenySum", todayPaymentBaseAndSaldoAndPercentAndPenySum);
        AddTagsForSum(tags, "todayPaymentPercentAndPenySum", todayPaymentPercentAndPenySum);

        AddTagsForSum(tags, "todayPaymentTotalSum", todayPaymentTotalSum);
        AddTagsForSum(tags, "todayPaymentTotalAndSaldoSum", todayPaymentTotalAndSaldoSum);
        AddTagsForSum(tags, "todayPaymentTotalWithDebitSum", todayPaymentTotalWithDebitSum);
        AddTagsForSum(tags, "todayPaymentTotalAndSaldoWithDebitSum", todayPaymentTotalAndSaldoWithDebitSum);

        AddTagsForSum(tags, "fullClosePaymentBaseSum", fullClosePaymentBaseSum);
        AddTagsForSum(tags, "fullClosePaymentPercentSum", fullClosePaymentPercentSum);
        AddTagsForSum(tags, "fullClosePaymentPenySum", fullClosePaymentPenySum);
        AddTagsForSum(tags, "fullClosePaymentBaseAndPercentSum", fullClosePaymentBaseAndPercentSum);
        // Besides the usual sum tags, the base-plus-percent close amount also gets a string from
        // PrintNDSSum for the contract's company.
        tags.Add("fullClosePaymentBaseAndPercentSumNdsString", PrintNDSSum(Convert.ToDouble(fullClosePaymentBaseAndPercentSum), di.Company, false));
        AddTagsForSum(tags, "fullClosePaymentBaseAndPercentAndPenySum", fullClosePaymentBaseAndPercentAndPenySum);
        AddTagsForSum(tags, "fullClosePaymentPercentAndPenySum", fullClosePaymentPercentAndPenySum);
        AddTagsForSum(tags, "fullClosePaymentTotalSum", fullClosePaymentTotalSum);
        AddTagsForSum(tags, "fullClosePaymentTotalWithDebitSum", fullClosePaymentTotalWithDebitSum);
        // These offsets are calendar days added to PaymentDateSt.
        tags.Add("currentPaymentDate+10d", di.PaymentDateSt.AddDays(10).ToString(Config.DefaultDateFormat));
        tags.Add("currentPaymentDate+7d", di.PaymentDateSt.AddDays(7).ToString(Config.DefaultDateFormat));
        tags.Add("currentPaymentDate+5d", di.PaymentDateSt.AddDays(5).ToString(Config.DefaultDateFormat));
        tags.Add("currentPaymentDate+1d", di.PaymentDateSt.AddDays(1).ToString(Config.DefaultDateFormat));

        tags.Add("currentDebitToPaymentDate", PrintedSumm(currentDebitToPaymentDate));
        tags.Add("currentDebitToPaymentDateW", PrintedLetterSum(currentDebitToPaymentDate));
        tags.Add("currentDebitToPaymentDateWithKop", PrintedLetterSummWithKop(currentDebitToPaymentDate));
        tags.Add("currentDaysToPayment", di.DaysToPaymentSt.ToString());
        // currentOverdueDays is the magnitude of a negative DaysToPaymentSt and 0 otherwise: -3
        // gives 3, and 5 gives 0.
        tags.Add("currentOverdueDays", (di.DaysToPaymentSt < 0 ? Math.Abs(di.DaysToPaymentSt) : 0).ToString());

        // Each current* amount is printed four ways: figure, W words, WithKop, and WithKopX, which
        // passes two extra true flags. Math.Abs drops the sign, so a credit and a debt of equal
        // size print alike.
        tags.Add("currentDebit", PrintedSumm(Convert.ToDouble(Math.Abs(di.OperationBalanceSumSt))));
        tags.Add("currentDebitW", PrintedLetterSum((Math.Abs(di.OperationBalanceSumSt))));
        tags.Add("currentDebitWithKop", PrintedLetterSummWithKop(Math.Abs(di.OperationBalanceSumSt)));
        tags.Add("currentDebitWithKopX", PrintedLetterSummWithKop(Math.Abs(di.OperationBalanceSumSt), true, true));

        tags.Add("currentToPaymentBaseSum", PrintedSumm(Convert.ToDouble(Math.Abs(di.CurrentToPaymentBaseSumSt))));
        tags.Add("currentToPaymentBaseSumW", PrintedLetterSum((Math.Abs(di.CurrentToPaymentBaseSumSt))));
        tags.Add("currentToPaymentBaseWithKop", PrintedLetterSummWithKop(Math.Abs(di.CurrentToPaymentBaseSumSt)));
        tags.Add("currentToPaymentBaseWithKopX", PrintedLetterSummWithKop((Math.Abs(di.CurrentToPaymentBaseSumSt)), true, true));

        tags.Add("currentToPaymentPercentSum", PrintedSumm(Convert.ToDouble(Math.Abs(di.CurrentToPaymentPercentSumSt))));
        tags.Add("currentToPaymentPercentSumW", PrintedLetterSum((Math.Abs(di.CurrentToPaymentPercentSumSt))));
        tags.Add("currentToPaymentPercentSumWithKop", PrintedLetterSummWithKop(Math.Abs(di.CurrentToPaymentPercentSumSt)));
        tags.Add("currentToPaymentPercentSumWithKopX", PrintedLetterSummWithKop(Math.Abs(di.CurrentToPaymentPercentSumSt), true, true));

        tags.Add("currentToPaymentPenySum", PrintedSumm(Convert.ToDouble(Math.Abs(di.CurrentToPaymentPenySumSt))));
        tags.Add("currentToPaymentPenySumW", PrintedLetterSum((Math.Abs(di.CurrentToPaymentPenySumSt))));
        tags.Add("currentToPaymentPenySumWithKop", PrintedLetterSummWithKop(Math.Abs(di.CurrentToPaymentPenySumSt)));
        tags.Add("currentToPaymentPenySumWithKopX", PrintedLetterSummWithKop(Math.Abs(di.CurrentToPaymentPenySumSt), true, true));

        tags.Add("currentToPaymentBaseAndPercentSum", PrintedSumm(Convert.ToDouble(Math.Abs(di.CurrentToPaymentBaseAndPercentSumSt))));
        tags.Add("currentToPaymentBaseAndPercentSumW", PrintedLetterSum((Math.Abs(di.CurrentToPaymentBaseAndPercentSumSt))));
        tags.Add("currentToPaymentBaseAndPercentSumWithKop", PrintedLetterSummWithKop(Math.Abs(di.CurrentToPaymentBaseAndPercentSumSt)));
        tags.Add("currentToPaymentBaseAndPercentSumWithKopX", PrintedLetterSummWithKop(Math.Abs(di.CurrentToPaymentBaseAndPercentSumSt), true, true));

        // Combined tags add the parts before taking the absolute value, so parts of opposite sign
        // partly cancel: 100 and -30 print as 70.
        tags.Add("currentToPaymentBaseAndPercentAndPenySum", PrintedSumm(Convert.ToDouble(Math.Abs(di.CurrentToPaymentBaseAndPercentSumSt + di.CurrentToPaymentPenySumSt))));
        tags.Add("currentToPaymentBaseAndPercentAndPenySumW", PrintedLetterSum((Math.Abs(di.CurrentToPaymentBaseAndPercentSumSt + di.CurrentToPaymentPenySumSt))));
        tags.Add("currentToPaymentBaseAndPercentAndPenySumWithKop", PrintedLetterSummWithKop(Math.Abs(di.CurrentToPaymentBaseAndPercentSumSt + di.CurrentToPaymentPenySumSt)));
        tags.Add("currentToPaymentBaseAndPercentAndPenySumWithKopX", PrintedLetterSummWithKop(Math.Abs(di.CurrentToPaymentBaseAndPercentSumSt + di.CurrentToPaymentPenySumSt), true, true));

        tags.Add("currentToPaymentPercentAndPenySum", PrintedSumm(Convert.ToDouble(Math.Abs(di.CurrentToPaymentPercentSumSt + di.CurrentToPaymentPenySumSt))));
        tags.Add("currentToPaymentPercentAndPenySumW", PrintedLetterSum((Math.Abs(di.CurrentToPaymentPercentSumSt + di.CurrentToPaymentPenySumSt))));
        tags.Add("currentToPaymentPercentAndPenySumWithKop", PrintedLetterSummWithKop(Math.Abs(di.CurrentToPaymentPercentSumSt + di.CurrentToPaymentPenySumSt)));
        tags.Add("currentToPaymentPercentAndPenySumWithKopX", PrintedLetterSummWithKop(Math.Abs(di.CurrentToPaymentPercentSumSt + di.CurrentToPaymentPenySumSt), true, true));

        tags.Add("currentToPaymentTotalSum", PrintedSumm(Convert.ToDouble(Math.Abs(di.CurrentToPaymentTotalSumSt))));
        tags.Add("currentToPaymentTotalSumW", PrintedLetterSum((Math.Abs(di.CurrentToPaymentTotalSumSt))));
        tags.Add("currentToPaymentTotalSumWithKop", PrintedLetterSummWithKop(Math.Abs(di.CurrentToPaymentTotalSumSt)));
        tags.Add("currentToPaymentTotalSumWithKopX", PrintedLetterSummWithKop(Math.Abs(di.CurrentToPaymentTotalSumSt), true, true));

        // Operator tags exist only when operationUser is given. Without it, neither the "09" user
        // tags nor oUserShortFio are added.
        if (operationUser != null)
        {
            AddTagsForUser(tags, userId: operationUser, postFix: "09", company: di.CompanyId);
            string usrFio = operationUser.GetFio().Result;

            string[] fios = usrFio.Replace("  ", "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // The short name needs exactly three space-separated parts. It becomes the first part
            // followed by the initials of the other two, so "Surname Given Middle" gives "Surname
            // G. M."; any other count yields an empty string. RemoveEmptyEntries ensures every
            // part has a first character.
            if (fios.Length == 3)
            {
                tags.Add("oUserShortFio", fios[0] + " " + fios[1][0] + ". " + fios[2][0] + ".");
            }
            else
            {
                tags.Add("oUserShortFio", "");
            }
        }

        // Sale sums come from CarSaleInfo when present; otherwise all four keys are added empty.
        if (di.CarSaleInfo != null)
        {
            tags.Add("preSaleSum", PrintedSumm(di.CarSaleInfo.PreSaleSumm));
            tags.Add("preSaleSumWritting", PrintedLetterSum(di.CarSaleInfo.PreSaleSumm));
            tags.Add("minSaleSumm", PrintedSumm(di.CarSaleInfo.MinSaleSumm));
            tags.Add("minSaleSummWritting", PrintedLetterSum(di.CarSaleInfo.MinSaleSumm));
        }
        else
        {
            tags.Add("preSaleSum", "");
            tags.Add("preSaleSumWritting", "");
            tags.Add("minSaleSumm", "");
            tags.Add("minSaleSummWritting", "");
        }

        // factClosedDate stays blank until a closing date after MinSystemDate exists. This tag and
        // several date tags below use a literal dd.MM.yyyy format, so Config.DefaultDateFormat
        // does not affect them.
        if (di.FactClosedDate > OBBELOR.Libs.DateTime2.MinSystemDate)
            tags.Add("factClosedDate", di.FactClosedDate.ToString("dd.MM.yyyy"));
        else
            tags.Add("factClosedDate", "");

        tags.Add("price", PrintedSumm(di.ContractSum));
        tags.Add("kop_price", PrintedSummWithKop(di.ContractSum));
        tags.Add("priceWriting", PrintedLetterSum(di.ContractSum));
        tags.Add("kop_priceWriting", PrintedLetterSummWithKop(di.ContractSum));

        // The services total is 0 when OpenedServicesList is null.
        decimal addServicesSumXValue = di.OpenedServicesList != null ? (decimal)di.OpenedServicesList.Sum(x => x.Summ) : 0;

        tags.Add("addServicesSumX", PrintedSumm(addServicesSumXValue));
        tags.Add("addServicesSumXWriting", PrintedLetterSummWithKop(addServicesSumXValue));

        // The services sum is cast to long before subtracting, which drops its fractional part:
        // 100000 minus 15000.75 gives 85000.
        long priceWithotAddServices = di.ContractSum - (long)addServicesSumXValue;

        tags.Add("priceWithotAddServices", PrintedSumm(priceWithotAddServices));
        tags.Add("kop_priceWithotAddServices", PrintedSummWithKop(priceWithotAddServices));
        tags.Add("kop_priceWithotAddServicesEx", PrintedSummWithKopEx(priceWithotAddServices));
        tags.Add("priceWithotAddServicesWriting", PrintedLetterSum(priceWithotAddServices));
        tags.Add("kop_priceWithotAddServicesWriting", PrintedLetterSummWithKop(priceWithotAddServices));

        AddTagsForSum(tags, "additionalComissionSum", di.AdditionalComissionSum);
        // The 5-percent tag takes the share of 5 parts in 105 contained in the commission, rounded
        // to two places: 2100 * 5 / 105 = 100.00.
        AddTagsForSum(tags, "additionalComissionSum5Percent", Math.Round(di.AdditionalComissionSum * 5 / 105, 2));

        // dogovorSumm and dSumm print the same value under two keys.
        tags.Add("dogovorSumm", PrintedSumm(di.EndPaymentsSumm));
        tags.Add("dSumm", PrintedSumm(di.EndPaymentsSumm));
        tags.Add("kop_dSumm", PrintedSummWithKop(di.EndPaymentsSumm));
        tags.Add("dogovorSummString", PrintedLetterSum(di.EndPaymentsSumm));
        tags.Add("dogovorSummMoneyStringUpper", PrintedMoneySum(di.EndPaymentsSumm, false).ToUpper());

        // zDays, countPeriods and numberDaysForProperty all print CountPeriods.
        tags.Add("zDays", di.Tarif.CountPeriods.ToString());
        tags.Add("countPeriods", di.Tarif.CountPeriods.ToString());

        tags.Add("numberDaysForProperty", di.Tarif.CountPeriods.ToString());
        tags.Add("numberDaysForPropertyWritting", Morfology.ConvertNumericToText(di.Tarif.CountPeriods).Trim());

        tags.Add("periodString", di.Tarif.FullPeriodString);

        // The prolongation clause text is emitted only for contracts without a current payment
        // graph; graph contracts get an empty string.
        if (di.CurrentPaymentGraph == null)
        {
            tags.Add("xProlongationString", "Стороны договорились, что при внесении в конце срока действия договора только процентов за пользование микрозаймом настоящий договор пролонгируется на новый срок на прежних условиях, при этом размер полной стоимости кредита и процентная ставка по кредиту не изменяется.");
        }
        else
        {
            tags.Add("xProlongationString", "");
        }

        string prolongationVal = PrintedSumm(di.ProlongationPayVal);

        // The pay type from settings decides the suffix. "0" appends the amount in words and the
        // currency word, "1" appends a percent sign, and any other value leaves the bare figure.
        switch (RennoLio.Dogovor.Settings.ProlongationPayType(di.ContractTypeName))
        {
            case "0":
                // The words come from ProlongationPayVal, the same value as the figure.
                prolongationVal += " (" + PrintedLetterSum(di.ProlongationPayVal).Trim() + ") руб.";
                break;

            case "1":
                prolongationVal += "%";
                break;
        }

        tags.Add("prolongationVal", prolongationVal);
        AddTagsForFaces(tags, di.Filial.FilialRegion, 1);
        tags.Add("closedSumm", PrintedSumm(di.EndClosedSumm));
        tags.Add("cSumm", PrintedSumm(di.EndClosedSumm));
        tags.Add("kop_cSumm", PrintedSummWithKop(di.EndClosedSumm));
        tags.Add("closedSummWriting", PrintedLetterSum(di.EndClosedSumm));

        int floorPart = 0;

        tags.Add("fine", di.Tarif.PeriodPercent.ToString());
        tags.Add("fineWritting", Morfology.ConvertNumericToText(di.Tarif.PeriodPercent, true).Trim());

        // The title word after a rate follows this check. When GetFloorPart returns 0, the word
        // form is chosen from the rate cast to int; otherwise the fixed form "процента" is used.
        // The same pattern repeats for fineDay, doublefineDay, minPayValue and legalPeriodFine.
        floorPart = CommonTools.GetFloorPart(di.Tarif.PeriodPercent);

        if (floorPart == 0)
        {
            tags.Add("fineTitle", Morfology.GetNumericWordForm("процент", "", "а", "ов", (int)di.Tarif.PeriodPercent));
        }
        else
        {
            tags.Add("fineTitle", "процента");
        }

        Tarif tf = di.Tarif;

        // yPer and yPerBM repeat yearPercent and yearPercentByMonth under shorter keys.
        // yearPercentInt uses FormatSumm rather than the percent-string formatter.
        tags.Add("yearPercent", PSK.GetPercentString(tf.YearPercent));
        tags.Add("yearPercentInt", CommonTools.FormatSumm(tf.YearPercent));
        tags.Add("yPer", PSK.GetPercentString(tf.YearPercent));
        tags.Add("yearPercentWritting", Morfology.ConvertNumericToText(tf.YearPercent, true).Trim());
        tags.Add("yearPercentWrittingUpper", Morfology.ConvertNumericToText(tf.YearPercent, true).Trim().ToUpper());

        tags.Add("pskPercent", PSK.GetPercentString(tf.PSK));
        tags.Add("pskPercentWritting", Morfology.ConvertNumericToText(tf.PSK, true).Trim());
        tags.Add("pskPercentWrittingUpper", Morfology.ConvertNumericToText(tf.PSK, true).Trim().ToUpper());

        tags.Add("yearPercentByMonth", PSK.GetPercentString(tf.YearPercentByMonth));
        tags.Add("yPerBM", PSK.GetPercentString(tf.YearPercentByMonth));
        tags.Add("yearPercentByMonthWritting", Morfology.ConvertNumericToText(tf.YearPercentByMonth, true).Trim());

        // custom percent start

        string customPercentDayPercent = "";

        string CPIP_0_StavkaNumeric = "";
        string CPIP_1_StavkaNumeric = "";
        string CPIP_2_StavkaNumeric = "";

        // Custom percent tags need non-null data with at least one entry. Without it, CPIP-0..2
        // and customPercentDayPercent are empty and no CPIPF-k key exists.
        if (di.CustomPercent != null && di.CustomPercent.PercentData != null && di.CustomPercent.PercentData.Count > 0)
        {
            // CPIPF-k holds the unrounded day percent in the list's own order, with k starting at
            // 0.
            for (int k = 0; k < di.CustomPercent.PercentData.Count; k++)
            {
                tags.Add("CPIPF-" + k, di.CustomPercent.PercentData[k].NotRoundedDayPercent.ToString());
            }

            customPercentDayPercent = "в день:^^^";

            int pindex = 0;

            // The pass sorted by DayBegin fills CPIP-0..2 from the first three entries; later
            // entries reach only the text. Each entry appends one range segment ending in the ^^^
            // separator. Two entries, 1-10 at 1 and 11-30 at 2, give "в день:^^^ с 1 - 10: 1%^^^ с
            // 11 - 30: 2%^^^".
            foreach (CustomPercentInfo ss in di.CustomPercent.PercentData.OrderBy(x => x.DayBegin))
            {
                switch (pindex)
                {
                    case 0: CPIP_0_StavkaNumeric = ss.DayPercent + "%"; break;
                    case 1: CPIP_1_StavkaNumeric = ss.DayPercent + "%"; break;
                    case 2: CPIP_2_StavkaNumeric = ss.DayPercent + "%"; break;
                }

                pindex++;

                customPercentDayPercent += " с " + ss.DayBegin + " - " + ss.DayEnd + ": " + ss.DayPercent + "%^^^";
            }
        }

        tags.Add("customPercentDayPercent", customPercentDayPercent);

        tags.Add("CPIP-0", CPIP_0_StavkaNumeric);
        tags.Add("CPIP-1", CPIP_1_StavkaNumeric);
        tags.Add("CPIP-2", CPIP_2_StavkaNumeric);

        // custom percent end

        int debitPart, kopPart;

        // SplitSum yields debitPart and kopPart. The Kop tag pads kopPart to two characters: 0
        // gives "00", 5 gives "05", and 42 gives "42".
        CommonTools.SplitSum(di.DaylyPaymentSumm, out debitPart, out kopPart);

        tags.Add("daylyPay", PrintedSumm((long)debitPart));

        string debKop, debKopLp2;

        debKop = kopPart == 0 ? "00" : kopPart < 10 ? "0" + kopPart : kopPart.ToString();

        tags.Add("daylyPayKop", debKop);

        // lp2daylyPay is 0.0001 of the tariff contract sum rounded to two places. For example,
        // 123456 gives 12.35, which then passes through the same split and padding.
        double lp2Pay = Math.Round(di.Tarif.DogovorSumm * 0.0001, 2);

        CommonTools.SplitSum(lp2Pay, out debitPart, out kopPart);

        tags.Add("lp2daylyPay", PrintedSumm((long)debitPart));

        debKopLp2 = kopPart == 0 ? "00" : kopPart < 10 ? "0" + kopPart : kopPart.ToString();

        tags.Add("lp2daylyPayKop", debKopLp2);

        tags.Add("fineDay", di.Tarif.DayPercent.ToString());
        tags.Add("fineDayWritting", Morfology.ConvertNumericToText(di.Tarif.DayPercent, true).Trim());
        tags.Add("fineDayWrittingUpper", Morfology.ConvertNumericToText(di.Tarif.DayPercent, true).Trim().ToUpper());

        floorPart = CommonTools.GetFloorPart(di.Tarif.DayPercent);

        if (floorPart == 0)
        {
            tags.Add("fineDayTitle", Morfology.GetNumericWordForm("процент", "", "а", "ов", (int)di.Tarif.DayPercent));
        }
        else
        {
            tags.Add("fineDayTitle", "процента");
        }

        // doublefineDay is twice the day percent, so 0.5 gives 1, and it gets its own title word.
        tags.Add("doublefineDay", (2.0 * di.Tarif.DayPercent).ToString());
        tags.Add("doublefineDayWritting", Morfology.ConvertNumericToText(2.0 * di.Tarif.DayPercent, true).Trim());

        floorPart = CommonTools.GetFloorPart(2.0 * di.Tarif.DayPercent);

        if (floorPart == 0)
        {
            tags.Add("doublefineDayTitle", Morfology.GetNumericWordForm("процент", "", "а", "ов", (int)(2.0 * di.Tarif.DayPercent)));
        }
        else
        {
            tags.Add("doublefineDayTitle", "процента");
        }

        bool minPayIsPaycent = false;
        // GetMinPayValue reports through minPayIsPaycent whether the value is a percentage. That
        // flag chooses between a percent word form and "руб." for minPayValueTitle.
        double minPayValue = di.Tarif.GetMinPayValue(out minPayIsPaycent);

        // доп заем на паркинг-сумма
        tags.Add("zaimParkingCost", di.ZaimParkingCost.ToString());
        tags.Add("zaimParkingCostWritting", PrintedLetterSum(di.ZaimParkingCost));

        tags.Add("minPayValue", minPayValue.ToString());
        tags.Add("minPayValueWritting", PrintedLetterSum(minPayValue));

        if (minPayIsPaycent)
        {
            floorPart = CommonTools.GetFloorPart(minPayValue);

            if (floorPart == 0)
            {
                tags.Add("minPayValueTitle", Morfology.GetNumericWordForm("процент", "", "а", "ов", (int)minPayValue));
            }
            else
            {
                tags.Add("minPayValueTitle", "процента");
            }
        }
        else
            tags.Add("minPayValueTitle", "руб.");

        // The preferential day percent falls back to the tariff day percent when GetDouble returns
        // double.MinValue or 0.
        double legalPeriodFine = CommonTools.GetDouble(di.PreferentialPeriodDayPercent);

        if (legalPeriodFine == double.MinValue)
            legalPeriodFine = 0;

        if (legalPeriodFine == 0)
            legalPeriodFine = tf.DayPercent;

        // legalPeriodDaylyPay uses the same split and padding as daylyPay, reusing debitPart,
        // kopPart and debKopLp2.
        CommonTools.SplitSum(di.LegalPeriodDaylyPaymentSumm, out debitPart, out kopPart);

        tags.Add("legalPeriodDaylyPay", PrintedSumm((long)debitPart));

        debKopLp2 = kopPart == 0 ? "00" : kopPart < 10 ? "0" + kopPart : kopPart.ToString();

        tags.Add("legalPeriodDaylyPayKop", debKopLp2);

        tags.Add("legalPeriodFine", legalPeriodFine.ToString());
        tags.Add("legalPeriodFineWritting", Morfology.ConvertNumericToText(legalPeriodFine, true).Trim());

        floorPart = CommonTools.GetFloorPart(legalPeriodFine);

        if (floorPart == 0)
        {
            tags.Add("legalPeriodFineTitle", Morfology.GetNumericWordForm("процент", "", "а", "ов", (int)legalPeriodFine));
        }
        else
        {
            tags.Add("legalPeriodFineTitle", "процента");
        }

        // closedDate and closedDateMinusDay carry a trailing " г.", while cDate and cDateMinusDay
        // are the bare dates.
        tags.Add("closedDate", di.ClosedDate.ToString("dd.MM.yyyy") + " г.");
        tags.Add("cDate", di.ClosedDate.ToString("dd.MM.yyyy"));

        tags.Add("closedDateMinusDay", di.ClosedDate.AddDays(-1).ToString("dd.MM.yyyy") + " г.");
        tags.Add("cDateMinusDay", di.ClosedDate.AddDays(-1).ToString("dd.MM.yyyy"));

        AddTagDate(tags, di.ClosedDate, "80");
        tags.Add("openedDate", di.CreationDate.ToString("dd.MM.yyyy") + " г.");
        tags.Add("oDate", di.CreationDate.ToString("dd.MM.yyyy"));

        tags.Add("foDate", di.FirstOpenedDate.ToString("dd.MM.yyyy"));
        tags.Add("legalPreriodBegin", di.LegalPeriodBegin.ToString("dd.MM.yyyy") + " г.");
        tags.Add("lpBegin", di.LegalPeriodBegin.ToString("dd.MM.yyyy"));

        tags.Add("legalPreriodEnd", di.LegalPeriodEnd.ToString("dd.MM.yyyy") + " г.");
        tags.Add("lpEnd", di.LegalPeriodEnd.ToString("dd.MM.yyyy"));

        tags.Add("saleDate", di.BeginRealisationDate.ToString("dd.MM.yyyy") + " г.");

        // With the 29-day config flag set to "1", the closing date and period count shift back by
        // one. 29discount is the rounded difference between the legal-period and normal daily
        // payments, so 560.4 minus 500 gives 60. Otherwise all four keys are empty.
        if (RennoLio.Config.Bilet.Bilet_Use29Days == "1")
        {
            tags.Add("29cDate", di.ClosedDate.AddDays(-1).ToString("dd.MM.yyyy"));
            tags.Add("29lpBegin", di.ClosedDate.ToString("dd.MM.yyyy"));
            tags.Add("29discount", PrintedSumm(Convert.ToInt64(Math.Round(di.LegalPeriodDaylyPaymentSumm - di.DaylyPaymentSumm, 0))));
            tags.Add("29zDays", (di.Tarif.CountPeriods - 1).ToString());
        }
        else
        {
            tags.Add("29cDate", "");
            tags.Add("29lpBegin", "");
            tags.Add("29discount", "");
            tags.Add("29zDays", "");
        }

        CollateralAutoData dt = null;

        // Vehicle document data comes only from CollateralAuto collateral. For other or missing
        // collateral, dt stays null and the PTS strings below are empty.
        if (coll != null && coll is CollateralAuto)
        {
            dt = (coll as CollateralAuto).ConcreteData;
        }

        Pts pts = dt?.Pts;

        string ptsNumber = pts == null ? "" : pts.Number;
        string ptsMadeByFull = pts == null ? "" : pts.IssueName;
        string ptsInMadeByTextFull = pts != null ? pts.IssueDate.ToString("dd.MM.yyyy") + " года" : "";

        ConcreteVehicleData cv = dt?.ConcreteVehicleData;

        string ptsTxt = "";

        // The document title depends on the vehicle type: one title for cars, motorcycles and
        // trucks, another for construction equipment, and a generic word when no vehicle data
        // exists. Any other type leaves it empty.
        if (cv != null)
        {
            switch (cv.AutoType)
            {
                case CarTypes.CarType.Car:
                case CarTypes.CarType.Moto:
                case CarTypes.CarType.Truck:
                    ptsTxt = "Паспорта транспортного средства";
                    break;

                case CarTypes.CarType.ConstructionEquipment:
                    ptsTxt = "Паспорта самоходной машины";
                    break;
            }
        }
        else
        {
            ptsTxt = "Документа";
        }

        // fullOwnerString is built as title, number, issuer and issue date. An attorney clause
        // follows when a non-empty AttorneyLetter exists, then a sale-contract clause when one
        // exists, and a final period is always appended.
        string fullOwnerString = ptsTxt + " №" + ptsNumber + ", выданного " + ptsMadeByFull + ", " + ptsInMadeByTextFull;

        AttorneyLetter al = di.AttorneyLetter;

        if (al != null && !al.IsEmpty)
        {
            fullOwnerString += ", Доверенности №" + al.SeriesNumber + " зарегистрированной в реестре за № " + al.RegistryNumber + ", нотариус " + al.NotaryName + ", " + (al.Date.HasValue ? al.Date.Value : OBBELOR.Libs.DateTime2.MinSystemDate).ToString(Config.DefaultDateFormat) + " года";
        }

        SaleContract sc = dt?.SaleContract;

        if (sc != null)
        {
            fullOwnerString += ", " + sc.DocumentTitle + " №" + sc.Number + " от " + (sc.DateFrom.HasValue ? sc.DateFrom.Value.ToString(Config.DefaultDateFormat) : "") + " года";
        }

        fullOwnerString += ".";

        tags.Add("fullOwnerString", fullOwnerString);

        string fullAutoOwnerName = "";
        string fullAutoOwnerAddress = "";

        // Here the owner needs both a non-null PropertyOwner and an ID above zero; otherwise the
        // client's name and registration address are used.
        if (di.PropertyOwner != null && di.PropertyOwner.ID > 0)
        {
            fullAutoOwnerName = di.PropertyOwner.FIO.Result;
            fullAutoOwnerAddress = di.PropertyOwner.Passpost.RegisterAddress.DisplayAddress;
        }
        else
        {
            fullAutoOwnerName = di.Client.FIO.Result;
            fullAutoOwnerAddress = di.Client.Passpost.RegisterAddress.DisplayAddress;
        }

        tags.Add("autoOwnerName", fullAutoOwnerName);
        tags.Add("autoOwnerAddress", fullAutoOwnerAddress);

        // The attorney and ownership clause sets exclude each other. With a non-empty
        // AttorneyLetter the xDovString tags are filled and the xBelongString tags are blank;
        // otherwise the reverse holds. All five keys always exist.
        if (al != null && !al.IsEmpty)
        {
            string xDovString1 = "Заемщик распоряжается данным АТС на основании доверенности на бланке " + al.SeriesNumber + " выдал " + AttorneyHelper.GetAttorneyCreationDateString(al) + " нотариус " + al.NotaryName + ", рег. номер " + al.RegistryNumber + ".";
            string xDovString2 = "Заемщик подтверждает, что распоряжается данным АТС на основании доверенности, АТС не является предметом споров, не находится в аресте и не обременено другими обязательствами и ограничениями.";
            string xDovString3 = "Доверенность: номер бланка " + al.SeriesNumber + ", рег. номер " + al.RegistryNumber + ".";

            tags.Add("xDovString1", xDovString1);
            tags.Add("xDovString2", xDovString2);
            tags.Add("xDovString3", xDovString3);

            tags.Add("xBelongString1", "");
            tags.Add("xBelongString2", "");
        }
        else
        {
            string xSTS = "";

            Sts st = dt?.Sts;

            if (st != null)
            {
                xSTS = " и св-ва о регистрации № " + st.Number + " от " + st.Date.ToString("dd.MM.yyyy") + " года";
            }

            // xSTS joins the registration-certificate part and the sale-contract part with a comma
            // when both exist. The closing period comes either with the sale-contract part or on
            // its own.
            if (sc != null)
            {
                if (!string.IsNullOrEmpty(xSTS))
                    xSTS += ",";

                xSTS += " и " + sc.DocumentTitle + " № " + sc.Number + " от " + (sc.DateFrom.HasValue ? sc.DateFrom.Value.ToString("dd.MM.yyyy") : "") + " года.";
            }
            else
            {
                xSTS += ".";
            }

            string xBelongString1 = "Данное АТС принадлежит Заемщику на основании Паспорта транспортного средства № " + ptsNumber + " от " + ptsInMadeByTextFull + xSTS;
            string xBelongString2 = "Заемщик подтверждает, что данное АТС принадлежит ему по праву собственности, не является предметом споров, не находится в аресте и не обременено другими обязательствами и ограничениями.";

            tags.Add("xBelongString1", xBelongString1);
            tags.Add("xBelongString2", xBelongString2);

            tags.Add("xDovString1", "");
            tags.Add("xDovString2", "");
            tags.Add("xDovString3", "");
        }

        // Prolongations on the original contract that have a parent id refer back to
        // FirstParentContract. For the four bilet contract types, the parent's number and opening
        // date go into the bilet strings and foNumber. Every other path gives empty number
        // strings, the client's short name, and the contract's own number as foNumber.
        if (di.UseOriginalDogovorForProlongation && di.ParentContractId > 0)
        {
            BaseDogovor fd = di.FirstParentContract;

            if (di.ContractTypeName == "bilet" || di.ContractTypeName == "bilet_pts"
                || di.ContractTypeName == "bilet2" || di.ContractTypeName == "bilet2_pts")
            {
                string biletDString = "", biletXString = "";

                biletDString = "Соглашение к З/Б серия " + fd.StringNumber;

                biletXString = fd.GetOpenedDate().ToString(Config.DefaultDateFormat) + " г. по З/Б " +
                         fd.StringNumber + " " + di.Client.FIO.ShortValue;

                tags.Add("biletDString", biletDString);
                tags.Add("biletXString", biletXString);

                tags.Add("V1-biletDString", "СОГЛАШЕНИЕ К З/Б " + fd.StringNumber);

                tags.Add("V1-biletXString", "по З/Б " + fd.StringNumber + " от " + fd.GetOpenedDate().ToString(Config.DefaultDateFormat) + " г. " + di.Client.FIO.ShortValue);
                tags.Add("V2-biletDString", "СОГЛАШЕНИЕ К ЗАЛОГОВОМУ БИЛЕТУ серия " + fd.StringNumber + " от " + fd.GetOpenedDate().ToString(Config.DefaultDateFormat) + " г.");
                tags.Add("foNumber", fd.StringNumber);
            }
            else
            {
                tags.Add("biletDString", "");
                tags.Add("biletXString", di.Client.FIO.ShortValue);

                tags.Add("V1-biletDString", "");
                tags.Add("V1-biletXString", di.Client.FIO.ShortValue);
                tags.Add("V2-biletDString", "");
                tags.Add("foNumber", di.StringNumber);
            }
        }
        else
        {
            tags.Add("biletDString", "");
            tags.Add("biletXString", di.Client.FIO.ShortValue);

            tags.Add("V1-biletDString", "");
            tags.Add("V1-biletXString", di.Client.FIO.ShortValue);
            tags.Add("V2-biletDString", "");
            tags.Add("foNumber", di.StringNumber);
        }

        // Callers receive both the dictionary and the contextResult set earlier.
        return tags;
    }
}
