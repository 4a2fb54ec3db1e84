/*
 * Builds the payment-schedule data for a printed contract and returns the printed rows. It fills a
 * tag dictionary that maps placeholder names to display strings. It takes either the contract's
 * current payment graph or, on request, one rebuilt from the contract's operations, and derives
 * per-row amounts, early-buyout sums, split-interest parts and an optional buyback formula result.
 * It then pads the table with separator-filled rows up to a configured maximum. When no graph
 * exists, it prints a single row from the contract's own totals instead. Tags are added with
 * Dictionary.Add, so the caller must pass a dictionary that holds none of these keys, or Add
 * throws.
 */
using System;
using System.Data;
using DRADELIN.Base;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Users;
using DRADELIN.Base.Companies;
using DRADELIN.Base.Operations;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Money;
using OBBELOR.Libs;
using OBBELOR.Libs.Text;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Dynamic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Net.Security;
using System.Net.Sockets;
using Microsoft.SqlServer.Server;
using static RennoLio.Config;
using static RennoLio.Dogovor;
using DRADELIN.Base.Utils;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Web;
using OpenXmlPowerTools;
using RennoLio;
using LANBEREX.Fields;
using DRADELIN.Common;
using PaymentGraphConfig = RennoLio.Config.PaymentGraph;
 public partial class Print {


/// <summary>
/// Returns every printed row, real and padding, and writes the per-row tags (pgn_N, pgd_N, pgt_N
/// and so on) plus schedule-wide totals into tags. With printChangesInGraph the graph is recomputed
/// as of now from the contract's operations, so the print reflects changes rather than the stored
/// schedule.
/// </summary>
protected static List<PaymentGraphPrintRow> AddTagsForPaymentGraph(Dictionary<string, string> tags, DogovorInfo di, CollateralBase collateral, bool printChangesInGraph = false) {

// Stays zero when no collateral is given; it only feeds the buyoutCost variable of the buyback
// formula.
decimal buyoutCostValue = new decimal ( 0 );
if ( collateral != null ) {
buyoutCostValue = System . Convert . ToDecimal ( collateral . BuyoutCostValue );
}

// The table always has at least 36 numbered slots; when the greater-than-36 option is "1" the
// limit is read through CommonTools.GetInt with 60 as its second argument.
int MaxCountPayment = 36;
if ( PaymentGraphConfig . PaymentGraph_EnableGreater36Month == "1" ) {
MaxCountPayment = CommonTools . GetInt ( PaymentGraphConfig . PaymentGraph_MaxCountMonth , 60 );
}

List<PaymentGraphPrintRow> rows = new List<PaymentGraphPrintRow>();

// Running totals accumulated row by row; the _1 and _2 pairs only grow for contracts with split
// interest, otherwise they stay zero and print as zero totals.
decimal totalPaymentSumm = new decimal ( 0 );

decimal totalPaymentSumm_1 = new decimal ( 0 );
decimal totalPaymentSumm_2 = new decimal ( 0 );

decimal totalPercentSumm = new decimal ( 0 );
decimal totalPercentSumm_1 = new decimal ( 0 );
decimal totalPercentSumm_2 = new decimal ( 0 );
decimal totalBaseSumm = new decimal ( 0 );

PaymentGraphInfo graph = di.CurrentPaymentGraph;
// The rebuilt graph replaces the stored one for everything below, including the null check that
// chooses between the schedule branch and the contract-totals branch.
if ( printChangesInGraph == true ) {

List<Operation> operations = di.GetContractOperations ( true );

graph = PaymentGraphInfo . BuildCurrentPaymentGraph ( di , DateTime . Now , operations , null );
}

if ( graph != null ) {

bool calc_kop = graph.GraphSettings . CalculateWithKop;

// The company's VAT rate is the default, and a custom value in the graph settings overrides it
// even when the company has one.
var nds_value = 0;
if ( di != null && di.Company != null ) {
nds_value = di.Company.NDS;
}
if ( graph.GraphSettings . UseCustomNDSValue ) {
nds_value = graph.GraphSettings . CustomNDSValue;
}

// VAT is added on top of payments only when both the upper-VAT and print-VAT options are "1" and
// the resulting rate is positive; this flag is passed to every GetSumWithUpperNds call below.
bool calc_nds_upper = PaymentGraphConfig . PaymentGraph_CalcNDSUpper == "1" && PaymentGraphConfig . PaymentGraph_PrintNDS == "1" && nds_value > 0;

var calcs = di . GetAllContractCalculations ( true , null , true );

// Only outgoing calculations are kept; they are later matched to rows by date and added to each
// payment as its "other" sum.
calcs = calcs . Where ( x => x.Direction == MoneyDirection.Out ) . ToList ();

List<CalculationInfo> avansInfo = null;
// Calculations dated before the first scheduled payment and in the advance-payment subcategory are
// kept aside as advances; all remaining ones before that date are dropped from the per-row
// matching.
if ( graph.Items . Count > 0 ) {
avansInfo = calcs . Where ( x => x.AmountIntervalBegin.Date < graph.Items[0].PaymentDate && x.SubCategory == "Авансовый платеж" ) . ToList ();
calcs = calcs . Where ( x => x.AmountIntervalBegin.Date >= graph.Items[0].PaymentDate ) . ToList ();
}

// The payment-to-income ratio is stored as a fraction and printed as a percentage rounded to three
// places, e.g. 0.41234 becomes 41.234.
if ( graph.Pdn != null ) {
tags . Add ( "PaymentGraphPdn" , Math . Round ( 100 * graph.Pdn.ResultPdn , 3 ) . ToString () );
}else {
tags . Add ( "PaymentGraphPdn" , "---");
}

// avansInfo is non-null whenever the graph has at least one item, even if no advances matched, so
// this branch then prints a zero sum.
if ( avansInfo != null ) {
tags . Add ( "AvansesSumBeforeOpenContract" , PrintedSumm ( avansInfo . CalculationsSum () ) );
}else {
tags . Add ( "PaymentSumBeforeOpenContract" , PrintedSumm ( 0));
}

// These "Begin" tags describe the schedule as originally built: principal, number of periods,
// rounded total and flat-interest total, each also spelled out in words.
tags . Add ( "PaymentGraphBeginBaseSumm" , PrintedSumm ( graph.GraphSettings . Summ ) );
tags . Add ( "PaymentGraphBeginCountPeriods" , PrintedSumm ( graph.Items . Count ) );
tags . Add ( "PaymentGraphBeginTotalRoundedSumm" , PrintedSumm ( graph.BeginTotalRoundedSumm ) );
tags . Add ( "PaymentGraphBeginTotalRoundedSummWriting" , PrintedLetterSum ( graph.BeginTotalRoundedSumm ) );
tags . Add ( "PaymentGraphBeginTotalFlatPercentSumm" , PrintedSumm ( graph.BeginTotalFlatPercentSumm ) );
tags . Add ( "PaymentGraphBeginTotalFlatPercentSummWriting" , PrintedLetterSum ( graph.BeginTotalFlatPercentSumm ) );

tags . Add ( "fullCloseMinMonth" , graph.GraphSettings.FullCloseMinMonth . ToString () );
tags . Add ( "fullCloseMinMonthWritting" , PrintedLetterSum ( graph.GraphSettings.FullCloseMinMonth ) );

// calcMonth is the number of the payment after which early buyout becomes allowed. For
// FullCloseMinMonth 6 it is 5, or 6 when the PDP-plus-one option is "1"; for FullCloseMinMonth 0
// or 1 it stays 0.
int calcMonth = 0;
if ( graph.GraphSettings . FullCloseMinMonth > 1 ) {
calcMonth = graph.GraphSettings . FullCloseMinMonth - 1;
if ( PaymentGraphConfig . PaymentGraph_UsePDPPlus1 == "1" ) {
calcMonth ++;
}
}
// With a minimum above one month the four contract phrases name calcMonth as digits and in words,
// with month and payment nouns from CommonTools; otherwise they only say early buyout is allowed.
if ( graph.GraphSettings.FullCloseMinMonth > 1 ) {
var str = CommonTools . GetMonthCountString ( calcMonth );
var strPayments = CommonTools . GetPaymentsCountString ( calcMonth );

tags . Add ( "fullCloseMinMonthString" , "вправе выкупить ТС досрочно, но не ранее чем через " + calcMonth + " (" + Morfology . ConvertNumericToText ( calcMonth ) + ") " + str + " со дня заключения настоящего договора" );
tags . Add ( "fullCloseMinMonthString2" , "вправе совершить досрочный выкуп ТС только после совершения " + calcMonth + " (" + Morfology . ConvertNumericToText ( calcMonth ) + ") и более " + strPayments + ", указанных в графике платежей к настоящему договору" );

tags . Add ( "fullCloseMinMonthString3" , "вправе выкупить предмет лизинга досрочно, но не ранее чем через " + calcMonth + " (" + Morfology . ConvertNumericToText ( calcMonth ) + ") " + str + " со дня заключения настоящего договора" );
tags . Add ( "fullCloseMinMonthString4" , "вправе совершить досрочный выкуп предмета лизинга только после совершения " + calcMonth + " (" + Morfology . ConvertNumericToText ( calcMonth ) + ") и более " + strPayments + ", указанных в графике платежей к настоящему договору" );
}else {
tags . Add ( "fullCloseMinMonthString" , "вправе выкупить ТС досрочно" );
tags . Add ( "fullCloseMinMonthString2" , "вправе выкупить ТС досрочно" );

tags . Add ( "fullCloseMinMonthString3" , "вправе выкупить предмет лизинга досрочно" );
tags . Add ( "fullCloseMinMonthString4" , "вправе выкупить предмет лизинга досрочно" );
}


// calcMonth is used directly as an index into the printed schedule, so for FullCloseMinMonth 6
// without the plus-one option it points at the sixth payment (index 5). With FullCloseMinMonth 1,
// calcMonth is 0 and the first item is used.
if ( graph.GraphSettings.FullCloseMinMonth > 0 ) {
tags . Add ( "aviableFullClosedMonthNum" , calcMonth . ToString () );
tags . Add ( "aviableFullClosedMonthNumString" , PrintedLetterSum ( calcMonth ) );
tags . Add ( "aviableFullClosedMonthDate" , graph.PrintedGraphVersion.Items[calcMonth].PaymentDate . ToString ( DRADELIN . Base . Config . DefaultDateFormat ) );
tags . Add ( "aviableFullClosedMonthBeginDate" , graph.PrintedGraphVersion.Items[calcMonth].IntervalBeginDate . ToString ( DRADELIN . Base . Config . DefaultDateFormat ) );

// The previous date is printed only when calcMonth - 1 is a valid index; for calcMonth 0 it falls
// to "---".
int calcMonth1 = calcMonth - 1;
if ( calcMonth1 >= 0 && calcMonth1 < graph.PrintedGraphVersion.Items.Count ) {
tags . Add ( "prevAviableFullClosedMonthDate" , graph.PrintedGraphVersion.Items[calcMonth1].PaymentDate . ToString ( DRADELIN . Base . Config . DefaultDateFormat ) );
tags . Add ( "prevAviableFullClosedMonthBeginDate" , graph.PrintedGraphVersion.Items[calcMonth1].IntervalBeginDate . ToString ( DRADELIN . Base . Config . DefaultDateFormat ) );
}else {
tags . Add ( "prevAviableFullClosedMonthDate" , "---" );
tags . Add ( "prevAviableFullClosedMonthBeginDate" , "---" );
}
}else {
// With no minimum period, early buyout is shown as available from the first payment.
tags . Add ( "aviableFullClosedMonthNum" , 1 . ToString () );
tags . Add ( "aviableFullClosedMonthNumString" , PrintedLetterSum ( 1 ) );
tags . Add ( "aviableFullClosedMonthDate" , graph.PrintedGraphVersion.Items[0].PaymentDate . ToString ( DRADELIN . Base . Config . DefaultDateFormat ) );
tags . Add ( "aviableFullClosedMonthBeginDate" , graph.PrintedGraphVersion.Items[0].IntervalBeginDate . ToString ( DRADELIN . Base . Config . DefaultDateFormat ) );
tags . Add ( "prevAviableFullClosedMonthDate" , "---" );
tags . Add ( "prevAviableFullClosedMonthBeginDate" , "---" );
}

// calcPercent is the share, in percent, of each row's interest that goes to the first split part.
// With SplitPercent 12 and a yearly rate of 24 it is (12/12*100)/(24/12) = 50.
decimal calcPercent = 0;
if ( di . SplitPercent > 0 ) {
if ( graph.GraphSettings.YStatPercent > 0 ) {
calcPercent = ( di.SplitPercent / 12 * 100 ) / ( graph.GraphSettings.YStatPercent / 12 );
}else
if ( graph.GraphSettings.PeriodPercent > 0 ) {
// Used only when no yearly rate is set: SplitPercent 1 against a period rate of 2 also gives 50.
// With neither rate positive calcPercent stays 0 and no split is computed.
calcPercent = ( di.SplitPercent * 100 ) / ( graph.GraphSettings . PeriodPercent );
}
}

// When the zero-payment separator option is "1", cells whose amount is zero show the configured
// separator text instead of a printed zero.
bool paymentSeparator = PaymentGraphConfig . PaymentGraph_SetSeparatorWithZeroPayments == "1";
bool paymentSeparatorPDP = PaymentGraphConfig . PaymentGraph_SetSeparatorWithPDP == "1";

// PDPMonth is the first payment number at which the remaining balance and early-closing sum are
// shown, e.g. FullCloseMinMonth 6 with the plus-one option gives 7.
int PDPMonth = graph . GraphSettings . FullCloseMinMonth;
if ( graph . GraphSettings . FullCloseMinMonth > 1 && PaymentGraphConfig . PaymentGraph_UsePDPPlus1 == "1" ) {
PDPMonth ++;
}

int payment_number = 1;
// Rows come from PrintedGraphVersion, while the advance split, first/last tags and averages use
// graph.Items, so the two lists may differ.
for ( int k = 0 ; k < graph.PrintedGraphVersion.Items.Count ; k ++ ) {

payment_number = k + 1;

var row = graph.PrintedGraphVersion.Items[k];

var r = new PaymentGraphPrintRow ();

r.NumberPayment = payment_number;
r.NumberPaymentString = payment_number.ToString ();
r.PaymentDate = DateTools . GetDateString ( row . PaymentDate );
r.IntervalBeginDate = DateTools . GetDateString ( row . IntervalBeginDate );
// A date three days before each payment is prepared for templates that need a deadline ahead of
// the due date.
r.PaymentDateM3 = DateTools . GetDateString ( row . PaymentDate . AddDays ( -3 ) );

r.BaseSumm = PrintedSumm ( row . BaseSumm );
r.BaseSumValue = row . BaseSumm;
// The numeric value is kept even when the cell text becomes the separator, so totals and the
// formula still see the real amount.
if ( paymentSeparator && row . BaseSumm == 0 ) {
r.BaseSumm = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;
}
totalBaseSumm += row . BaseSumm;

// Outgoing calculations whose interval begins on this row's payment date are added to the row;
// with several on the same date their sums add up.
var _otherSum = calcs . Where ( x => x.AmountIntervalBegin.Date == row.PaymentDate ) . Sum ( x => x.Sum );
r.OtherSumValue = Convert . ToDecimal ( _otherSum );
r.OtherSum = PrintedSumm ( r . OtherSumValue );

var _paymentSum = row . TotalSumm + r.OtherSumValue;

var paymentUpperNds_ = new decimal ( 0 );
// The payment includes the matched extra sums before VAT is added. The VAT amount returned through
// the out parameter is then added to the interest column below, so interest carries the added VAT.
_paymentSum = GetSumWithUpperNds ( calc_nds_upper , _paymentSum , nds_value , calc_kop , out paymentUpperNds_ );

r.PaymentSumm = PrintedSumm ( _paymentSum );
r.PaymentSummValue = _paymentSum;
if ( paymentSeparator && row . TotalSumm == 0 ) {
r.PaymentSumm = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;
}
totalPaymentSumm += _paymentSum;

var _percentSum = row . PercentSumm + paymentUpperNds_;
r.PercentSumm = PrintedSumm ( _percentSum );
r.PercentSummValue = _percentSum;
// Unlike the payment cell, which tests the raw TotalSumm, this test uses the interest after VAT
// was added.
if ( paymentSeparator && _percentSum == 0 ) {
r.PercentSumm = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;
}
totalPercentSumm += _percentSum;

// у договоров с разделением процентов высчитываем разделение в pgp_sp1 и в pgp_sp2
if(di.SplitPercent > 0 && calcPercent > 0 ) {

// The first part is rounded to kopecks, then to whole units when the graph is calculated without
// kopecks. For interest 1001 at 50 percent, 500.5 rounds half-to-even to 500.
r.SplitPercentVal1 = Math . Round ( row . PercentSumm * calcPercent / 100 , 2 );
if ( !graph.GraphSettings . CalculateWithKop ) {
r.SplitPercentVal1 = Math . Round ( r.SplitPercentVal1 , 0 );
}

// The second part is the remainder, so both parts always add back to the row's interest without
// the added VAT, e.g. 1001 - 500 = 501.
r.SplitPercentVal2 = row.PercentSumm - r.SplitPercentVal1;

r.SplitPercentVal1Sum = PrintedSumm ( r.SplitPercentVal1 );
r.SplitPercentVal2Sum = PrintedSumm ( r.SplitPercentVal2 );

// Each split payment is the row's principal plus one interest part, and the same sums feed the
// split payment totals.
r.SplitPaymentSumm1 = PrintedSumm ( row.BaseSumm + r.SplitPercentVal1 );
r.SplitPaymentSumm2 = PrintedSumm ( row.BaseSumm + r.SplitPercentVal2 );

totalPercentSumm_1 += r.SplitPercentVal1;
totalPercentSumm_2 += r.SplitPercentVal2;

totalPaymentSumm_1 += row.BaseSumm + r.SplitPercentVal1;
totalPaymentSumm_2 += row.BaseSumm + r.SplitPercentVal2;
}

// The VAT portion is printed from the row's own total, without the matched extra sums or any added
// VAT.
r.PaymentSum_NDS = PrintNDSSum ( Convert . ToDouble ( row . TotalSumm ) , di . Company , false , true );

// Shows the payment plus the balance remaining after it; unlike the early-closing sum it adds
// neither extra sums nor later XBase amounts.
r.SaldoAndPaymentSum = PrintedSumm(  row.TotalSumm+ row.Saldo);


if(!paymentSeparatorPDP) {

// Without the PDP separator option every row prints its remaining balance.
r.Saldo = PrintedSumm ( row . Saldo );
r.SaldoValue = row . Saldo;

}else if ( PDPMonth >= 2 && payment_number < PDPMonth ) {

// With the option on, rows before the early-buyout payment show the separator and a zero balance
// value; a zero value also reaches the formula's pgr variable.
r.Saldo = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;
r.SaldoValue = new decimal ( 0 );

}else {

r.Saldo = PrintedSumm ( row . Saldo );
r.SaldoValue = row . Saldo;
}

r.PreviousSaldo = PrintedSumm ( row . PreviousSaldo );

// Under one specific registration key the zero early-closing sum stops one payment earlier than
// PDPMonth.
int PDPMonth2 = PDPMonth;
if ( DRADELIN.Base.Config.RegKey == "50acea3b-0a3a-41dd-a2b6-2d77436a3f2b" ) {
PDPMonth2--;
}
// Before early buyout is allowed the early-closing sum is zero; with PDPMonth 0 every row gets a
// computed sum.
if ( PDPMonth > 0 && payment_number < PDPMonth2 ) {
r.TotalCloseSum = PrintedSumm ( 0 );
r.TotalCloseSumValue = new decimal ( 0 );
if ( paymentSeparator && r.TotalCloseSumValue == 0 ) {
r.TotalCloseSum = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;
}
}else {

decimal calcXbase = new decimal ( 0 );

// The three XBase amounts of all later rows are summed and added to the closing sum; on the last
// row nothing is added.
if ( k + 1 < graph.PrintedGraphVersion.Items.Count ) {
for ( int laterIndex = k + 1 ; laterIndex < graph.PrintedGraphVersion.Items.Count ; laterIndex ++ ) {
var laterRow = graph.PrintedGraphVersion . Items[laterIndex];
calcXbase = calcXbase + laterRow.XBaseSum + laterRow.XBaseSum2 + laterRow.XBaseSumNds;
}
}

// Early-closing sum = this payment + remaining balance + matched extra sums + later XBase amounts,
// e.g. 10000 + 50000 + 0 + 1500 = 61500 before VAT.
decimal minSumm = row . TotalSumm + row . Saldo + r . OtherSumValue + calcXbase;

var totalWithUpperNds = new decimal(0);

minSumm = GetSumWithUpperNds ( calc_nds_upper , minSumm , nds_value , calc_kop , out totalWithUpperNds );
r.TotalCloseSumValue = minSumm;
r.TotalCloseSum = PrintedSumm ( minSumm );
}





// The buyback formula is evaluated per row only when one is configured, and its result is printed
// in the formulaRes_N tags.
if ( !string . IsNullOrEmpty ( PaymentGraphConfig . PaymentGraph_BuyBackFormula ) ) {

var FormulaTags = new List<KeyValuePair<string , decimal>> ();

// Formula variables: buyoutCost, and pgr, ptcs, pgt, pgp and pgs for this row's balance,
// early-closing sum, payment, interest and principal.
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "buyoutCost" , buyoutCostValue ) );

FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgr" , r.SaldoValue ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "ptcs" , r.TotalCloseSumValue ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgt" , r.PaymentSummValue ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgp" , r.PercentSummValue ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgs" , r.BaseSumValue ) );

// Suffixes [-1] and [-2] give the same values from the previous one and two rows; rows is still
// without the current row here, so its last entry is the previous payment, and missing rows count
// as zero.
if ( rows.Count > 0 ) {
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgr[-1]" , rows[rows.Count - 1].SaldoValue ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "ptcs[-1]" , rows[rows.Count - 1].TotalCloseSumValue ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgt[-1]" , rows[rows.Count - 1].PaymentSummValue ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgp[-1]" , rows[rows.Count - 1].PercentSummValue ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgs[-1]" , rows[rows.Count - 1].BaseSumValue ) );
}else {
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgr[-1]" , new decimal(0) ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "ptcs[-1]" , new decimal(0) ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgt[-1]" , new decimal(0) ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgp[-1]" , new decimal(0) ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgs[-1]" , new decimal(0) ) );
}
if ( rows.Count > 1 ) {
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgr[-2]" , rows[rows.Count - 2].SaldoValue ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "ptcs[-2]" , rows[rows.Count - 2].TotalCloseSumValue ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgt[-2]" , rows[rows.Count - 2].PaymentSummValue ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgp[-2]" , rows[rows.Count - 2].PercentSummValue ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgs[-2]" , rows[rows.Count - 2].BaseSumValue ) );
}else {
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgr[-2]" , new decimal(0) ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "ptcs[-2]" , new decimal(0) ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgt[-2]" , new decimal(0) ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgp[-2]" , new decimal(0) ) );
FormulaTags . Add ( new KeyValuePair<string , decimal> ( "pgs[-2]" , new decimal(0) ) );
}

decimal calcFormula = TryCalc ( PaymentGraphConfig . PaymentGraph_BuyBackFormula , FormulaTags );

// Under one specific registration key the second-to-last row's result is replaced by the
// collateral's buyout cost, since rows then holds all but the last item.
if ( DRADELIN . Base . Config . RegKey == "e050f6c9-44a4-42bb-8e0d-5b1af14d575d" && rows.Count == graph.PrintedGraphVersion.Items.Count - 1 ) {
calcFormula = buyoutCostValue;
}


r.FormulaResult = PrintedSumm ( calcFormula );
r.FormulaResultValue = calcFormula;
r.FormulaResult_NDS = PrintNDSSum ( Convert . ToDouble ( calcFormula ) , di . Company , false , true );
}

// Rows are added in payment order, which the [-1] and [-2] lookups of the next rows depend on.
rows . Add ( r );
}
// The loop leaves payment_number at the last row's number, so this makes it the first padding
// number: 24 rows give 25.
payment_number ++;
// When a title for the last period is configured it replaces that row's number text; NumberPayment
// stays numeric so its tag keys are unchanged.
if ( !string . IsNullOrEmpty ( PaymentGraphConfig . PaymentGraph_LastPeriodLineTitle ) && rows.Count == graph.PrintedGraphVersion . Items . Count && graph.PrintedGraphVersion . Items . Count > 0 ) {
rows[rows.Count - 1].NumberPaymentString = PaymentGraphConfig . PaymentGraph_LastPeriodLineTitle;
}
// Padding rows fill every numbered slot up to the maximum with separators, e.g. 24 rows and a
// limit of 36 add rows 25 to 36. A schedule longer than the limit gets none.
for ( int i = payment_number ; i <= MaxCountPayment ; i ++ ) {
var r = new PaymentGraphPrintRow ();

r.NumberPayment = i;
r.NumberPaymentString = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;
r.PaymentDate = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;
r.IntervalBeginDate = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;
r.PaymentDateM3 = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;

r.SaldoAndPaymentSum = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;

r.BaseSumm = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;
r.PercentSumm = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;

r . SplitPercentVal1Sum = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;
r . SplitPercentVal2Sum = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;

r . PaymentSumm = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;

r . SplitPaymentSumm1 = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;
r . SplitPaymentSumm2 = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;

r.Saldo = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;
r . PreviousSaldo = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;
r . TotalCloseSum = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;

r . FormulaResult = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;

r . PaymentSum_NDS = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;

rows . Add ( r );
}


// First-payment tags also give the day of the month as two digits for phrases naming the monthly
// due day.
if ( graph.Items.FirstOrDefault () != null ) {
var first = graph.Items.FirstOrDefault();
tags.Add ( "fPayment" , PrintedSumm ( first.TotalSumm ) );
tags.Add ( "fPaymentWriting" , PrintedLetterSum ( first.TotalSumm ) );
tags.Add ( "fPaymentDay" , first.PaymentDate.ToString ( "dd" ) );
tags.Add ( "fPaymentDate" , first.PaymentDate.ToString ( DRADELIN.Base.Config.DefaultDateFormat ) );

tags.Add ( "fPaymentBaseSumm" , PrintedSumm ( first.BaseSumm ) );
tags.Add ( "fPaymentBaseSummWriting" , PrintedLetterSum ( first.BaseSumm ) );

tags.Add ( "fPaymentPercentSumm" , PrintedSumm ( first.PercentSumm ) );
tags.Add ( "fPaymentPercentSummWriting" , PrintedLetterSum ( first.PercentSumm ) );
}else {
tags.Add ( "fPayment" , "" );
tags.Add ( "fPaymentWriting" , "" );
tags.Add ( "fPaymentDay" , "" );
tags.Add ( "fPaymentDate" , "" );
tags.Add ( "fPaymentBaseSumm" , "" );
tags.Add ( "fPaymentBaseSummWriting" , "" );

tags.Add ( "fPaymentPercentSumm" , "" );
tags.Add ( "fPaymentPercentSummWriting" , "" );
}

if ( graph.Items.LastOrDefault () != null ) {
var last = graph.Items.LastOrDefault();
tags.Add ( "lPayment" , PrintedSumm ( last.TotalSumm ) );
tags.Add ( "lPaymentWriting" , PrintedLetterSum ( last.TotalSumm ) );
tags.Add ( "lPaymentDate" , last . PaymentDate . ToString ( DRADELIN . Base . Config . DefaultDateFormat ) );

tags.Add ( "lPaymentBaseSumm" , PrintedSumm ( last.BaseSumm ) );
tags.Add ( "lPaymentBaseSummWriting" , PrintedLetterSum ( last.BaseSumm ) );

tags.Add ( "lPaymentPercentSumm" , PrintedSumm ( last.PercentSumm ) );
tags.Add ( "lPaymentPercentSummWriting" , PrintedLetterSum ( last.PercentSumm ) );
}else {
tags.Add ( "lPayment" , "" );
tags.Add ( "lPaymentWriting" , "" );
tags.Add ( "lPaymentDate" , "" );

tags.Add ( "lPaymentBaseSumm" , "" );
tags.Add ( "lPaymentBaseSummWriting" , "" );

tags.Add ( "lPaymentPercentSumm" , "" );
tags.Add ( "lPaymentPercentSummWriting" , "" );
}

// Groups payments by amount and takes the largest group, i.e. the most frequent payment. Eleven
// payments of 10000 and one of 12000 give 10000. OrderByDescending is stable, so on a tie the
// amount that appears first wins.
var maxPayment = graph . Items . GroupBy ( x => x.TotalSumm ) . OrderByDescending ( x => x . Count () ) . FirstOrDefault ();

if ( maxPayment != null ) {

var maxPaymentFirst = maxPayment.FirstOrDefault();
if ( maxPaymentFirst != null ) {
tags.Add ( "mfPayment" , PrintedSumm ( maxPaymentFirst.TotalSumm ) );
tags.Add ( "mfPaymentWriting" , PrintedLetterSum ( maxPaymentFirst.TotalSumm ) );
}

else {
tags.Add ( "mfPayment" , "" );
tags.Add ( "mfPaymentWriting" , "" );
}
}else {
tags.Add ( "mfPayment" , "" );
tags.Add ( "mfPaymentWriting" , "" );
}



// Without a company the activity type is Unspecified, which selects the default penalty rate from
// configuration.
ActivitiesTypes aType = ( di.Company != null ? di.Company.ActivitiType : ActivitiesTypes.Unspecified );


// A zero daily penalty rate in the graph settings falls back to the configured rate for the
// activity type and the client's legal status.
decimal _penyPercent0 = graph.GraphSettings.PenyPercentPerDay;
if ( _penyPercent0 == 0 ) {
_penyPercent0 = PaymentGraphConfig . GetPaymentGraph_DaylyPenyPercent ( aType , di.ClientLegalStatus );
}

decimal sumPeny0 = new decimal(0);
// The penalty amount is that percentage of the graph's base sum, with kopecks or rounded according
// to the graph setting; a zero rate leaves it at zero.
if ( _penyPercent0 > 0 ) {
if ( graph.GraphSettings.CalculateWithKop ) {
sumPeny0 = CommonTools . GetPercentSummWithKop ( graph.GraphSettings.Summ , _penyPercent0 );
}else {
sumPeny0 = (decimal)CommonTools.GetPercentSumWithRound ( graph.GraphSettings.Summ , _penyPercent0 );
}

}

tags.Add ( "penySum_Int0_Days" , PrintedSumm ( graph.GraphSettings.PenyPercentCountDays ) );
tags.Add ( "penySum_Int0_Percent" , PrintedSumm ( _penyPercent0 ) );

tags.Add ( "penySum_Int0_Sum" , PrintedSummWithKop ( Convert.ToDouble ( sumPeny0 ) ) );
tags.Add ( "penySum_Int0_Sum_Writting" , PrintedLetterSummWithKop ( sumPeny0 ) );
tags.Add ( "penySum_Int0_Sum_Writting_WithKop" , PrintedLetterSummWithKop ( sumPeny0 , true , true ) );

// The second penalty interval is computed the same way from its own rate and day count.
decimal _penyPercent1 = graph.GraphSettings.PenyPercentPerDay_Second;
if ( _penyPercent1 == 0 ) {
_penyPercent1 = PaymentGraphConfig . GetPaymentGraph_DaylyPenyPercent_Second ( aType , di.ClientLegalStatus );
}

decimal sumPeny1 = new decimal(0);
if ( _penyPercent1 > 0 ) {
if ( graph.GraphSettings.CalculateWithKop ) {
sumPeny1 = CommonTools . GetPercentSummWithKop ( graph.GraphSettings.Summ , _penyPercent1 );
}else {
sumPeny1 = (decimal)CommonTools.GetPercentSumWithRound ( graph.GraphSettings.Summ , _penyPercent1 );
}

}

tags.Add ( "penySum_Int1_Days" , PrintedSumm ( graph.GraphSettings.PenyPercentCountDays_Second ) );
tags.Add ( "penySum_Int1_Percent" , PrintedSumm ( _penyPercent1 ) );

tags.Add ( "penySum_Int1_Sum" , PrintedSummWithKop ( Convert.ToDouble ( sumPeny1 ) ) );
tags.Add ( "penySum_Int1_Sum_Writting" , PrintedLetterSummWithKop ( sumPeny1 ) );
tags.Add ( "penySum_Int1_Sum_Writting_WithKop" , PrintedLetterSummWithKop ( sumPeny1 , true , true ) );

}else {
tags.Add ( "fullCloseMinMonth" , "" );
tags.Add ( "fullCloseMinMonthString" , "" );

tags.Add ( "fPayment" , "" );
tags.Add ( "fPaymentWriting" , "" );

tags.Add ( "lPayment" , "" );
tags.Add ( "lPaymentWriting" , "" );



// Without a graph the totals come straight from the contract, overwriting the zero running totals.
totalPaymentSumm = (decimal) di . EndClosedSumm;
totalPercentSumm = (decimal) di . EndPaymentsSumm;
totalBaseSumm = (decimal) di . ContractSum;



// The whole contract is printed as one payment from creation to closing date, with the full
// contract sum as the opening balance and zero left after it.
var r = new PaymentGraphPrintRow ();
r.NumberPayment = 1;
r.NumberPaymentString = "1";
r.PaymentDate = DateTools . GetDateString ( di . ClosedDate );
r.IntervalBeginDate = DateTools . GetDateString ( di . CreationDate );
r.PaymentDateM3 = DateTools . GetDateString ( di . ClosedDate . AddDays ( -3 ) );

r.BaseSumm = PrintedSumm ( di.ContractSum );
r.PercentSumm = PrintedSumm ( di.EndPaymentsSumm );

r.PaymentSumm = PrintedSumm ( totalPaymentSumm );

r.SaldoAndPaymentSum = PrintedSumm ( totalPaymentSumm );

r.TotalCloseSum = PrintedSumm ( totalPaymentSumm );

r.Saldo = PrintedSumm ( 0 );
r.PreviousSaldo = PrintedSumm ( di . ContractSum );
rows . Add ( r );

// Padding starts at 2 because the single contract row takes slot 1.
for ( int i = 2 ; i <= MaxCountPayment ; i ++ ) {
var emptyRow = new PaymentGraphPrintRow ();

emptyRow.NumberPayment = i;
emptyRow.NumberPaymentString = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;
emptyRow.PaymentDate = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;
emptyRow.IntervalBeginDate = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;
emptyRow.PaymentDateM3 = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;

emptyRow.SaldoAndPaymentSum = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;

emptyRow.BaseSumm = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;

emptyRow.PercentSumm = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;

emptyRow.PaymentSumm = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;

emptyRow.Saldo = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;

emptyRow.PreviousSaldo = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;

emptyRow.TotalCloseSum = PaymentGraphConfig . PaymentGraph_EmptyCellSeparator;

rows . Add ( emptyRow );
}


// Only zero penalty values are added here; the days tags and the kopeck-spelled penalty tags of
// the schedule branch are not added.
tags.Add ( "penySum_Int0_Percent" , PrintedSumm ( 0 ) );
tags.Add ( "penySum_Int0_Sum" , PrintedSumm ( 0 ) );
tags.Add ( "penySum_Int0_Sum_Writting" , PrintedLetterSum ( 0 ) );

tags.Add ( "penySum_Int1_Percent" , PrintedSumm ( 0 ) );
tags.Add ( "penySum_Int1_Sum" , PrintedSumm ( 0 ) );
tags.Add ( "penySum_Int1_Sum_Writting" , PrintedLetterSum ( 0 ) );
}


// Each row's number becomes the tag suffix, so pgt_3 holds the third payment; padding rows produce
// the same keys filled with separators.
foreach ( var r in rows ) {

tags.Add ( "pgn_" + r.NumberPayment , r.NumberPaymentString );
tags.Add ( "pgd_" + r.NumberPayment , r.PaymentDate );
tags.Add ( "pgo_" + r.NumberPayment , r.IntervalBeginDate );
tags.Add ( "pgdm3_" + r.NumberPayment , r.PaymentDateM3 );

tags.Add ( "pgs_" + r.NumberPayment , r.BaseSumm );
tags.Add ( "pgp_" + r.NumberPayment , r.PercentSumm );
tags.Add ( "pgt_" + r.NumberPayment , r.PaymentSumm );

tags.Add ( "pgr_" + r.NumberPayment , r.Saldo );
tags.Add ( "pstp_" + r.NumberPayment , r.SaldoAndPaymentSum );
tags.Add ( "pgps_" + r.NumberPayment , r.PreviousSaldo );

tags.Add ( "ptcs_" + r.NumberPayment , r.TotalCloseSum );

// VAT and formula tags are written only under the same options that made them computed, so
// templates must not expect them otherwise.
if ( PaymentGraphConfig . PaymentGraph_PrintNDS == "1" ) {
tags . Add ( "pgt_nds_" + r.NumberPayment , r.PaymentSum_NDS );
}


if ( !string.IsNullOrEmpty(PaymentGraphConfig.PaymentGraph_BuyBackFormula ) ) {
tags . Add ( "formulaRes_" + r.NumberPayment , r.FormulaResult );

if ( PaymentGraphConfig . PaymentGraph_PrintNDS == "1" ) {
tags.Add ( "formulaRes_nds_" + r.NumberPayment , r.FormulaResult_NDS );
}
}

// Split tags are written for every row once the contract has split interest, even if calcPercent
// was zero and the fields were never set.
if ( di . SplitPercent > 0 ) {

tags . Add ( "pgp_sp1_" + r.NumberPayment , r.SplitPercentVal1Sum );
tags . Add ( "pgp_sp2_" + r.NumberPayment , r.SplitPercentVal2Sum );

tags . Add ( "pgt_sp1_" + r.NumberPayment , r.SplitPaymentSumm1 );
tags . Add ( "pgt_sp2_" + r.NumberPayment , r.SplitPaymentSumm2 );
}

}

tags.Add ( "pgt_total" , PrintedSumm ( totalPaymentSumm ) );
tags.Add ( "pgt_total_Writting_WithKop" , PrintedLetterSummWithKop ( totalPaymentSumm , true , true ) );
tags.Add ( "pgt_sp1_total" , PrintedSumm ( totalPaymentSumm_1 ) );
tags.Add ( "pgt_sp1_total_Writting_WithKop" , PrintedLetterSummWithKop ( totalPaymentSumm_1 , true , true ) );

double parentPayment = 0;

// The average first-part payment divides by the schedule's item count, e.g. 120000 over 12 items
// gives 10000.00. Without a graph it stays 0.
if ( graph != null && graph.Items != null && graph.Items.Count > 0 ) {
parentPayment = Math . Round ( (double)totalPaymentSumm_1 / graph . Items . Count , 2 );
}

// Rounded again to whole units when the graph is calculated without kopecks, matching how the
// split parts were rounded.
if ( graph != null && graph.GraphSettings != null && !graph.GraphSettings.CalculateWithKop ) {
parentPayment = Math . Round ( parentPayment , 0 );
}

tags.Add ( "pgt_sp1_avg" , PrintedSumm ( parentPayment ) );
tags.Add ( "pgt_sp1_avg_Writting_WithKop_Upper" , PrintedLetterSummWithKop ( parentPayment , true , true ).ToUpper() );

tags.Add ( "pgt_sp2_total" , PrintedSumm ( totalPaymentSumm_2 ) );
tags.Add ( "pgt_sp2_total_Writting_WithKop" , PrintedLetterSummWithKop ( totalPaymentSumm_2 , true , true ) );

tags.Add ( "pgp_total" , PrintedSumm ( totalPercentSumm ) );
tags.Add ( "pgp_total_Writting_WithKop" , PrintedLetterSummWithKop ( totalPercentSumm , true , true ) );
tags.Add ( "pgp_sp1_total" , PrintedSumm ( totalPercentSumm_1 ) );
tags.Add ( "pgp_sp1_total_Writting_WithKop" , PrintedLetterSummWithKop ( totalPercentSumm_1 , true , true ) );
tags.Add ( "pgp_sp1_total_Writting_WithKop_Upper" , PrintedLetterSummWithKop ( totalPercentSumm_1 , true , true ).ToUpper() );

tags.Add ( "pgp_sp2_total" , PrintedSumm ( totalPercentSumm_2 ) );
tags.Add ( "pgp_sp2_total_Writting_WithKop" , PrintedLetterSummWithKop ( totalPercentSumm_2 , true , true ) );
tags.Add ( "pgp_sp2_total_Writting_WithKop_Upper" , PrintedLetterSummWithKop ( totalPercentSumm_2 , true , true ).ToUpper() );

tags.Add ( "pgs_total" , PrintedSumm ( totalBaseSumm ) );
tags.Add ( "pgs_total_Writting_WithKop" , PrintedLetterSummWithKop ( totalBaseSumm , true , true ) );


// Padding rows carry no numeric values, so callers summing the returned rows should use the *Value
// fields of the real rows only.
return rows;
}

}
