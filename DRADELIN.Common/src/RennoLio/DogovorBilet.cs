/*
 * Calculates interest for a pawn-ticket style contract and exposes its stored properties, then
 * formats that contract's data into tab-separated credit-bureau report blocks.
 * CalculatePercentForBiletByDate_2 counts the days the contract is used and how many fall after
 * its closing date. It then prices three periods: in-term, the capped 30-day statutory period and
 * an optional period after it. The static builders produce ordered field dictionaries: headers,
 * addresses, payment totals and the next-payment section. BuildNbkiFileContent then joins these
 * into one line per record, so the order in which fields are added decides the column order in the
 * file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Web;
using System.Web.UI.WebControls;
using OBBELOR.Libs;
using DRADELIN.Base;
using DRADELIN.Base.Dogovors;
using static DRADELIN.Base.Config;
using DRADELIN.Base.Observers;
using DRADELIN.Base.Companies;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.PaymentCategories;
using DRADELIN.Common;
using DRADELIN.Finmonitoring;
using XML = System.Xml;

using LANBEREX.Fields;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.Users;
using DRADELIN.Base.Security;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Classes;
using DRADELIN.ARP.InterOp;
using DRADELIN.Base.Operations;
using DRADELIN.Common.Operations;
using DRADELIN.Base.Money;
using DRADELIN.Base.Payments;
using RennoLio;
using Newtonsoft.Json;
using static RennoLio.Dogovor;
using DRADELIN.Common.Contracts.NbkiExport2;

namespace RennoLio
{
    //ДОГОВОР БИЛЕТ
    public partial class Dogovor
    {
        public partial class DogovorInfo : BaseDogovor
        {
            /// <summary>
            /// Расчет процентов по договору БИЛЕТ с учетом ПРОЛОНГАЦИИ
            /// </summary>
            /// <param name="endDate">Дата по которую производим расчет</param>
            /// <param name="extend">Инфомация о пролонгации</param>
            /// <param name="closedDate">Дата погашения договора, включая все пролонгации к договору</param>
            /// <param name="countUsingDays">Общее кол-вкл дней договора</param>
            /// <param name="countDaysInOverdue">Кол-во дней договора в просрочке</param>
            /// <param name="inPeriodPercentSum">Сумма %%, начисленная за договорной период</param>
            /// <param name="inPeriodPercentLegalSum">Сумма %%, начисленная за период ФЗ353</param>
            public void CalculatePercentForBiletByDate_2(bool calcWithKop, bool calcThirdPercentPeriod, DateTime endDate, ProlongationInfo extend,
                out DateTime closedDate, out int countUsingDays, out int countDaysInOverdue,
                out double inPeriodPercentSum, out double inPeriodPercentLegalSum, out double inPeriodPercentAfterLegalSum)
            {
                // Time of day is dropped so that endDate compares cleanly with the midnight day
                // counter in the loop below.
                endDate = endDate.Date;

                inPeriodPercentSum = 0;
                inPeriodPercentLegalSum = 0;
                inPeriodPercentAfterLegalSum = 0;

                countUsingDays = 0;
                countDaysInOverdue = 0;

                // Per-day percentage of the contract sum used for overdue days beyond the first
                // 30. Zero or less means those days fall back to the statutory daily rate.
                var thirdPercent = this.AfterLegalPeriodPercent;

                //расчетная дата с которой берем договор
                DateTime startDate = this.CreationDate.Date;

                //для ProlongationInfo.ProlongationToDate подразумевается, что пользователь учел: пользовательский_признак_OneDayPlus + кол-во_пользовательских_дней_пролонгации_договора
                if (extend != null)
                {
                    // A prolongation restarts counting from its own start date, and its end date
                    // is taken as given, with no tariff-period adjustments.
                    startDate = extend.ProngationDate.Date; // отсчет пролонгированного ДЗ ))
                    closedDate = extend.ProlongationToDate;
                }
                else
                {
                    // Without a prolongation the closing date is creation plus the tariff period
                    // count in days, minus one day when the strict-period flag is "1" and plus one
                    // when OneDayPlus is set.
                    closedDate = this.CreationDate.AddDays(this.Tarif.CountPeriods);
                    if (this.UseStrongZaymPeriod == "1")
                        closedDate = closedDate.AddDays(-1);
                    if (this.OneDayPlusToPaymentDate)
                        closedDate = closedDate.AddDays(1);
                }
                //пользовательский признак OneDayPlus
                if (OneDayPlusToPaymentDate)
                    startDate = startDate.AddDays(1);

                // maxDate bounds the loop, but days are counted only up to endDate. The result
                // covers days up to the earlier of endDate and the actual closing date.
                var maxDate = endDate;

                // A recorded actual closing date stops counting, except for contracts in the two
                // listed states, which keep counting up to endDate.
                if (this.FactClosedDate > DateTime2.MinSystemDate && this.State != DogovorState.OpenedForInversionPlease && this.State != DogovorState.Returned)
                    maxDate = this.FactClosedDate;

                // Example: no prolongation, period 30, both flags off, endDate = creation + 40.
                // Days creation..creation+40 give 41 used days. Days creation+31..creation+40 are
                // after closedDate, giving 10 overdue days and 31 in-term days.
                while (startDate <= maxDate)
                {
                    if (startDate <= endDate)
                    {
                        // Every counted day is a used day. Overdue days are the subset after
                        // closedDate, so the in-term count is their difference.
                        countUsingDays += 1;

                        //если страховое событие позже расчетной даты, то кол-во дней просроченных не увеличиваем
                        if (startDate > closedDate)
                            countDaysInOverdue += 1;
                    }
                    startDate = startDate.AddDays(1);
                }

                // This check runs after the day counting, so the out values are already assigned
                // when the exception is thrown.
                if (this.Tarif.NotRoundFloatDogovorDaylyPay <= 0)
                    throw new Exception("для договора не указана ставка в день: id:" + this.ID + ", number: " + this.StringNumber);

                int countInPeriodDays = countUsingDays - countDaysInOverdue;

                // With calcWithKop the sums keep two decimal places; otherwise they round to whole
                // units. Math.Round rounds midpoints to even by default.
                int roudigDigit = calcWithKop ? 2 : 0;

                // Example: 31 in-term days at a daily rate of 100 gives 3100.
                inPeriodPercentSum = Math.Round(countInPeriodDays * this.Tarif.NotRoundFloatDogovorDaylyPay, roudigDigit);

                // Only the first 30 overdue days are charged at the statutory daily rate. Days
                // beyond 30 go to the third sum, and only when calcThirdPercentPeriod is true.
                // Otherwise they are not charged at all.
                if (countDaysInOverdue > 30)
                {
                    inPeriodPercentLegalSum = Math.Round(30 * this.Tarif.NotRoundFloatDogovorLegalPeriodDaylyPay, roudigDigit);

                    if (calcThirdPercentPeriod)
                    {
                        if (thirdPercent > 0)
                        {
                            // Example: 45 overdue days, contract sum 10000, thirdPercent 1 gives
                            // (45 - 30) * 10000 * 1 / 100 = 1500.
                            inPeriodPercentAfterLegalSum = Math.Round((countDaysInOverdue - 30) * this.Tarif.DogovorSumm * thirdPercent / 100, roudigDigit);
                        }
                        else
                        {
                            inPeriodPercentAfterLegalSum = Math.Round((countDaysInOverdue - 30) * this.Tarif.NotRoundFloatDogovorLegalPeriodDaylyPay, roudigDigit);
                        }
                    }
                }
                else
                {
                    // Up to 30 overdue days, including zero, are all charged at the statutory
                    // rate, and the third sum stays 0.
                    inPeriodPercentLegalSum = Math.Round(countDaysInOverdue * this.Tarif.NotRoundFloatDogovorLegalPeriodDaylyPay, roudigDigit);
                }
            }

            public DRADELIN.Base.Observers.ObserverLocationUsingTerritory OutOfUsingTerritory
            {
                // Stored as a long property and cast back to the enum, so the setter and getter
                // must agree on the enum's numeric values.
                get { return (DRADELIN.Base.Observers.ObserverLocationUsingTerritory)this.GetLongPropertyValue("OutOfUsingTerritory"); }
                set { this.SetProperty("OutOfUsingTerritory", (long)value); }
            }

            /// <summary>
            /// True only when the product has the one-year limit enabled and strictly more than 365
            /// days lie between the opened date and endContractDate. Exactly 365 days gives false.
            /// The transaction is passed through to the opened-date lookup.
            /// </summary>
            public bool IsMaxPeriodOneYear(DateTime endContractDate, System.Data.IDbTransaction transaction)
            {
                bool oneYear = false;
                // дата окончания договора - дата открытия > 365
                if (this.MaxPeriodOneYear)
                {
                    if ((endContractDate - this.GetOpenedDate(transaction)).TotalDays > 365)
                    {
                        oneYear = true;
                    }
                }
                return oneYear;
            }

            public bool MaxPeriodOneYear
            {
                get
                {
                    // для каких продуктов это делается
                    bool ret = false;
                    // Only the two ticket product families read their config flag, each from its
                    // own section, and the flag counts only when it equals "1". The listed
                    // collateral types and any unlisted type return false.
                    switch (this.ContractTypeName)
                    {
                        case "bilet":
                        case "bilet_pts":
                            ret = Config.Bilet.Bilet_MaxPeriodOneYear == "1";
                            break;
                        case "bilet2":
                        case "bilet2_pts":
                            ret = Config.Bilet2.Bilet_MaxPeriodOneYear == "1";
                            break;
                        case "dkpo":
                        case "dkpo_pts":
                        case "zalog":
                        case "zalog_pts":
                            break;
                    }
                    return ret;
                }
            }



            /// <summary>
            /// This property and the ones below are thin wrappers that read and write named decimal
            /// or date properties on the contract. They hold no logic of their own.
            /// </summary>
            public decimal TotalSumByGraphSt
            {
                get
                {
                    return GetDecimalPropertyValue("TotalSumByGraphSt");
                }
                set
                {
                    this.SetProperty("TotalSumByGraphSt", value);
                }
            }

            public decimal BaseSumByGraphSt
            {
                get
                {
                    return GetDecimalPropertyValue("BaseSumByGraphSt");
                }
                set
                {
                    this.SetProperty("BaseSumByGraphSt", value);
                }
            }

            public decimal PercentSumByGraphSt
            {
                get
                {
                    return GetDecimalPropertyValue("PercentSumByGraphSt");
                }
                set
                {
                    this.SetProperty("PercentSumByGraphSt", value);
                }
            }

            public decimal ContractCurrentPaymentSt
            {
                get
                {
                    return GetDecimalPropertyValue("ContractCurrentPaymentSt");
                }
                set
                {
                    this.SetProperty("ContractCurrentPaymentSt", value);
                }
            }

            public decimal BaseSumReserved
            {
                get
                {
                    return GetDecimalPropertyValue("BaseSumReserved");
                }
                set
                {
                    this.SetProperty("BaseSumReserved", value);
                }
            }

            public decimal SplitPercent
            {
                get
                {
                    return GetDecimalPropertyValue("SplitPercent");
                }
                set
                {
                    this.SetProperty("SplitPercent", value);
                }
            }

            public DateTime HistoryGetDate
            {
                get
                {
                    return this.GetDateTimePropertyValue("HistoryGetDate");
                }
                set
                {
                    this.SetProperty("HistoryGetDate", value);
                }
            }

            /// <summary>
            /// Формирует содержимое файла БКИ для загрузки
            /// </summary>
            /// <returns></returns>
            public static string BuildNbkiFileContent(Dictionary<string, KeyValuePair<string, Dictionary<string, string>>> values, out string checkedContent, bool isRutdfVersion = false)
            {
                // Two outputs are built: the tab-separated file body is returned, and
                // checkedContent gets a readable listing of field names and values.
                checkedContent = "";

                string content = "";
                // Each outer entry becomes one line: its record tag, then the inner dictionary's
                // values joined by tabs in enumeration order. The inner keys serve only as labels
                // in checkedContent.
                foreach (var dataType in values)
                {
                    // A DELETE record is written as the bare tag with no field values, even when
                    // its dictionary holds some.
                    if (dataType.Value.Key == "DELETE")
                    {
                        content += dataType.Value.Key;
                    }
                    else
                    {
                        content += dataType.Value.Key + "\t" + string.Join("\t", dataType.Value.Value.Values);
                    }

                    // Every line ends with a newline except the trailer, whose tag is "TRAILER" in
                    // the newer format and "TRLR" otherwise, so the file has no trailing newline
                    // after it. A trailer that is not the last entry would be joined to the
                    // following record.
                    if (isRutdfVersion)
                    {
                        if (dataType.Value.Key != "TRAILER")
                        {
                            content += Environment.NewLine;
                        }
                    }
                    else
                    {
                        if (dataType.Value.Key != "TRLR")
                        {
                            content += Environment.NewLine;
                        }
                    }
                }

                foreach (var dataType in values)
                {
                    // Each block is listed as its outer key with the record tag in brackets,
                    // followed by one indented "label: value" line per field.
                    checkedContent += dataType.Key + " (" + dataType.Value.Key + ")" + Environment.NewLine;

                    foreach (var itemValue in dataType.Value.Value)
                    {
                        checkedContent += "\t" + itemValue.Key + ": " + itemValue.Value + Environment.NewLine;
                    }
                }

                return content;
            }

            protected string RenderBlockIndex(int index)
            {
                // Pads single-digit indexes to two characters: 5 becomes "05", while 12 or 123
                // pass through unchanged.
                string ri = index.ToString();
                if (ri.Length == 1)
                    ri = "0" + ri;

                return ri;
            }

            protected static string ToNbkiSum(double sum, bool requiredTwoCharacters = false)
            {
                string sSum = "";

                // Rounding to two places comes first, so the fractional test below sees only
                // kopeck-level remainders.
                sum = Math.Round(sum, 2);
                // Amounts with a fraction, or all amounts when requiredTwoCharacters is set, go
                // through CommonTools.AppendKopToSumSring with a comma separator. Whole amounts
                // are written bare, for example 1500 becomes "1500".
                if ((sum - (long)sum) > 0 || requiredTwoCharacters)
                {
                    // ToString follows the current culture, and any dot separator is replaced with
                    // a comma so the file always uses commas.
                    sSum = CommonTools.AppendKopToSumSring(sum.ToString().Replace(".", ","), ",");
                }
                else
                {
                    sSum = sum.ToString().Replace(".", ",");
                }

                return sSum;
            }

            protected static string ToNbkiSum(decimal sum, bool requiredTwoCharacters = false)
            {
                // Decimals are converted to double and handled by the double overload, so they
                // follow the same rounding and comma rules.
                return ToNbkiSum(Convert.ToDouble(sum), requiredTwoCharacters);
            }

            public static Dictionary<string, string> GenerateNBKIHeader(Company company, DateTime reportTime)
            {
                string reportedDateSimple = "yyyyMMdd";
                string loginName = company.Nbki_SendDataLogin;
                string passwordName = company.Nbki_SendDataPassword;
                string memberName = company.Nbki_MemberName;

                // Entries are written to the file in this insertion order, so adding, removing or
                // reordering them shifts the columns of the header record.
                return new Dictionary<string, string>()
                {
                    {"Версия (Version)","8.0r"},
                    {"Дата опубликования версии (Version Date)","20210419"},
                    {"Имя пользователя (Member Code)",loginName},
                    {"Идентификация цикла (Cycle Identification)","R"},
                    {"Дата составления отчёта (Reported Date)",reportTime.ToString(reportedDateSimple)},
                    {"Пароль (Authorization Code)",passwordName},
                    {"Данные участника (Member data)",memberName}
                };
            }

            // RUTDF6.0
            public static Dictionary<string, string> GenerateNBKIHeader2(Company company, DateTime dateReport)
            {
                // Header for the newer format. The registration number joins the sending login
                // with the report timestamp, so each second of reportTime gives a distinct number.
                Dictionary<string, string> dic = new Dictionary<string, string>
                {
                    {"ИНН источника", company.INN},
                    {"ОГРН источника", company.OGRN},
                    {"Регистрационный номер документа", company.Nbki_SendDataLogin + "_" + dateReport.ToString("yyyyMMdd_HHmmss")},
                    {"Регистрационная дата документа (указанная в имени файла)", dateReport.ToShortDateString()},
                    {"Поле не используется", ""},
                    {"Имя пользователя для передачи данных", company.Nbki_SendDataLogin},
                    {"Пароль, предоставленный НБКИ", company.Nbki_SendDataPassword},
                    {"Версия формата", "RUTDF6.0"},
                    {"Исходящий регистрационный номер документа, не принятого ранее", ""}
                };

                // The formation date uses the current clock, not dateReport, and the config
                // default date format. The registration date above uses the culture's short date
                // format instead.
                dic.Add("Дата формирования документа, содержащего кредитную информацию", DateTime.Now.Date.ToString(DRADELIN.Base.Config.DefaultDateFormat));
                dic.Add("Входящий регистрационный номер документа, указанный в извещении от НБКИ о непринятии кредитной информации - если передаются данные, отвергнутые ранее по причине непрохождения форматно-логического контроля (не обязательный)", "");
                dic.Add("Дата документа, указанная в извещении от НБКИ о непринятии кредитной информации - если передаются данные, отвергнутые ранее по причине непрохождения форматно-логического контроля", "");

                return dic;
            }

            /// <summary>
            /// Appends the address fields in fixed order; the trailing numbers are column positions
            /// 13 to 27. Dictionary.Add throws on a duplicate key, so each block can take only one
            /// address.
            /// </summary>
            protected void BuildNBKIAddress(Dictionary<string, string> block, string addressType, Address address)
            {
                block.Add("Тип адреса (Address Type)", addressType); //13
                block.Add("Почтовый индекс (Postal Code)", address.postal_code); //14
                block.Add("Страна (Country)", "RU"); //15
                block.Add("Регион (Region)", address.RegionId); //16
                block.Add("Поле не используется.", ""); //17
                block.Add("Район (District)", ""); //18
                // Location is the full city name plus, when present, the settlement combined with
                // its full type name after a comma.
                string fullAddress = address.CityWithTypeFull;
                if (!string.IsNullOrEmpty(address.settlement))
                {
                    fullAddress += ", " + DRADELIN.Base.Common.Utils.String.ChooseUtils.CombineValues(address.settlement, address.settlement_type_full);
                }
                block.Add("Местоположение (Location)", fullAddress); //19
                block.Add("Тип улицы (Street Type)", ""); //20
                // An empty street is written as "Неизвестно" rather than left blank.
                block.Add("Улица (Street)", string.IsNullOrEmpty(address.Street) ? "Неизвестно" : address.Street); //21
                block.Add("Номер дома (House Number)", address.house); //22
                block.Add("Корпус (Block)", address.block); //23
                block.Add("Строение (Building)", ""); //24
                // A null apartment becomes an empty string before spaces are stripped, so the
                // Replace call does not fail on missing data.
                string flat = address.flat;
                if (string.IsNullOrEmpty(flat))
                    flat = "";

                flat = flat.Replace(" ", "");
                block.Add("Квартира (Apartment)", flat); //25
                block.Add("Статус (Status)", ""); //26
                block.Add("Дата прописки/ регистрации (Since)", ""); //27
            }

            /// <summary>
            /// Adds up the payments of the given operations into the bureau payment model. The sums
            /// are added to whatever values the model already holds, so calling it twice on the
            /// same model counts payments twice.
            /// </summary>
            protected void SetValuesForPaymentOperation(BaseDogovor contract, Operation primaryOperation, ModelNbki2ContractPayment nbkiOperation, List<Operation> paymentOperations)
            {
                foreach (var operation in paymentOperations)
                {
                    var payments = operation.GetPayments(null);

                    foreach (var payment in payments)
                    {
                        // Principal payments are added whatever their direction. Interest and
                        // other categories are netted, inbound minus outbound.
                        if (payment.CategoryId == PaysStandartCategories.DogovorBaseSummPay) //основной долг
                        {
                            nbkiOperation.SumOfLastPaymentMainDebt += (decimal)payment.Sum;
                        }
                        else if (payment.CategoryId == PaysStandartCategories.DogovorPercentPay) // проценты
                        {
                            if (payment.Direction == MoneyDirection.In)
                                nbkiOperation.SumOfLastPaymentPercent += (decimal)payment.Sum;
                            else if (payment.Direction == MoneyDirection.Out)
                                nbkiOperation.SumOfLastPaymentPercent -= (decimal)payment.Sum;
                        }
                        else if (payment.CategoryId != DRADELIN.Base.PaymentCategories.Config.PaysCategoryClientsDeposit) // остальное
                        {
                            if (payment.Direction == MoneyDirection.In)
                                nbkiOperation.SumOfLastPaymentOther += (decimal)payment.Sum;
                            else if (payment.Direction == MoneyDirection.Out)
                                nbkiOperation.SumOfLastPaymentOther -= (decimal)payment.Sum;
                        }
                    }
                }

                // The total is set before the negative check, so it is already written to the
                // model when the exception is thrown.
                nbkiOperation.SumOfLastPayment = nbkiOperation.SumOfLastPaymentMainDebt + nbkiOperation.SumOfLastPaymentPercent + nbkiOperation.SumOfLastPaymentOther;

                // Any negative component, for example when refunds of interest exceed interest
                // received, stops the export. The contract number and operation id appear in the
                // message.
                if (nbkiOperation.SumOfLastPaymentMainDebt < 0 || nbkiOperation.SumOfLastPaymentPercent < 0 || nbkiOperation.SumOfLastPaymentOther < 0)
                {
                    throw new Exception("для секции платежей НБКИ получены отрицательные значения: " + contract.StringNumber + ", OPERID:" + primaryOperation.Id);
                }
            }

            protected void GeneratePAYMTCONDITIONSecionForNbki2(ModelNbki2ContractPayment section, PaymentGraphItem nextPayment, PaymentGraphItem lastPayment)
            {
                // With a next scheduled payment, principal and interest share that payment's date
                // and the frequency is reported as monthly. The interest-free dates get the
                // minimum system date, and interest runs until the last scheduled payment, or the
                // minimum date when there is none.
                if (nextPayment != null)
                {
                    section.SumNextPaymentOnThePrincipalDebt = nextPayment.BaseSumm;
                    section.DateNextPaymentOnThePrincipalDebt = nextPayment.PaymentDate;
                    section.SumNextPaymentOnThePercent = nextPayment.PercentSumm;
                    section.DateNextPaymentOnThePercent = nextPayment.PaymentDate;
                    section.PaymentFrequencyCode = (int)PaymentFrequencies.Ежемесячно;
                    section.SumMinPaymentOnCreditCard = 0;
                    section.StartDateOfTheInterestFreePeriod = DateTime2.MinSystemDate;
                    section.EndDateOfTheInterestFreePeriod = DateTime2.MinSystemDate;
                    section.InterestExpirationDate = (lastPayment != null ? lastPayment.PaymentDate : DateTime2.MinSystemDate);
                }
                else
                {
                    // Without a next payment, only the amounts and frequency are cleared. The date
                    // fields keep whatever values the section already had.
                    section.SumNextPaymentOnThePrincipalDebt = 0;
                    section.SumNextPaymentOnThePercent = 0;
                    section.PaymentFrequencyCode = null;
                }
            }
        }
    }
}
