/*
 * Turns contract, request and cash-book objects into display data for list pages and contract
 * cards. GetDeviceType reads a screen width from a cookie and maps it to a DeviceType. GetColumns
 * and GetValues take that device value and a tab tag and build a header list and a cell list that
 * line up by position. GetValues uses GetObjectLink for the number cell and FormatText for free
 * text, each producing plain text or HTML according to the format argument. GetDogovorTarifValues
 * and GetDogovorAdditionalValues build keyed, titled and coloured UIInfoData fields for one
 * contract by switching on its family, and GetTagTitle and GetTagFamily map the same tags to tab
 * and section titles. Every method is static and keeps no state between calls, so the calls can
 * come in any order.
 */
using OBBELOR.Libs;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Security;
using System.Web;

using OBBELOR.Libs.Text;
using LANBEREX.Fields;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Common.CoreLink;
using DRADELIN.Base.Payments;
using DRADELIN.Base.Requests;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Clients;
using RoleModuleSettings = DRADELIN.Base.UserRoles.RoleModuleSettings;

namespace RennoLio
{
    /// <summary>
    /// Builds the display data for the contract, request and cash-book pages: device size, table
    /// columns, row cells, tab titles and the labelled summary fields of a contract.
    /// </summary>
    public class UI
    {
        /// <summary>
        /// Colour hint carried by each UIInfoData. The numbers are set explicitly, so Default is 0,
        /// which is also the value of a UIColor field that was never assigned.
        /// </summary>
        public enum UIColor
        {
            Default = 0,
            Blue = 1,
            /// <summary>
            /// Green marks a positive sale income, or, in the Commission branch, an actual
            /// commission above the agreed profit.
            /// </summary>
            Green = 2,
            /// <summary>
            /// Red marks a banned client, a negative sale income, a commission below the agreed
            /// profit, an overdue day count, and salon days above the configured limit.
            /// </summary>
            Red = 3,
            /// <summary>
            /// Yellow marks the overdue debt, an unpaid payments total on a due, expired or sold
            /// contract, and the penalty-off notice.
            /// </summary>
            Yellow = 4,
        }

        public enum ClientType
        {
            Desctop,
            Web,
        }

        /// <summary>
        /// One labelled field of a contract summary. Key identifies the field and stays the same
        /// whatever the Title text, so the same key (for example "zaimSumm") can carry different
        /// titles by contract family.
        /// </summary>
        public class UIInfoData
        {
            /// <summary>
            /// The empty-string initialisers are always replaced by the constructor, which is the
            /// only way to build an instance. A null argument therefore ends up as a null field,
            /// not as "".
            /// </summary>
            public string Key = "";
            public string Title = "";
            public string Value = "";
            
            /// <summary>
            /// Has no initialiser and is set only through the constructor. Fields built without a
            /// colour argument get the Default value of the optional parameter.
            /// </summary>
            public UIColor Color;
            
            /// <summary>
            /// The constructor copies its four arguments as given, with no checks for null or empty
            /// text. The fields are public and writable, so callers can change any of them after
            /// construction.
            /// </summary>
            public UIInfoData(string key, string title, string value, UIColor color = UIColor.Default)
            {
                Key = key;
                Title = title;
                Value = value;
                Color = color;
            }
        }

        /// <summary>
        /// Screen class chosen from the client width. The _V and _H suffixes pair a narrower and a
        /// wider width band for phones and boards, and each value selects its own column set in
        /// GetColumns and GetValues.
        /// </summary>
        public enum DeviceType
        {
            /// <summary>
            /// Desktop is 0, so default(DeviceType) and the starting value in GetDeviceType both
            /// pick the widest layout.
            /// </summary>
            Desktop = 0,
            Phone_V = 1,
            Phone_H = 2,
            Board_V = 3,
            Board_H = 4,
        }

        /// <summary>
        /// Reads the width from the "xlombard_clientwidth" cookie. A null request, a missing
        /// cookie, text that does not parse or a width of zero or less all give Desktop, so a first
        /// visit with no cookie gets the widest layout.
        /// </summary>
        public static DeviceType GetDeviceType(HttpRequest request)
        {
            // Example: a cookie value of "800" parses to 800 and fails the 414, 568 and 768 tests.
            // It passes the 1024 test and returns Board_H. A value of "800px" fails TryParse and
            // leaves this Desktop value in place.
            DeviceType result = DeviceType.Desktop;
            if (request != null)
            {
                // The cookie is looked up by name twice, once for this null test and once for its
                // value, so both uses must keep the same name.
                if (request.Cookies["xlombard_clientwidth"] != null)
                {
                    int cookieClientWidth = 0;
                    // TryParse with its default number style accepts surrounding spaces and a
                    // leading sign, so " 500 " counts as 500. A value of "-1" parses, but the > 0
                    // test then turns it away.
                    if (Int32.TryParse(request.Cookies["xlombard_clientwidth"].Value, out cookieClientWidth) && cookieClientWidth > 0)
                    {
                        // Bands are checked in rising order and each bound is inclusive: 414 gives
                        // Phone_V, 415 to 568 Phone_H, 569 to 768 Board_V, 769 to 1024 Board_H,
                        // and 1025 or more Desktop. Swapping the order of the checks would send
                        // narrow widths to a wider band.
                        if (cookieClientWidth <= 414) result = DeviceType.Phone_V;
                        else if (cookieClientWidth <= 568) result = DeviceType.Phone_H;
                        else if (cookieClientWidth <= 768) result = DeviceType.Board_V;
                        else if (cookieClientWidth <= 1024) result = DeviceType.Board_H;
                        else result = DeviceType.Desktop;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the display number of a contract or cash-book entry. Format 0 gives plain text
        /// and format 1 gives an HTML link that opens the info dialog. Any other object, a null, or
        /// another format value gives an empty string.
        /// </summary>
        protected static string GetObjectLink(object obj, int format)
        {
            // Starts empty and is only replaced inside the two format branches, so a format of 2,
            // or a negative format, returns this empty string even for a known object.
            string result = "";
            Dogovor.DogovorInfo di = null;
            PayTask paytask = null;
            // Both type tests are checked in turn, and for an object of neither type both locals
            // stay null, which leads to the empty result.
            if (obj is Dogovor.DogovorInfo) di = obj as Dogovor.DogovorInfo;
            // A null obj fails both is tests, just as an object of another type does, so both
            // locals stay null.
            if (obj is PayTask) paytask = obj as PayTask;
            // Format 0 returns the number with no markup. GetValues passes its own format argument
            // straight through to here for every contract and cash-book tab.
            if (format == 0)
            {
                // In plain format StringNumber is returned as it is, with no HTML encoding.
                if (di != null) result = di.StringNumber;
                // In plain format a cash-book entry shows its Id padded to four digits, so Id 7
                // would show as "0007". The linked form shows the Number property instead, so the
                // two formats can differ in text.
                if (paytask != null) result = Format.AppendZeroToNumber(paytask.Id, 4);
            }
            if (format == 1)
            {
                // The id goes into the script call as a number, while the visible number is
                // HTML-encoded because it is placed inside markup.
                if (di != null) result = "<a style=\"text-decoration:underline;\" href=\"javascript:$DRADELIN.showDogInfo(" + di.ID.ToString() + ");\">" + HttpUtility.HtmlEncode(di.StringNumber) + "</a>";
                // Both links call functions on the page-level $DRADELIN script object, passing the
                // numeric id, so those functions must exist on the page for the links to work.
                if (paytask != null) result = "<a style=\"text-decoration:underline;\" href=\"javascript:$DRADELIN.showPayInfo(" + paytask.Id.ToString() + ");\">" + HttpUtility.HtmlEncode(paytask.Number) + "</a>";
            }
            return result;
        }

        /// <summary>
        /// Only format 1 produces HTML, so encoding happens only there. In format 0 the text is
        /// returned unchanged, so the plain output never contains entities such as "&amp;amp;".
        /// </summary>
        private static string FormatText(string value, int format)
        {
            // Example: "A & B" comes back as "A &amp; B" in format 1 and unchanged in format 0.
            // GetValues sends the collateral text and the cash-book description through here.
            return format == 1 ? HttpUtility.HtmlEncode(value) : value;
        }

        /// <summary>
        /// Builds the summary fields for one contract. Every money field in the loan families is
        /// replaced by "закрыто" unless the access level is at least Level100. Komissia and
        /// Purchase contracts add their sums with no access check, and any other family returns an
        /// empty list.
        /// </summary>
        public static List<UIInfoData> GetDogovorTarifValues(
            Dogovor.DogovorInfo di, 
            ClientInfo client, 
            RoleModuleSettings.CommonPermitionLevels contractsFinancialDataAccessLevel)
        {
            // Fields are appended in display order. In every access-checked pair below, the hidden
            // branch adds the same key, title and colour as the visible branch. The count, order
            // and keys of the fields therefore do not depend on the access level, and only the
            // Value text changes.
            List<UIInfoData> result = new List<UIInfoData>();
            
            // One colour variable is shared by several fields below, so each block sets it again
            // before use, and it is reset to Default before the payments field.
            UIColor uiColor = UIColor.Default;

            // di is read before any other check, so a null contract throws NullReferenceException
            // here. The client parameter, in contrast, may be null in the loan branch.
            switch (di.Family)
            {
                case DogovorFamily.Loan:
                case DogovorFamily.TarifContract:
                case DogovorFamily.ServicesContract:
                    // When the client is null the name falls back to "неизвестно". A banned client
                    // is shown in red, and "== true" makes a null client count as not banned.
                    result.Add(new UIInfoData(
                        "client",
                        "Клиент",
                        client?.DisplayShortNameByAccessLevel ?? "неизвестно",
                        client?.IsBanned == true ? UIColor.Red : UIColor.Default));
                    // Contracts with no payment graph take period, percent and payment from the
                    // tariff. Contracts with a graph take them from the graph settings and the
                    // nearest payment.
                    if (di.CurrentPaymentGraph == null)
                    {
                        // Tariff contracts are labelled "договор" and the other two families
                        // "займ"; the keys stay the same in both branches.
                        if (di.Family == DogovorFamily.TarifContract)
                        {
                            // In the tariff case the period is always counted in days from
                            // Tarif.CountPeriods, with interval length 0 and the last flag false,
                            // whatever the contract's other settings.
                            result.Add(new UIInfoData(
                                "days",
                                "Период договора",
                                CommonTools.GetPeriodLengthString(di.Tarif.CountPeriods, PayPeriodType.Day, 0, false),
                                UIColor.Default));

                            // The enum values are compared as integers, so this check rests on the
                            // numeric order of CommonPermitionLevels: Minimal and every level with
                            // a larger number see the sums. The same test against Minimal guards
                            // every money field in the loan families.
                            if ((int)contractsFinancialDataAccessLevel >= (int)RoleModuleSettings.CommonPermitionLevels.Minimal)
                            {
                                // Visible sums go through FormatSumm, the same formatter that the
                                // Commission and Purchase branches use for their sums.
                                result.Add(new UIInfoData("zaimSumm", "Сумма договора", CommonTools.FormatSumm(di.ContractSum)));
                            }
                            else
                            {
                                result.Add(new UIInfoData("zaimSumm", "Сумма договора", "закрыто"));
                            }
                        }
                        else
                        {
                            // Loan and ServicesContract both land here, so a services contract
                            // also gets the loan titles "Период займа" and "Сумма займа".
                            result.Add(new UIInfoData(
                                "days",
                                "Период займа",
                                CommonTools.GetPeriodLengthString(di.Tarif.CountPeriods, PayPeriodType.Day, 0, false),
                                UIColor.Default));

                            if ((int)contractsFinancialDataAccessLevel >= (int)RoleModuleSettings.CommonPermitionLevels.Minimal)
                            {
                                result.Add(new UIInfoData("zaimSumm", "Сумма займа", CommonTools.FormatSumm(di.ContractSum)));
                            }
                            else
                            {
                                result.Add(new UIInfoData("zaimSumm", "Сумма займа", "закрыто"));
                            }
                        }

                        // A day percent of "1" shows both the period and the daily rate, and both
                        // the end payment and the daily payment, joined by a comma.
                        if (di.UseDayPercent == "1")
                        {
                            // The day-percent branch checks access once and then adds or hides
                            // both fields together, so percent and penySumm are either both shown
                            // or both closed.
                            if ((int)contractsFinancialDataAccessLevel >= (int)RoleModuleSettings.CommonPermitionLevels.Minimal)
                            {
                                // Example: a period percent whose text is 10 and a day percent
                                // whose text is 1 give "10%, 1%". The period figure always comes
                                // first.
                                result.Add(new UIInfoData(
                                    "percent",
                                    "Процент",
                                    di.Tarif.PeriodPercent + "%, " + di.Tarif.DayPercent + "%",
                                    UIColor.Default));

                                // The end payment comes before the daily payment. Each is
                                // formatted by FormatSumm, and the two are joined with ", ".
                                result.Add(new UIInfoData(
                                    "penySumm",
                                    "Платеж по договору",
                                    CommonTools.FormatSumm(di.EndPaymentsSumm) + ", " + CommonTools.FormatSumm(di.DaylyPaymentSumm),
                                    UIColor.Default));
                            }
                            else
                            {
                                result.Add(new UIInfoData("percent", "Процент", "закрыто"));
                                result.Add(new UIInfoData("penySumm", "Платеж по договору", "закрыто"));
                            }
                        }
                        else
                        {
                            // Any UseDayPercent other than the exact text "1", including null or
                            // "0", lands here and shows only the period figures.
                            if ((int)contractsFinancialDataAccessLevel >= (int)RoleModuleSettings.CommonPermitionLevels.Minimal)
                            {
                                // Here the title names the percent as per period, unlike the plain
                                // "Процент" of the day-percent branch, but the key is "percent" in
                                // both.
                                result.Add(new UIInfoData("percent", "Процент за период", di.Tarif.PeriodPercent + "%"));
                                // In this branch penySumm carries only the end payment, with no
                                // daily figure after it.
                                result.Add(new UIInfoData("penySumm", "Платеж по договору", CommonTools.FormatSumm(di.EndPaymentsSumm)));
                            }
                            else
                            {
                                result.Add(new UIInfoData("percent", "Процент за период", "закрыто"));
                                result.Add(new UIInfoData("penySumm", "Платеж по договору", "закрыто"));
                            }
                        }
                    }
                    else
                    {
                        if (di.Family == DogovorFamily.TarifContract)
                        {
                            // With a payment graph, the period comes from the graph settings. Its
                            // unit and interval length follow the graph instead of being fixed to
                            // days with interval 0.
                            result.Add(new UIInfoData(
                                "days",
                                "Период договора",
                                CommonTools.GetPeriodLengthString(di.CurrentPaymentGraph.GraphSettings.CountPeriods, di.CurrentPaymentGraph.GraphSettings.PeriodType, di.CurrentPaymentGraph.GraphSettings.IntervalLength, false),
                                UIColor.Default));

                            // In this branch the contract sum of a tariff contract is added with
                            // the same access check as the loan branch just below it.
                            if ((int)contractsFinancialDataAccessLevel >= (int)RoleModuleSettings.CommonPermitionLevels.Minimal)
                            {
                                result.Add(new UIInfoData("zaimSumm", "Сумма договора", CommonTools.FormatSumm(di.ContractSum)));
                            }
                            else
                            {
                                result.Add(new UIInfoData("zaimSumm", "Сумма договора", "закрыто"));
                            }
                        }
                        else
                        {
                            result.Add(new UIInfoData(
                                "days",
                                "Период займа",
                                CommonTools.GetPeriodLengthString(di.CurrentPaymentGraph.GraphSettings.CountPeriods, di.CurrentPaymentGraph.GraphSettings.PeriodType, di.CurrentPaymentGraph.GraphSettings.IntervalLength, false),
                                UIColor.Default));

                            if ((int)contractsFinancialDataAccessLevel >= (int)RoleModuleSettings.CommonPermitionLevels.Minimal)
                            {
                                result.Add(new UIInfoData("zaimSumm", "Сумма займа", CommonTools.FormatSumm(di.ContractSum)));
                            }
                            else
                            {
                                result.Add(new UIInfoData("zaimSumm", "Сумма займа", "закрыто"));
                            }
                        }

                        // The graph branch shows both the period percent and the day percent
                        // whatever UseDayPercent holds, and it adds no penySumm field.
                        if ((int)contractsFinancialDataAccessLevel >= (int)RoleModuleSettings.CommonPermitionLevels.Minimal)
                        {
                            // Both figures come from the graph settings, as PeriodPercentForView
                            // and DayPercentString, and not from the tariff.
                            result.Add(new UIInfoData("percent", "Процент", di.CurrentPaymentGraph.GraphSettings.PeriodPercentForView + "%, " + di.CurrentPaymentGraph.GraphSettings.DayPercentString + "%"));
                        }
                        else
                        {
                            result.Add(new UIInfoData("percent", "Процент", "закрыто"));
                        }

                        // With no nearest payment the current payment shows as zero, not as a
                        // missing field.
                        decimal paymentSumm = 0;
                        if (di.CurrentPaymentGraph.NearestPayment != null) {
                            paymentSumm = di.CurrentPaymentGraph.NearestPayment.TotalSumm;
                        }
                        if ((int)contractsFinancialDataAccessLevel >= (int)RoleModuleSettings.CommonPermitionLevels.Minimal)
                        {
                            // Graph contracts carry the current payment under the key paymentGraph
                            // instead of penySumm. Code that looks up a payment field by key has
                            // to allow for either key.
                            result.Add(new UIInfoData("paymentGraph", "Текущий платеж", CommonTools.GetSummString(paymentSumm)));
                        }
                        else
                        {
                            result.Add(new UIInfoData("paymentGraph", "Текущий платеж", "закрыто"));
                        }
                    }

                    // Debt is shown only once the loan payment date is before today, only for an
                    // active or overdue state, and only when the balance is non-zero. The field is
                    // yellow even when the value is hidden.
                    if (di.LoanPaymentDate < DateTime.Now.Date)
                    {
                        // The date test above uses the server's local date, so a loan payment date
                        // equal to today adds no debt field. Expired counts as a debt state here,
                        // while GetDogovorAdditionalValues leaves Expired out of its
                        // days-to-payment text.
                        if (di.State == DogovorState.Opened || di.State == DogovorState.Extended || di.State == DogovorState.Overdue || di.State == DogovorState.Expired)
                        {
                            // Example: a payment date of yesterday, state Overdue and a balance of
                            // -200 still add the field, because only a balance of exactly zero is
                            // skipped.
                            decimal cdebit = di.OperationBalanceSumSt;
                            if (cdebit != 0)
                            {
                                if ((int)contractsFinancialDataAccessLevel >= (int)RoleModuleSettings.CommonPermitionLevels.Minimal)
                                {
                                    result.Add(new UIInfoData("currentDebit", "Задолженность", CommonTools.GetSummString(cdebit), UIColor.Yellow));
                                }
                                else
                                {
                                    result.Add(new UIInfoData("currentDebit", "Задолженность", "закрыто", UIColor.Yellow));
                                }
                            }
                        }
                    }

                    // The payments total turns yellow only when nothing has been paid yet and the
                    // contract is due today or overdue, expired, or sold.
                    uiColor = UIColor.Default;
                    // PaydTotalSumSt is read once and used both for the colour test and for the
                    // shown value.
                    decimal totalPays = di.PaydTotalSumSt;
                    if (totalPays == 0)
                    {
                        // Example: nothing paid with DaysToPaymentSt of 0 gives yellow. Nothing
                        // paid with 2 days left in state Opened stays Default. Any non-zero total
                        // keeps Default whatever the state.
                        if (di.DaysToPaymentSt <= 0 || di.State == DogovorState.Expired || di.State == DogovorState.Realisation)
                        {
                            uiColor = UIColor.Yellow;
                        }
                    }
                    if ((int)contractsFinancialDataAccessLevel >= (int)RoleModuleSettings.CommonPermitionLevels.Minimal)
                    {
                        result.Add(new UIInfoData("totalPays", "Сумма платежей", CommonTools.FormatSumm(totalPays), uiColor));
                    }
                    else
                    {
                        result.Add(new UIInfoData("totalPays", "Сумма платежей", "закрыто", uiColor));
                    }

                    // The sale fields need both the sold state and a real sale date. A date at the
                    // minimum system date means no sale has been recorded.
                    if (di.State == DogovorState.Realisation && di.CarSaleInfo.SaledDate > DateTime2.MinSystemDate)
                    {
                        if ((int)contractsFinancialDataAccessLevel >= (int)RoleModuleSettings.CommonPermitionLevels.Minimal)
                        {
                            // The sale fields come after totalPays, so on a sold loan contract
                            // they follow the payments total and come before any penalty-off
                            // notice.
                            result.Add(new UIInfoData("saleCost", "Сумма продажи", CommonTools.FormatSumm(di.CarSaleInfo.SaleSumm)));
                        }
                        else
                        {
                            result.Add(new UIInfoData("saleCost", "Сумма продажи", "закрыто"));
                        }

                        // Sale income colour: green when above zero and red when below. At exactly
                        // zero it keeps the colour set for the payments total above, which may be
                        // yellow.
                        if (di.SaleIncomeSt > 0)
                        {
                            uiColor = UIColor.Green;
                        }
                        else if (di.SaleIncomeSt < 0)
                        {
                            uiColor = UIColor.Red;
                        }
                        // The hidden value keeps its colour as well. The sign of the income can
                        // therefore still be seen from the colour when the sum itself is closed.
                        if ((int)contractsFinancialDataAccessLevel >= (int)RoleModuleSettings.CommonPermitionLevels.Minimal)
                        {
                            result.Add(new UIInfoData("saleProfit", "Доход от реализации", CommonTools.FormatSumm(di.SaleIncomeSt), uiColor));
                        }
                        else
                        {
                            result.Add(new UIInfoData("saleProfit", "Доход от реализации", "закрыто", uiColor));
                        }
                    }

                    // The penalty-off notice appears only for payment-graph contracts that have a
                    // graph and a disable date set after the minimum system date.
                    if (di.IsPaymentGraphContract && di.CurrentPaymentGraph != null)
                    {
                        // DateDisablePeny must be strictly later than the minimum system date. A
                        // value equal to it counts as unset and adds nothing.
                        if (di.CurrentPaymentGraph.GraphSettings.DateDisablePeny > DateTime2.MinSystemDate) {
                            // The date follows the "с даты: " prefix in dd.MM.yyyy form and the
                            // field is yellow. It is the last field the loan branch can add.
                            result.Add(new UIInfoData("disabledPenyDate", "Пени выключены", "с даты: " + di.CurrentPaymentGraph.GraphSettings.DateDisablePeny.ToString("dd.MM.yyyy"), UIColor.Yellow));
                        }
                    }
                    break;
                case DogovorFamily.Commission:
                    // The Komissia branch reads di.Client and not the client parameter, so here
                    // the parameter plays no part, and a null Client is not caught.
                    result.Add(new UIInfoData("client", "Комитент", di.Client.DisplayShortName));
                    // For Commission the agreed price shown is ContractSum, under its own key
                    // clientCost instead of zaimSumm.
                    result.Add(new UIInfoData("clientCost", "Согласованная цена", CommonTools.FormatSumm(di.ContractSum)));
                    // The commission text comes ready-made from CommissionProfitTypeString. It is
                    // not built from numbers here.
                    result.Add(new UIInfoData("komissia", "Комиссия", di.CommisionContractValues.CommissionProfitTypeString));
                    // The validity period is worked out from the contract's creation date by
                    // GetContractPeriodBefore.
                    result.Add(new UIInfoData("beforeDate", "Срок действия", di.CommisionContractValues.GetContractPeriodBefore(di.CreationDate)));
                    // The sale fields appear only once a sale date later than the minimum system
                    // date has been recorded.
                    if (di.CarSaleInfo.SaledDate > DateTime2.MinSystemDate)
                    {
                        result.Add(new UIInfoData("saleCost", "Сумма продажи", CommonTools.FormatSumm(di.CarSaleInfo.SaleSumm)));

                        // The actual commission is compared with the agreed profit, not with zero.
                        // It is green when above, red when below, and keeps the earlier colour
                        // when equal.
                        if (di.SaleIncomeSt > di.KomissiaProfit)
                        {
                            uiColor = UIColor.Green;
                        }
                        else if (di.SaleIncomeSt < di.KomissiaProfit)
                        {
                            uiColor = UIColor.Red;
                        }
                        // uiColor is not changed earlier on the Commission path, so an actual
                        // commission equal to KomissiaProfit shows with Default.
                        result.Add(new UIInfoData("saleProfit", "Фактическая комиссия", CommonTools.FormatSumm(di.SaleIncomeSt), uiColor));
                    }
                    break;
                case DogovorFamily.Purchase:
                    // Purchase names the client as the seller and shows ContractSum as the
                    // purchase sum under the key buySumm.
                    result.Add(new UIInfoData("client", "Продавец", di.Client.DisplayShortName));
                    result.Add(new UIInfoData("buySumm", "Сумма покупки", CommonTools.FormatSumm(di.ContractSum)));
                    if (di.CarSaleInfo.SaledDate > DateTime2.MinSystemDate)
                    {
                        result.Add(new UIInfoData("saleCost", "Сумма продажи", CommonTools.FormatSumm(di.CarSaleInfo.SaleSumm)));

                        // Purchase compares the income with zero, as the loan branch does. Because
                        // uiColor is untouched before this point, an income of exactly 0 shows
                        // with Default.
                        if (di.SaleIncomeSt > 0)
                        {
                            uiColor = UIColor.Green;
                        }
                        else if (di.SaleIncomeSt < 0)
                        {
                            uiColor = UIColor.Red;
                        }
                        result.Add(new UIInfoData("saleProfit", "Доход с продажи", CommonTools.FormatSumm(di.SaleIncomeSt), uiColor));
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Builds the date and days fields of a contract. cType is not read here.
        /// </summary>
        public static List<UIInfoData> GetDogovorAdditionalValues(
            Dogovor.DogovorInfo di,
            UI.ClientType cType = ClientType.Web)
        {
            // Date and day fields are appended in display order. This method takes no access
            // level, and none of its fields is hidden.
            List<UIInfoData> result = new List<UIInfoData>();

            // Declared before the switch and filled only by the Commission case, from the
            // configuration.
            int komissiaDayCount = 0;
            switch (di.Family)
            {
                case DogovorFamily.Loan:
                case DogovorFamily.TarifContract:
                case DogovorFamily.ServicesContract:
                    // The days text is filled in only for open, continued or overdue contracts,
                    // and stays empty otherwise, so a non-negative count in any other state shows
                    // a blank value.
                    string sDaysToPayment = "";
                    if (di.State == DogovorState.Opened || di.State == DogovorState.Extended || di.State == DogovorState.Overdue)
                    {
                        // The number comes from DaysToPaymentSt and the noun form from
                        // DaysToPayment(), two separate members of the contract.
                        sDaysToPayment = di.DaysToPaymentSt + " " + CommonTools.GetDaysCountString(di.DaysToPayment(), false);
                    }

                    // A fact closing date at the minimum system date means the contract is still
                    // open, so payment dates are shown instead of closing dates.
                    if (di.FactClosedDate == DateTime2.MinSystemDate)
                    {
                        // Open-contract detection needs exact equality with MinSystemDate, while
                        // the sale-date tests use a strictly-later test. While the contract is
                        // open, its payment date is shown first.
                        result.Add(new UIInfoData("paymentDate", "Дата оплаты", di.PaymentDate.ToString("dd.MM.yyyy")));
                        // A count of exactly 0 counts as not overdue and goes to the daysToPayment
                        // field.
                        if (di.DaysToPaymentSt >= 0)
                        {
                            result.Add(new UIInfoData("daysToPayment", "Дней до оплаты", sDaysToPayment));
                        }
                        else
                        {
                            // The negative days count is flipped for display, so -5 shows "5",
                            // while the noun form is still picked from the signed value.
                            result.Add(new UIInfoData("overDays", "Просрочка", (-1 * di.DaysToPaymentSt) + " " + CommonTools.GetDaysCountString(di.DaysToPaymentSt, false), UIColor.Red));
                        }
                    }
                    else
                    {
                        // A closed contract shows the planned ClosedDate first, and then the
                        // actual date under the factClosedDate key.
                        result.Add(new UIInfoData("closedDate", "Дата закрытия", di.ClosedDate.ToString("dd.MM.yyyy")));
                        // Closed and CarPaid are the only states whose actual date gets the
                        // "Фактическое закрытие" title.
                        if (di.State == DogovorState.Closed || di.State == DogovorState.CarPaid)
                        {
                            result.Add(new UIInfoData("factClosedDate", "Фактическое закрытие", di.FactClosedDate.ToString("dd.MM.yyyy")));
                        }
                        else
                        {
                            // A contract closed in any state other than Closed or CarPaid is
                            // treated as moved to the salon, with the same date field under
                            // another title.
                            result.Add(new UIInfoData("factClosedDate", "Перевод в салон", di.FactClosedDate.ToString("dd.MM.yyyy")));
                            // A recorded sale replaces the salon day count, so this branch shows
                            // either a sale date or the days in the salon, not both.
                            if (di.CarSaleInfo.SaledDate > DateTime2.MinSystemDate)
                            {
                                result.Add(new UIInfoData("saledDate", "Дата продажи", di.CarSaleInfo.SaledDate.ToString("dd.MM.yyyy")));
                            }
                            else
                            {
                                // Example: 12 salon days shows "12 " followed by the noun form
                                // that GetDaysCountString returns for 12.
                                result.Add(new UIInfoData("daysInSalon", "Дней в салоне", di.SalonCountDays + " " + CommonTools.GetDaysCountString(di.SalonCountDays, false)));
                            }
                        }
                    }
                    break;
                case DogovorFamily.Commission:
                    // If the setting is not a whole number, TryParse leaves komissiaDayCount at 0,
                    // so any positive day count turns red.
                    int.TryParse(Config.KomissiaDefaultDaysCount, out komissiaDayCount);
                    // Example: a configured count of 30 leaves 30 days at Default and turns 31
                    // days red, because the test is strictly greater.
                    result.Add(new UIInfoData("daysInSalon", "Дней в салоне", di.SalonCountDays + " " + CommonTools.GetDaysCountString(di.SalonCountDays, false), di.SalonCountDays > komissiaDayCount ? UIColor.Red : UIColor.Default));
                    // Unlike the loan branch, a Commission contract keeps its salon day count
                    // after a sale, and the sale date follows it.
                    if (di.CarSaleInfo.SaledDate > DateTime2.MinSystemDate)
                    {
                        result.Add(new UIInfoData("saledDate", "Дата продажи", di.CarSaleInfo.SaledDate.ToString("dd.MM.yyyy")));
                    }
                    // The actual closing date is added only when it is later than the minimum
                    // system date.
                    if (di.FactClosedDate > DateTime2.MinSystemDate)
                    {
                        result.Add(new UIInfoData("factClosedDate", "Фактическое закрытие", di.FactClosedDate.ToString("dd.MM.yyyy")));
                    }
                    break;
                case DogovorFamily.Purchase:
                    // Purchase shows the salon days with no colour threshold, followed by the sale
                    // date once one is recorded.
                    result.Add(new UIInfoData("daysInSalon", "Дней в салоне", di.SalonCountDays + " " + CommonTools.GetDaysCountString(di.SalonCountDays, false)));
                    if (di.CarSaleInfo.SaledDate > DateTime2.MinSystemDate)
                    {
                        result.Add(new UIInfoData("saledDate", "Дата продажи", di.CarSaleInfo.SaledDate.ToString("dd.MM.yyyy")));
                    }
                    break;
            }
            
            return result;
        }

        /// <summary>
        /// Returns the row cells for one list tab. The order and count must match GetColumns for
        /// the same tag, device and flags, because cells line up with headers by position. Unknown
        /// tags and the "kassa" and "archive" tabs give an empty row. obj must be the type the tag
        /// reads: a Request for "requests", a PayTask for "kassabook", and a contract for the rest;
        /// otherwise the matching local is null.
        /// </summary>
        public static List<string> GetValues(string tag, DeviceType dType, int format, object obj, bool getState = true, bool getFilial = false)
        {
            // Cells are appended left to right in the same order as the headers from GetColumns.
            List<string> result = new List<string>();
            Dogovor.DogovorInfo di = null;
            PayTask paytask = null;
            Request request = null;
            // Each type test is made on its own. A null obj sets none of the locals, and any tag
            // that reads one of them then throws NullReferenceException on the first member
            // access.
            if (obj is Dogovor.DogovorInfo) di = obj as Dogovor.DogovorInfo;
            if (obj is PayTask) paytask = obj as PayTask;
            if (obj is Request) request = obj as Request;
            // Tags match case-sensitively. A tag with no case, or a null tag, falls through to the
            // empty list.
            switch (tag) {
                case "requests":
                    // The sales steps are read once for all device branches. When they are
                    // missing, the amount and car cells become "---", so the column count stays
                    // the same.
                    GroupsList stepsValues = request.GetSalesSteps(null, null);
                    switch (dType) {
                        // Board_H shares the desktop layout here, unlike the other tabs, where it
                        // has its own set.
                        case DeviceType.Desktop: case DeviceType.Board_H:
                            // Request links ignore format and are always HTML. The number, client
                            // name and step values are encoded, but the state and branch title go
                            // in as they are.
                            result.Add("<a href='javascript:$DRADELIN.Requests.showRequestInfo(" + request.ItemID + ");'>" + HttpUtility.HtmlEncode(request.RequestStringNumber) + "</a>");
                            // Request dates include hours and minutes, unlike the date-only cells
                            // of the contract tabs.
                            result.Add("" + request.CreationDate.ToString("dd.MM.yyyy HH:mm"));
                            result.Add(HttpUtility.HtmlEncode(request.ClientFIO));
                            // A missing first phone gives an empty cell. Otherwise the formatted
                            // number is turned into a link by the shared phone helper.
                            result.Add(request.Phones.FirstPhone != null ? DRADELIN.Base.WebHelpers.Utils.GetPhoneHtmlLink(request.Phones.FirstPhone.FormattedPhone) : "");
                            if (stepsValues != null) {
                                // The sales steps are read by the keys "client-summ" and
                                // "auto-marka-model", which fill the Сумма and Машина columns.
                                result.Add(HttpUtility.HtmlEncode(stepsValues.GetStepsValue("client-summ")));
                                result.Add(HttpUtility.HtmlEncode(stepsValues.GetStepsValue("auto-marka-model")));
                            } else {
                                result.Add("---");
                                result.Add("---");
                            }
                            // WorkingStateTitle fills the Результат column and RefuseState fills
                            // the Датализация column.
                            result.Add(HttpUtility.HtmlEncode(request.WorkingStateTitle));
                            result.Add(HttpUtility.HtmlEncode(request.RefuseState));
                            // An unknown branch id gives an empty cell rather than leaving it out,
                            // so the columns stay aligned when getFilial is set.
                            if (getFilial) result.Add(DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(request.FilialId) ? DRADELIN.Base.Filials.Config.FilialsBuffer[request.FilialId].Title : "");
                            // With getFilial false and getState true, this layout gives 9 cells:
                            // the 8 fixed ones plus the status, matching the 9 headers.
                            if (getState) result.Add(request.WorkingStateTitle);
                            break;
                        case DeviceType.Board_V:
                            // Board_V keeps the number, date, amount and car, 4 fixed cells before
                            // the optional branch and status cells.
                            result.Add("<a href='javascript:$DRADELIN.Requests.showRequestInfo(" + request.ItemID + ");'>" + HttpUtility.HtmlEncode(request.RequestStringNumber) + "</a>");
                            result.Add("" + request.CreationDate.ToString("dd.MM.yyyy HH:mm"));
                            if (stepsValues != null) {
                                result.Add(HttpUtility.HtmlEncode(stepsValues.GetStepsValue("client-summ")));
                                result.Add(HttpUtility.HtmlEncode(stepsValues.GetStepsValue("auto-marka-model")));
                            } else {
                                result.Add("---");
                                result.Add("---");
                            }
                            if (getFilial) result.Add(DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(request.FilialId) ? DRADELIN.Base.Filials.Config.FilialsBuffer[request.FilialId].Title : "");
                            if (getState) result.Add(request.WorkingStateTitle);
                            break;
                        case DeviceType.Phone_V:
                            // Phone_V keeps only the number link, so with both flags set the row
                            // is number, branch, status.
                            result.Add("<a href='javascript:$DRADELIN.Requests.showRequestInfo(" + request.ItemID + ");'>" + HttpUtility.HtmlEncode(request.RequestStringNumber) + "</a>");
                            if (getFilial) result.Add(DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(request.FilialId) ? DRADELIN.Base.Filials.Config.FilialsBuffer[request.FilialId].Title : "");
                            if (getState) result.Add(request.WorkingStateTitle);
                            break;
                        case DeviceType.Phone_H:
                            // Phone_H drops the date but keeps the amount and car, 3 fixed cells.
                            result.Add("<a href='javascript:$DRADELIN.Requests.showRequestInfo(" + request.ItemID + ");'>" + HttpUtility.HtmlEncode(request.RequestStringNumber) + "</a>");
                            if (stepsValues != null) {
                                result.Add(HttpUtility.HtmlEncode(stepsValues.GetStepsValue("client-summ")));
                                result.Add(HttpUtility.HtmlEncode(stepsValues.GetStepsValue("auto-marka-model")));
                            } else {
                                result.Add("---");
                                result.Add("---");
                            }
                            if (getFilial) result.Add(DRADELIN.Base.Filials.Config.FilialsBuffer.ContainsKey(request.FilialId) ? DRADELIN.Base.Filials.Config.FilialsBuffer[request.FilialId].Title : "");
                            if (getState) result.Add(request.WorkingStateTitle);
                            break;
                    }
                    break;
                case "current":
                    switch (dType) {
                        case DeviceType.Desktop:
                            // format decides only whether the number is a link or plain text. The
                            // other contract cells are not encoded, except those passed through
                            // FormatText.
                            result.Add(GetObjectLink(di, format));
                            // Desktop places the creation date under the Дата открытия header.
                            result.Add(di.CreationDate.ToString("dd.MM.yyyy"));
                            // During a ban period the due date and day count are replaced by the
                            // ban end date, in the same cell.
                            if (!di.IsBanPeriod) {
                                // Example: a contract due in 3 days shows its ClosedDate in
                                // dd.MM.yyyy, then "(3 ", the noun for 3 and a closing bracket.
                                // DaysToPayment() is called twice, once for the number and once
                                // for the noun.
                                result.Add("" + di.ClosedDate.ToString("dd.MM.yyyy") + " (" + di.DaysToPayment() + " " + CommonTools.GetDaysCountString(di.DaysToPayment(), false) + ")");
                            } else {
                                result.Add("штраф до " + di.BanPeriodDate.ToString("dd.MM.yyyy"));
                            }
                            result.Add(di.TarifTitle);
                            result.Add(CommonTools.FormatSumm(di.ContractSum));
                            // CollateralField2 fills the Машина column. A null value is turned
                            // into "" before FormatText.
                            result.Add(FormatText(di.CollateralField2 ?? "", format));
                            // StateString fills the Статус column.
                            result.Add(di.StateString);
                            break;
                        case DeviceType.Phone_V:
                            // Phone_V shows only the number and the due-date cell, matching its 2
                            // headers.
                            result.Add(GetObjectLink(di, format));
                            if (!di.IsBanPeriod) {
                                result.Add("" + di.ClosedDate.ToString("dd.MM.yyyy") + " (" + di.DaysToPayment() + " " + CommonTools.GetDaysCountString(di.DaysToPayment(), false) + ")");
                            } else {
                                result.Add("штраф до " + di.BanPeriodDate.ToString("dd.MM.yyyy"));
                            }
                            break;
                        case DeviceType.Phone_H:
                            // Phone_H adds the tariff and the sum, 4 cells.
                            result.Add(GetObjectLink(di, format));
                            if (!di.IsBanPeriod) {
                                result.Add("" + di.ClosedDate.ToString("dd.MM.yyyy") + " (" + di.DaysToPayment() + " " + CommonTools.GetDaysCountString(di.DaysToPayment(), false) + ")");
                            } else {
                                result.Add("штраф до " + di.BanPeriodDate.ToString("dd.MM.yyyy"));
                            }
                            result.Add(di.TarifTitle);
                            result.Add(CommonTools.FormatSumm(di.ContractSum));
                            break;
                        case DeviceType.Board_V:
                            // Board_V adds the status after the sum, 5 cells.
                            result.Add(GetObjectLink(di, format));
                            if (!di.IsBanPeriod) {
                                result.Add("" + di.ClosedDate.ToString("dd.MM.yyyy") + " (" + di.DaysToPayment() + " " + CommonTools.GetDaysCountString(di.DaysToPayment(), false) + ")");
                            } else {
                                result.Add("штраф до " + di.BanPeriodDate.ToString("dd.MM.yyyy"));
                            }
                            result.Add(di.TarifTitle);
                            result.Add(CommonTools.FormatSumm(di.ContractSum));
                            result.Add(di.StateString);
                            break;
                        case DeviceType.Board_H:
                            // Board_H is the Desktop layout without the car column, 6 cells.
                            result.Add(GetObjectLink(di, format));
                            result.Add(di.CreationDate.ToString("dd.MM.yyyy"));
                            if (!di.IsBanPeriod) {
                                result.Add("" + di.ClosedDate.ToString("dd.MM.yyyy") + " (" + di.DaysToPayment() + " " + CommonTools.GetDaysCountString(di.DaysToPayment(), false) + ")");
                            } else {
                                result.Add("штраф до " + di.BanPeriodDate.ToString("dd.MM.yyyy"));
                            }
                            result.Add(di.TarifTitle);
                            result.Add(CommonTools.FormatSumm(di.ContractSum));
                            result.Add(di.StateString);
                            break;
                    }
                    break;
                case "closed":
                    switch (dType) {
                        case DeviceType.Desktop:
                            result.Add(GetObjectLink(di, format));
                            // FamilyTitle fills the Тип column, which only the Desktop layout of
                            // this tab has.
                            result.Add(di.FamilyTitle);
                            result.Add(di.CreationDate.ToString("dd.MM.yyyy"));
                            // This tab shows the actual closing date, FactClosedDate, while the
                            // current tab shows ClosedDate with the days left.
                            result.Add(di.FactClosedDate.ToString("dd.MM.yyyy"));
                            // Only Zaim contracts show a tariff title. The other families fill the
                            // cell with "---" so the column stays in place.
                            result.Add(di.Family == DogovorFamily.Loan ? di.TarifTitle : "---");
                            result.Add(CommonTools.FormatSumm(di.ContractSum));
                            result.Add(FormatText(di.CollateralField2 ?? "", format));
                            result.Add(di.StateString);
                            break;
                        case DeviceType.Phone_V:
                            // Phone_V shows the number and the actual closing date, 2 cells.
                            result.Add(GetObjectLink(di, format));
                            result.Add(di.FactClosedDate.ToString("dd.MM.yyyy"));
                            break;
                        case DeviceType.Phone_H:
                            // Phone_H shows the number, closing date, tariff or placeholder, and
                            // sum, 4 cells.
                            result.Add(GetObjectLink(di, format));
                            result.Add(di.FactClosedDate.ToString("dd.MM.yyyy"));
                            result.Add(di.Family == DogovorFamily.Loan ? di.TarifTitle : "---");
                            result.Add(CommonTools.FormatSumm(di.ContractSum));
                            break;
                        case DeviceType.Board_V:
                            result.Add(GetObjectLink(di, format));
                            result.Add(di.FactClosedDate.ToString("dd.MM.yyyy"));
                            result.Add(di.Family == DogovorFamily.Loan ? di.TarifTitle : "---");
                            result.Add(CommonTools.FormatSumm(di.ContractSum));
                            result.Add(di.StateString);
                            break;
                        case DeviceType.Board_H:
                            result.Add(GetObjectLink(di, format));
                            result.Add(di.CreationDate.ToString("dd.MM.yyyy"));
                            result.Add(di.FactClosedDate.ToString("dd.MM.yyyy"));
                            result.Add(di.Family == DogovorFamily.Loan ? di.TarifTitle : "---");
                            result.Add(CommonTools.FormatSumm(di.ContractSum));
                            result.Add(di.StateString);
                            break;
                    }
                    break;
                case "kassa":
                    // Every device branch is empty both here and in GetColumns, so this tab yields
                    // zero cells against zero headers.
                    switch (dType) {
                        case DeviceType.Desktop:
                            break;
                        case DeviceType.Phone_V:
                            break;
                        case DeviceType.Phone_H:
                            break;
                        case DeviceType.Board_V:
                            break;
                        case DeviceType.Board_H:
                            break;
                    }
                    break;
                case "salon":
                    switch (dType) {
                        case DeviceType.Desktop:
                            // On Desktop a salon row has 6 cells: number, opening date, family,
                            // sum, pre-sale estimate and car.
                            result.Add(GetObjectLink(di, format));
                            result.Add(di.CreationDate.ToString("dd.MM.yyyy"));
                            result.Add(di.FamilyTitle);
                            result.Add(CommonTools.FormatSumm(di.ContractSum));
                            // PreSaleSumm fills the Оценка column.
                            result.Add(CommonTools.FormatSumm(di.CarSaleInfo.PreSaleSumm));
                            result.Add(FormatText(di.CollateralField2 ?? "", format));
                            break;
                        case DeviceType.Phone_V:
                            // Phone_V keeps only the number and the car.
                            result.Add(GetObjectLink(di, format));
                            result.Add(FormatText(di.CollateralField2 ?? "", format));
                            break;
                        case DeviceType.Phone_H:
                            result.Add(GetObjectLink(di, format));
                            result.Add(CommonTools.FormatSumm(di.ContractSum));
                            result.Add(CommonTools.FormatSumm(di.CarSaleInfo.PreSaleSumm));
                            result.Add(FormatText(di.CollateralField2 ?? "", format));
                            break;
                        case DeviceType.Board_V:
                            // Board_V drops the family column that Desktop and Board_H have.
                            result.Add(GetObjectLink(di, format));
                            result.Add(di.CreationDate.ToString("dd.MM.yyyy"));
                            result.Add(CommonTools.FormatSumm(di.ContractSum));
                            result.Add(CommonTools.FormatSumm(di.CarSaleInfo.PreSaleSumm));
                            result.Add(FormatText(di.CollateralField2 ?? "", format));
                            break;
                        case DeviceType.Board_H:
                            result.Add(GetObjectLink(di, format));
                            result.Add(di.CreationDate.ToString("dd.MM.yyyy"));
                            result.Add(di.FamilyTitle);
                            result.Add(CommonTools.FormatSumm(di.ContractSum));
                            result.Add(CommonTools.FormatSumm(di.CarSaleInfo.PreSaleSumm));
                            result.Add(FormatText(di.CollateralField2 ?? "", format));
                            break;
                    }
                    break;
                case "saled":
                    switch (dType) {
                        case DeviceType.Desktop:
                            // On Desktop a sold row has 9 cells, and it is the only layout of this
                            // tab with a status cell.
                            result.Add(GetObjectLink(di, format));
                            result.Add(di.CreationDate.ToString("dd.MM.yyyy"));
                            // SaledDate fills the Дата продажи column, which appears only in the
                            // Desktop and Board_H layouts.
                            result.Add(di.CarSaleInfo.SaledDate.ToString("dd.MM.yyyy"));
                            result.Add(di.FamilyTitle);
                            result.Add(CommonTools.FormatSumm(di.ContractSum));
                            // SaleSumm fills Сумма продажи and SaleIncomeSt fills Прибыль, both
                            // through FormatSumm.
                            result.Add(CommonTools.FormatSumm(di.CarSaleInfo.SaleSumm));
                            result.Add(CommonTools.FormatSumm(di.SaleIncomeSt));
                            result.Add(FormatText(di.CollateralField2 ?? "", format));
                            result.Add(di.StateString);
                            break;
                        case DeviceType.Phone_V:
                            // Phone_V keeps only the number and the car.
                            result.Add(GetObjectLink(di, format));
                            result.Add(FormatText(di.CollateralField2 ?? "", format));
                            break;
                        case DeviceType.Phone_H:
                            result.Add(GetObjectLink(di, format));
                            result.Add(CommonTools.FormatSumm(di.CarSaleInfo.SaleSumm));
                            result.Add(CommonTools.FormatSumm(di.SaleIncomeSt));
                            result.Add(FormatText(di.CollateralField2 ?? "", format));
                            break;
                        case DeviceType.Board_V:
                            result.Add(GetObjectLink(di, format));
                            result.Add(CommonTools.FormatSumm(di.ContractSum));
                            result.Add(CommonTools.FormatSumm(di.CarSaleInfo.SaleSumm));
                            result.Add(CommonTools.FormatSumm(di.SaleIncomeSt));
                            result.Add(FormatText(di.CollateralField2 ?? "", format));
                            break;
                        case DeviceType.Board_H:
                            result.Add(GetObjectLink(di, format));
                            // Board_H keeps the sale date but not the opening date, 6 cells.
                            result.Add(di.CarSaleInfo.SaledDate.ToString("dd.MM.yyyy"));
                            result.Add(CommonTools.FormatSumm(di.ContractSum));
                            result.Add(CommonTools.FormatSumm(di.CarSaleInfo.SaleSumm));
                            result.Add(CommonTools.FormatSumm(di.SaleIncomeSt));
                            result.Add(FormatText(di.CollateralField2 ?? "", format));
                            break;
                    }
                    break;
                case "archive":
                    // The archive tab yields no cells for any device, as the kassa tab does.
                    switch (dType) {
                        case DeviceType.Desktop:
                            break;
                        case DeviceType.Phone_V:
                            break;
                        case DeviceType.Phone_H:
                            break;
                        case DeviceType.Board_V:
                            break;
                        case DeviceType.Board_H:
                            break;
                    }
                    break;
                case "kassabook":
                    // "kassabook" has no title in GetTagTitle or family in GetTagFamily, so both
                    // return empty for it.
                    switch (dType) {
                        case DeviceType.Desktop:
                            // In format 0 the number cell is the Id padded to four digits. In
                            // format 1 it is a link that shows Number.
                            result.Add(GetObjectLink(paytask, format));
                            result.Add(paytask.AccountingDate.ToString("dd.MM.yyyy"));
                            result.Add(CommonTools.FormatSumm(paytask.Sum));
                            // DirectionTitle fills Направление, OwnerTitle fills Пользователь,
                            // SourceTypeTitle fills Тип and CategoryTitle fills Категория.
                            result.Add(paytask.DirectionTitle);
                            result.Add(paytask.OwnerTitle);
                            result.Add(paytask.SourceTypeTitle);
                            result.Add(paytask.CategoryTitle);
                            // The description fills the Основание column and is HTML-encoded only
                            // in format 1.
                            result.Add(FormatText(paytask.MoneyDescription, format));
                            break;
                        case DeviceType.Phone_V:
                            // Phone_V shows the number, date and sum, 3 cells.
                            result.Add(GetObjectLink(paytask, format));
                            result.Add(paytask.AccountingDate.ToString("dd.MM.yyyy"));
                            result.Add(CommonTools.FormatSumm(paytask.Sum));
                            break;
                        case DeviceType.Phone_H:
                            result.Add(GetObjectLink(paytask, format));
                            result.Add(paytask.AccountingDate.ToString("dd.MM.yyyy"));
                            result.Add(CommonTools.FormatSumm(paytask.Sum));
                            result.Add(paytask.DirectionTitle);
                            break;
                        case DeviceType.Board_V:
                            result.Add(GetObjectLink(paytask, format));
                            result.Add(paytask.AccountingDate.ToString("dd.MM.yyyy"));
                            result.Add(CommonTools.FormatSumm(paytask.Sum));
                            result.Add(paytask.DirectionTitle);
                            result.Add(paytask.CategoryTitle);
                            break;
                        case DeviceType.Board_H:
                            // Board_H drops the owner and source-type columns that Desktop has, 6
                            // cells.
                            result.Add(GetObjectLink(paytask, format));
                            result.Add(paytask.AccountingDate.ToString("dd.MM.yyyy"));
                            result.Add(CommonTools.FormatSumm(paytask.Sum));
                            result.Add(paytask.DirectionTitle);
                            result.Add(paytask.CategoryTitle);
                            result.Add(FormatText(paytask.MoneyDescription, format));
                            break;
                    }
                    break;
            }
            // A dType cast from an int outside 0 to 4 matches no device case, so the row is empty
            // for any tag.
            return result;
        }
        
        /// <summary>
        /// Header texts for a tab, device and flags. Any change here needs the same change to the
        /// cell order in GetValues.
        /// </summary>
        public static List<string> GetColumns(string tag, DeviceType dType, bool getState = true, bool getFilial = false)
        {
            // Headers are appended in the same order as the cells in GetValues. An unknown tag or
            // device gives an empty list.
            List<string> result = new List<string>();
            switch (tag) {
                case "requests":
                    switch (dType) {
                        // Desktop and Board_H share these 8 fixed request headers, just as they
                        // share the cells in GetValues.
                        case DeviceType.Desktop: case DeviceType.Board_H:
                            result.Add("Номер");
                            result.Add("Дата");
                            result.Add("Клиент");
                            result.Add("Телефон");
                            result.Add("Сумма");
                            result.Add("Машина");
                            // Результат heads the WorkingStateTitle cell and Датализация heads the
                            // RefuseState cell.
                            result.Add("Результат");
                            result.Add("Датализация");
                            // Филиал is always added before Статус, matching the order of the
                            // optional cells in GetValues. Example: Phone_V with both flags set
                            // gives Номер, Филиал, Статус.
                            if (getFilial) result.Add("Филиал");
                            if (getState) result.Add("Статус");
                            break;
                        case DeviceType.Board_V:
                            // Board_V has 4 fixed headers: number, date, sum and car.
                            result.Add("Номер");
                            result.Add("Дата");
                            result.Add("Сумма");
                            result.Add("Машина");
                            if (getFilial) result.Add("Филиал");
                            if (getState) result.Add("Статус");
                            break;
                        case DeviceType.Phone_V:
                            result.Add("Номер");
                            if (getFilial) result.Add("Филиал");
                            if (getState) result.Add("Статус");
                            break;
                        case DeviceType.Phone_H:
                            result.Add("Номер");
                            result.Add("Сумма");
                            result.Add("Машина");
                            if (getFilial) result.Add("Филиал");
                            if (getState) result.Add("Статус");
                            break;
                    }
                    break;
                // Current-contract headers number 7 on Desktop, and 2, 4, 5 and 6 on Phone_V,
                // Phone_H, Board_V and Board_H.
                case "current":
                    switch (dType) {
                        case DeviceType.Desktop:
                            result.Add("Номер");
                            result.Add("Дата открытия");
                            // Дата закрытия heads a cell that holds the due date with the days
                            // left, or the ban end date during a ban.
                            result.Add("Дата закрытия");
                            result.Add("Тариф");
                            result.Add("Сумма");
                            result.Add("Машина");
                            result.Add("Статус");
                            break;
                        case DeviceType.Phone_V:
                            result.Add("Номер");
                            result.Add("Дата закрытия");
                            break;
                        case DeviceType.Phone_H:
                            result.Add("Номер");
                            result.Add("Дата закрытия");
                            result.Add("Тариф");
                            result.Add("Сумма");
                            break;
                        case DeviceType.Board_V:
                            result.Add("Номер");
                            result.Add("Дата закрытия");
                            result.Add("Тариф");
                            result.Add("Сумма");
                            result.Add("Статус");
                            break;
                        case DeviceType.Board_H:
                            result.Add("Номер");
                            result.Add("Дата открытия");
                            result.Add("Дата закрытия");
                            result.Add("Тариф");
                            result.Add("Сумма");
                            result.Add("Статус");
                            break;
                    }
                    break;
                // Closed-contract headers number 8 on Desktop, and 2, 4, 5 and 6 on Phone_V,
                // Phone_H, Board_V and Board_H.
                case "closed":
                    switch (dType) {
                        case DeviceType.Desktop:
                            result.Add("Номер");
                            // Тип heads the family title cell.
                            result.Add("Тип");
                            result.Add("Дата открытия");
                            result.Add("Дата закрытия");
                            // Тариф heads a cell that holds "---" for every family other than
                            // Loan.
                            result.Add("Тариф");
                            result.Add("Сумма");
                            result.Add("Машина");
                            result.Add("Статус");
                            break;
                        case DeviceType.Phone_V:
                            result.Add("Номер");
                            result.Add("Дата закрытия");
                            break;
                        case DeviceType.Phone_H:
                            result.Add("Номер");
                            result.Add("Дата закрытия");
                            result.Add("Тариф");
                            result.Add("Сумма");
                            break;
                        case DeviceType.Board_V:
                            result.Add("Номер");
                            result.Add("Дата закрытия");
                            result.Add("Тариф");
                            result.Add("Сумма");
                            result.Add("Статус");
                            break;
                        case DeviceType.Board_H:
                            result.Add("Номер");
                            result.Add("Дата открытия");
                            result.Add("Дата закрытия");
                            result.Add("Тариф");
                            result.Add("Сумма");
                            result.Add("Статус");
                            break;
                    }
                    break;
                // No headers for any device, matching the empty kassa rows.
                case "kassa":
                    switch (dType) {
                        case DeviceType.Desktop:
                            break;
                        case DeviceType.Phone_V:
                            break;
                        case DeviceType.Phone_H:
                            break;
                        case DeviceType.Board_V:
                            break;
                        case DeviceType.Board_H:
                            break;
                    }
                    break;
                // Salon headers number 6, 2, 4, 5 and 6 for Desktop, Phone_V, Phone_H, Board_V and
                // Board_H.
                case "salon":
                    switch (dType) {
                        case DeviceType.Desktop:
                            result.Add("Номер");
                            result.Add("Дата открытия");
                            result.Add("Тип");
                            result.Add("Сумма");
                            // Оценка heads the pre-sale estimate, PreSaleSumm.
                            result.Add("Оценка");
                            result.Add("Машина");
                            break;
                        case DeviceType.Phone_V:
                            result.Add("Номер");
                            result.Add("Машина");
                            break;
                        case DeviceType.Phone_H:
                            result.Add("Номер");
                            result.Add("Сумма");
                            result.Add("Оценка");
                            result.Add("Машина");
                            break;
                        case DeviceType.Board_V:
                            result.Add("Номер");
                            result.Add("Дата открытия");
                            result.Add("Сумма");
                            result.Add("Оценка");
                            result.Add("Машина");
                            break;
                        case DeviceType.Board_H:
                            result.Add("Номер");
                            result.Add("Дата открытия");
                            result.Add("Тип");
                            result.Add("Сумма");
                            result.Add("Оценка");
                            result.Add("Машина");
                            break;
                    }
                    break;
                // Sold-contract headers number 9, 2, 4, 5 and 6 for Desktop, Phone_V, Phone_H,
                // Board_V and Board_H.
                case "saled":
                    switch (dType) {
                        case DeviceType.Desktop:
                            result.Add("Номер");
                            result.Add("Дата открытия");
                            result.Add("Дата продажи");
                            result.Add("Тип");
                            result.Add("Сумма");
                            result.Add("Сумма продажи");
                            // Прибыль heads the SaleIncomeSt cell.
                            result.Add("Прибыль");
                            result.Add("Машина");
                            result.Add("Статус");
                            break;
                        case DeviceType.Phone_V:
                            result.Add("Номер");
                            result.Add("Машина");
                            break;
                        case DeviceType.Phone_H:
                            result.Add("Номер");
                            result.Add("Сумма продажи");
                            result.Add("Прибыль");
                            result.Add("Машина");
                            break;
                        case DeviceType.Board_V:
                            result.Add("Номер");
                            result.Add("Сумма");
                            result.Add("Сумма продажи");
                            result.Add("Прибыль");
                            result.Add("Машина");
                            break;
                        case DeviceType.Board_H:
                            result.Add("Номер");
                            result.Add("Дата продажи");
                            result.Add("Сумма");
                            result.Add("Сумма продажи");
                            result.Add("Прибыль");
                            result.Add("Машина");
                            break;
                    }
                    break;
                // No headers for any device, matching the empty archive rows.
                case "archive":
                    switch (dType) {
                        case DeviceType.Desktop:
                            break;
                        case DeviceType.Phone_V:
                            break;
                        case DeviceType.Phone_H:
                            break;
                        case DeviceType.Board_V:
                            break;
                        case DeviceType.Board_H:
                            break;
                    }
                    break;
                // Cash-book headers number 8, 3, 4, 5 and 6 for Desktop, Phone_V, Phone_H, Board_V
                // and Board_H.
                case "kassabook":
                    switch (dType) {
                        case DeviceType.Desktop:
                            result.Add("Номер");
                            result.Add("Дата");
                            result.Add("Сумма");
                            result.Add("Направление");
                            // Пользователь heads OwnerTitle, and the Тип header that follows heads
                            // SourceTypeTitle.
                            result.Add("Пользователь");
                            result.Add("Тип");
                            result.Add("Категория");
                            // Основание heads the money description cell.
                            result.Add("Основание");
                            break;
                        case DeviceType.Phone_V:
                            result.Add("Номер");
                            result.Add("Дата");
                            result.Add("Сумма");
                            break;
                        case DeviceType.Phone_H:
                            result.Add("Номер");
                            result.Add("Дата");
                            result.Add("Сумма");
                            result.Add("Направление");
                            break;
                        case DeviceType.Board_V:
                            result.Add("Номер");
                            result.Add("Дата");
                            result.Add("Сумма");
                            result.Add("Направление");
                            result.Add("Категория");
                            break;
                        case DeviceType.Board_H:
                            result.Add("Номер");
                            result.Add("Дата");
                            result.Add("Сумма");
                            result.Add("Направление");
                            result.Add("Категория");
                            result.Add("Основание");
                            break;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Title of a list tab. Unknown tags, including "kassabook", give an empty string.
        /// </summary>
        public static string GetTagTitle(string tag)
        {
            // Tags match case-sensitively. A null tag matches no case and gives the empty string.
            string result = "";
            switch (tag) {
                case "current":
                    result = "Текущие";
                    break;
                case "closed":
                    result = "Закрытые";
                    break;
                case "kassa":
                    result = "Касса";
                    break;
                case "salon":
                    result = "В продаже";
                    break;
                case "saled":
                    result = "Продано";
                    break;
                case "archive":
                    result = "Архив";
                    break;
                case "requests":
                    result = "Заявки на займ";
                    break;
            }
            return result;
        }
        /// <summary>
        /// Section of the program a tab belongs to. "kassa" and unknown tags both give an empty
        /// string, so an empty result does not tell them apart.
        /// </summary>
        public static string GetTagFamily(string tag)
        {
            // Ломбард covers current, closed, archive and requests, and Салон covers salon and
            // saled.
            string result = "";
            switch (tag) {
                case "current":
                    result = "Ломбард";
                    break;
                case "closed":
                    result = "Ломбард";
                    break;
                case "kassa":
                    result = "";
                    break;
                case "salon":
                    result = "Салон";
                    break;
                case "saled":
                    result = "Салон";
                    break;
                case "archive":
                    result = "Ломбард";
                    break;
                case "requests":
                    result = "Ломбард";
                    break;
            }
            return result;
        }
    }
}
