/*
 * Builds the tag dictionary that fills a contract-opening document template. It also returns the
 * context object produced by the payment-graph step. GetTagsForDogOpen wraps the contract item in
 * a DogovorInfo and reads every value from that wrapper: dates, parties, collateral, sums, tariff
 * rates, custom percents and vehicle-ownership wording. Part of the work is handed to other static
 * helpers of the partial Print class, each receiving the same dictionary; the rest is added
 * inline, usually as a number plus its in-words, upper-case or kopeck variants. Many tags are
 * added in both branches of a condition, with empty strings where the case does not apply. Because
 * Dictionary.Add throws on a repeated key, each key added inline must differ from every key the
 * helpers add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Tortalor.Aquilon2.Core;

using DRADELIN.Common;
using DRADELIN.Common.Tarifs;
using DRADELIN.Base.Dogovors;
using static RennoLio.Dogovor;
using static DRADELIN.Base.Auto.CarTypes;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Collaterals.Vehicle;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Users;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Requests;
using static DRADELIN.Base.Actions;
using DRADELIN.Common.Helpers;
using DRADELIN.Base.FinTech;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Print;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Classes.Documents;
using DRADELIN.Base.AddServices;

// Выбор параметров для печати документа
public partial class Print
{
    //Получить тэги открытия договора
    public static Dictionary<string, string> GetTagsForDogOpen(Item dog, Item dogUser, DateTime operationDate, Item operationUser,  out object contextResult, bool setFilialCurrentData = false, bool printChangesInGraph = false)
    {
        // All later values come from this wrapper; the raw item is not read again, and the stored
        // DATE property below is reached through dogData.DBItem.
        DogovorInfo dogData = new DogovorInfo(dog);

        string serialNumber = dogData.StringNumber;

        Dictionary<string, string> tags = new Dictionary<string, string>();

        //дата формирования документа
        AddTagForCurrentDate(tags);
        AddTagsForOperationDate(tags, operationDate);

        // For ProlongationType "1" the primary date tags use the stored DATE property when it is
        // later than MinSystemDate. In every other case, including an unset DATE, they fall back
        // to CreationDate. All three branches call AddTagDate with an empty suffix, so exactly one
        // primary date is chosen.
        if (dogData.ProlongationType == "1")
        {
            if ((dogData.DBItem.Properties[DogovorFields.DATE] as Tortalor.Aquilon2.Core.DateTimeProperty).TypedValue != OBBELOR.Libs.DateTime2.MinSystemDate)
            {
                //Дата первого открытия договора
                AddTagDate(tags, (dogData.DBItem.Properties[DogovorFields.DATE] as Tortalor.Aquilon2.Core.DateTimeProperty).TypedValue, "");
            }
            else
            {
                //Дата создания договора
                AddTagDate(tags, dogData.CreationDate, "");
            }
        }
        else
        {
            //Дата создания договора
            AddTagDate(tags, dogData.CreationDate, "");
        }
        AddTagDogovorNumber(tags, dogData);

        //Для договоров нужно печатать технологические тэги для выбора "общий клиент или созаемщик"
        AddTagForFizLico(tags, dogData, dogData.Client, dogData.CompanySignInfo, null, "");

        // A separate creditor client is loaded by ID only when ContractCreditorId is positive, and
        // its person tags carry the "-credit" suffix. With no creditor, no call is made.
        if (dogData.ContractCreditorId > 0)
        {
            AddTagForFizLico(tags, dogData, (new ClientItemsFactory()).GetById(dogData.ContractCreditorId), dogData.CompanySignInfo, null, "-credit");
        }

        //Добавление тегов для контактных персон, если есть
        AddTagsForContactsPersons(tags, dogData, dogData.Client);

        // The "88" suffix marks property-owner tags. When no owner is recorded the borrower fills
        // them, so the call is made in both cases.
        if (dogData.PropertyOwner != null)
        {
            AddTagForFizLico(tags, dogData, dogData.PropertyOwner, dogData.CompanySignInfo, null, "88");
        }
        else
        {
            AddTagForFizLico(tags, dogData, dogData.Client, dogData.CompanySignInfo, null, "88");
        }

        //Добавление информации об обеспечении
        var collateral = AddTagForCollateral(tags, dogData, "");

        //Добавление тегов для графика платежей
        contextResult = AddTagsForPaymentGraph(tags, dogData, collateral, printChangesInGraph);

        //Лизинг
        AddTagsForLeasing(tags, dogData, collateral);

        //Поручитель
        AddTagsForGuarantors(tags, dogData);

        // The false argument and setFilialCurrentData go straight to AddTagsCompany; this method
        // does not otherwise use setFilialCurrentData.
        AddTagsCompany(tags, dogData, dogUser, false, setFilialCurrentData);

        //Теги для доверенности
        AddTagsForAttorney(tags, dogData);
        
        //Процент для продажи
        tags.Add("splitPercentValue", PrintedSumm(dogData.SplitPercent));

        // SplitPercent is spelled out through the morphology converter and trimmed; the Upper
        // variant below is the same text upper-cased.
        tags.Add("splitPercentValueWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(dogData.SplitPercent, true).Trim());
        tags.Add("splitPercentValueWrittingUpper", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(dogData.SplitPercent, true).Trim().ToUpper());

        //Атрибуты договоров
        AddTagsForContractAttributes(tags, dogData);

        //Теги для таблиц действий
        AddTagActionsTable(tags, dogData);

        //Теги для пользователя
        if (operationUser != null)
        {
            // User tags get the "09" suffix. With a null operationUser, neither these tags nor
            // oUserShortFio are added at all.
            AddTagsForUser(tags, "09", operationUser, dogData.CompanyId);

            string fio = operationUser.GetFio().Result;
            // Double spaces are removed, then the name is split on single spaces with empty pieces
            // dropped.
            var fioBits = fio.Replace("  ", "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // Only a three-part name is shortened: "Surname Name Patronymic" becomes "Surname N.
            // P.". Any other part count yields an empty string.
            if (fioBits.Length == 3)
            {
                tags.Add("oUserShortFio", fioBits[0] + " " + fioBits[1][0] + ". " + fioBits[2][0] + ".");
            }
            else
            {
                tags.Add("oUserShortFio", "");
            }
        }

        //Если договор продажи - нужно добавить продажную стоимость, должно быть в настройках организации
        if (dogData.CarSaleInfo != null)
        {
            // Sale sums are printed as digits and in words only when CarSaleInfo is present;
            // otherwise all four keys are added with empty values.
            tags.Add("preSaleSum", PrintedSumm(dogData.CarSaleInfo.PreSaleSumm));
            tags.Add("preSaleSumWritting", PrintedLetterSum(dogData.CarSaleInfo.PreSaleSumm));
            tags.Add("minSaleSumm", PrintedSumm(dogData.CarSaleInfo.MinSaleSumm));
            tags.Add("minSaleSummWritting", PrintedLetterSum(dogData.CarSaleInfo.MinSaleSumm));
        }
        else
        {
            tags.Add("preSaleSum", "");
            tags.Add("preSaleSumWritting", "");
            tags.Add("minSaleSumm", "");
            tags.Add("minSaleSummWritting", "");
        }

        // A closing date at or below MinSystemDate counts as not set and prints as an empty
        // string.
        if (dogData.FactClosedDate > OBBELOR.Libs.DateTime2.MinSystemDate)
        {
            tags.Add("factClosedDate", dogData.FactClosedDate.ToString("dd.MM.yyyy"));
        }
        else
        {
            tags.Add("factClosedDate", "");
        }

        // ContractSum is emitted plain, with kopecks, in the Ex kopeck form and in two in-words
        // forms.
        tags.Add("price", PrintedSumm(dogData.ContractSum));
        tags.Add("kop_price", PrintedSummWithKop(dogData.ContractSum));
        tags.Add("kop_priceEx", PrintedSummWithKopEx(dogData.ContractSum));

        tags.Add("priceWriting", PrintedLetterSum(dogData.ContractSum));
        tags.Add("kop_priceWriting", PrintedLetterSummWithKop(dogData.ContractSum));

        //Теги в сумму договора, с ДУ и без
        decimal sumOfAddService = dogData.OpenedServicesList != null ? dogData.OpenedServicesList.Sum(x => x.Summ) : 0;
        // The opened add-on services are summed, and a null list counts as 0.
        tags.Add("addServicesSumX", PrintedSumm(sumOfAddService));
        tags.Add("addServicesSumXWriting", PrintedLetterSummWithKop(sumOfAddService));
        // The service total is cast to long before subtracting, which drops its fraction. For
        // example, ContractSum 100000 with services totalling 1500.75 gives 100000 - 1500 = 98500.
        long priceWithotAddService = dogData.ContractSum - (long)(sumOfAddService);
        tags.Add("priceWithotAddServices", PrintedSumm(priceWithotAddService));
        tags.Add("kop_priceWithotAddServices", PrintedSummWithKop(priceWithotAddService));
        tags.Add("kop_priceWithotAddServicesEx", PrintedSummWithKopEx(priceWithotAddService));
        tags.Add("priceWithotAddServicesWriting", PrintedLetterSum(priceWithotAddService));
        tags.Add("kop_priceWithotAddServicesWriting", PrintedLetterSummWithKop(priceWithotAddService));

        // AddTagsForSum receives a base tag name and builds its own variants from it.
        AddTagsForSum(tags, "additionalComissionSum", dogData.AdditionalComissionSum);
        // Extracts the 5% part contained in a gross amount, rounded to two places: 2100 * 5 / 105
        // = 100, since 2100 is 2000 plus 5%.
        AddTagsForSum(tags, "additionalComissionSum5Percent", Math.Round(dogData.AdditionalComissionSum * 5 / 105, 2));

        //если договор создавался при поступлении заявки, тогда в тэги вносим
        //дополнительный таг linkedRequestNumber
        var linkedRequest = (new RequestItemsFactory()).GetLinkedRequest(dogData.ID, null);

        // The lookup only decides whether a linked request exists. The printed ID comes from
        // dogData.RequestId, and "0" means no linked request was found.
        if (linkedRequest != null)
        {
            tags.Add("linkedRequestId", dogData.RequestId.ToString());
        }
        else
        {
            tags.Add("linkedRequestId", "0");
        }

        // EndPaymentsSumm feeds both the long and short names (dogovorSumm, dSumm) with identical
        // text. The MoneyStringUpper form comes from PrintedMoneySum with false, upper-cased.
        tags.Add("dogovorSumm", PrintedSumm(dogData.EndPaymentsSumm));
        tags.Add("dSumm", PrintedSumm(dogData.EndPaymentsSumm));
        tags.Add("kop_dSumm", PrintedSummWithKop(dogData.EndPaymentsSumm));
        tags.Add("kop_dSummEx", PrintedSummWithKopEx(dogData.EndPaymentsSumm));
        tags.Add("dogovorSummString", PrintedLetterSum(dogData.EndPaymentsSumm));
        tags.Add("dogovorSummMoneyStringUpper", PrintedMoneySum(dogData.EndPaymentsSumm, false).ToUpper());

        // Three tag names share Tarif.CountPeriods. numberDaysForPropertyWritting spells that
        // count out, and periodString is the tariff's own full period text.
        tags.Add("zDays", dogData.Tarif.CountPeriods.ToString());
        tags.Add("countPeriods", dogData.Tarif.CountPeriods.ToString());
        tags.Add("numberDaysForProperty", dogData.Tarif.CountPeriods.ToString());
        tags.Add("numberDaysForPropertyWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(dogData.Tarif.CountPeriods).Trim());
        tags.Add("periodString", dogData.Tarif.FullPeriodString);

        //Параметр, определяющий, что заем пролонгируется в конце срока действия договора только процентами за пользование ДС
        if (dogData.CurrentPaymentGraph == null)
        {
            // The prolongation clause is printed only when the contract has no current payment
            // graph; contracts with a graph get an empty string.
            tags.Add("xProlongationString", @"Стороны договорились, что при внесении в конце срока действия договора только процентов за пользование микрозаймом настоящий договор пролонгируется на новый срок на прежних условиях, при этом размер полной стоимости кредита и процентная ставка по кредиту не изменяется.");
        }
        else
        {
            tags.Add("xProlongationString", @"");
        }

        var prolongationVal = PrintedSumm(dogData.ProlongationPayVal);

        // The configured prolongation pay type for this contract type name decides how the printed
        // ProlongationPayVal is decorated.
        var prolongationType = Settings.ProlongationPayType(dogData.ContractTypeName);

        switch (prolongationType)
        {
            // Type "1" is a percent, so only a "%" sign is appended to the number.
            case "1":
                //Проценты
                prolongationVal += "%";
                break;

            // Type "0" appends the value in words in parentheses followed by "руб.". Any other
            // type leaves the printed number unchanged.
            case "0":
                prolongationVal += $" (" + OBBELOR.Libs.Text.Morfology.ConvertNumericToText(dogData.ProlongationPayVal, true).Trim() + ") руб.";

                break;
        }

        tags.Add("prolongationVal", prolongationVal);

        //Дополнительные проверки для нового типа графика платежей
        decimal procProlongationVal = 0;
        decimal extendSum = 0;

        // extendSum is computed only for contracts that are not payment-graph contracts. It comes
        // from the contract sum and the prolongation value plus the tariff period percent.
        // Payment-graph contracts keep both values at 0, so the extendSum tags print a zero sum.
        if (!dogData.IsPaymentGraphContract)
        {
            procProlongationVal = Convert.ToDecimal(dogData.ProlongationPayVal + dogData.Tarif.PeriodPercent);
            extendSum = CommonTools.GetFloatPercentSumm(dogData.ContractSum, procProlongationVal);
        }

        tags.Add("extendSum", PrintedSumm(extendSum));
        tags.Add("extendSumWriting", PrintedLetterSum(extendSum));

        //Теги с регионом
        AddTagsForFaces(tags, dogData.Filial != null ? dogData.Filial.FilialRegion : 0, 1);


        //Сумма для закрытия договора (закрытие, расторжение)
        tags.Add("closedSumm", PrintedSumm(dogData.EndClosedSumm));
        // The closure or termination sum EndClosedSumm appears in long, short, kopeck and in-words
        // forms.
        tags.Add("cSumm", PrintedSumm(dogData.EndClosedSumm));
        tags.Add("kop_cSumm", PrintedSummWithKop(dogData.EndClosedSumm));
        tags.Add("kop_cSummEx", PrintedSummWithKopEx(dogData.EndClosedSumm));
        tags.Add("closedSummWriting", PrintedLetterSum(dogData.EndClosedSumm));

        int floorPart;
        tags.Add("fine", dogData.Tarif.PeriodPercent.ToString());
        tags.Add("fineWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(dogData.Tarif.PeriodPercent, true).Trim());
        // GetFloorPart chooses the noun form. When it returns 0, "процент" is declined for the
        // integer value; otherwise the fixed "процента" is used, the form Russian takes after a
        // fractional number. The same pattern repeats below for the day, double-day,
        // minimum-payment and preferential-period percents.
        floorPart = CommonTools.GetFloorPart(dogData.Tarif.PeriodPercent);
        if (floorPart == 0)
        {
            // The cast truncates the percent before the ending is chosen among "", "а" and "ов".
            tags.Add("fineTitle", OBBELOR.Libs.Text.Morfology.GetNumericWordForm("процент", "", "а", "ов", (int)dogData.Tarif.PeriodPercent));
        }
        else
        {
            tags.Add("fineTitle", "процента");
        }

        //Процентные ставки
        Tarif myTarif = dogData.Tarif;

        // Each rate (year, PSK, year by month) gets a percent string from PSK.GetPercentString
        // plus a spelled-out form. yPer and yPerBM are short duplicates of the year and by-month
        // strings.
        tags.Add("yearPercent", PSK.GetPercentString(myTarif.YearPercent));
        tags.Add("yearPercentInt", CommonTools.FormatSumm(myTarif.YearPercent));
        tags.Add("yPer", PSK.GetPercentString(myTarif.YearPercent));
        tags.Add("yearPercentWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(myTarif.YearPercent, true).Trim());
        tags.Add("yearPercentWrittingUpper", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(myTarif.YearPercent, true).Trim().ToUpper());

        tags.Add("pskPercent", PSK.GetPercentString(myTarif.PSK));
        tags.Add("pskPercentWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(myTarif.PSK, true).Trim());
        tags.Add("pskPercentWrittingUpper", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(myTarif.PSK, true).Trim().ToUpper());

        tags.Add("yearPercentByMonth", PSK.GetPercentString(myTarif.YearPercentByMonth));
        tags.Add("yPerBM", PSK.GetPercentString(myTarif.YearPercentByMonth));
        tags.Add("yearPercentByMonthWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(myTarif.YearPercentByMonth, true).Trim());

        //Кастомные проценты
        string customPercentDayPercentData = "";
        // These default to empty strings, so CPIP-0..CPIP-2 and customPercentDayPercent are added
        // even when there is no custom percent data.
        string strCPIP_1 = ""; string strCPIP_2 = ""; string strCPIP_3 = "";
        if (dogData.CustomPercent != null)
        {
            if (dogData.CustomPercent.PercentData != null)
            {
                if (dogData.CustomPercent.PercentData.Count > 0)
                {
                    // CPIPF-n tags follow the stored list order, not DayBegin order. They print
                    // the unrounded day percent for every entry, with no limit on n.
                    for (int i = 0; i < dogData.CustomPercent.PercentData.Count; i++)
                    {
                        tags.Add("CPIPF-" + i, dogData.CustomPercent.PercentData[i].NotRoundedDayPercent.ToString());
                    }

                    // The text starts with a header, and every period line ends in "^^^", which
                    // serves as the line separator here.
                    customPercentDayPercentData = "в день:^^^";
                    int periodIndex = 0;

                    // Periods are visited in DayBegin order. Only the first three fill
                    // CPIP-0..CPIP-2, but every period is appended to the text. Example: for
                    // periods 1-10 and 11-30 the text becomes "в день:^^^ с 1 - 10: p1%^^^ с 11 -
                    // 30: p2%^^^", where p1 and p2 are their DayPercent values.
                    foreach (CustomPercentInfo cpi in dogData.CustomPercent.PercentData.OrderBy(x => x.DayBegin))
                    {
                        // periodIndex counts visited periods; indexes of 3 and above match no case
                        // and only extend the text.
                        switch (periodIndex)
                        {
                            case 0:
                                strCPIP_1 = cpi.DayPercent + "%";
                                break;

                            case 1:
                                strCPIP_2 = cpi.DayPercent + "%";
                                break;

                            case 2:
                                strCPIP_3 = cpi.DayPercent + "%";
                                break;
                        }

                        periodIndex = periodIndex + 1;
                        customPercentDayPercentData += @" с " + cpi.DayBegin + " - " + cpi.DayEnd + ": " + cpi.DayPercent + "%" + @"^^^";
                    }
                }
            }
        }

        tags.Add("customPercentDayPercent", customPercentDayPercentData);
        tags.Add("CPIP-0", strCPIP_1);
        tags.Add("CPIP-1", strCPIP_2);
        tags.Add("CPIP-2", strCPIP_3);

        //Дополнительные данные для печати
        {
            int dailyPayment;
            int dailyKopPayment;//копейки
            // SplitSum splits the daily payment into whole roubles and kopecks. The kopeck part is
            // padded to two digits: 0 gives "00", 7 gives "07" and 45 gives "45".
            CommonTools.SplitSum(dogData.DaylyPaymentSumm, out dailyPayment, out dailyKopPayment);
            tags.Add("daylyPay", PrintedSumm(dailyPayment));
            tags.Add("daylyPayKop", dailyKopPayment == 0 ? "00" : dailyKopPayment < 10 ? "0" + dailyKopPayment : "" + dailyKopPayment);
        }
        //Дополнительные данные для печати капремонтной лимитки
        {
            //после звнапроса в юридический отдел, поправка в расчете 0,01% от размера займа. Решения ждем на этот счет
            double lp2DailyPay = Math.Round(dogData.Tarif.DogovorSumm * 0.0001, 2);
            int dailyPayment;
            int dailyKopPayment;//копейки
            // The value computed above is 0.01% of the tariff's DogovorSumm, rounded to kopecks.
            // For example, 50000 * 0.0001 = 5.00, which prints as "5" and "00".
            CommonTools.SplitSum(lp2DailyPay, out dailyPayment, out dailyKopPayment);
            tags.Add("lp2daylyPay", PrintedSumm(dailyPayment));
            tags.Add("lp2daylyPayKop", dailyKopPayment == 0 ? "00" : dailyKopPayment < 10 ? "0" + dailyKopPayment : "" + dailyKopPayment);
        }

        // fineDay is Tarif.DayPercent as digits; the next two tags give it in words and in
        // upper-case words.
        tags.Add("fineDay", dogData.Tarif.DayPercent.ToString());
        tags.Add("fineDayWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(dogData.Tarif.DayPercent, true).Trim());
        tags.Add("fineDayWrittingUpper", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(dogData.Tarif.DayPercent, true).Trim().ToUpper());
        floorPart = CommonTools.GetFloorPart(dogData.Tarif.DayPercent);
        if (floorPart == 0)
        {
            tags.Add("fineDayTitle", OBBELOR.Libs.Text.Morfology.GetNumericWordForm("процент", "", "а", "ов", (int)(dogData.Tarif.DayPercent)));
        }
        else
        {
            tags.Add("fineDayTitle", "процента");
        }

        // All three doublefineDay tags describe twice the tariff day percent, including the floor
        // check that picks the noun form.
        tags.Add("doublefineDay", (2 * dogData.Tarif.DayPercent).ToString());
        tags.Add("doublefineDayWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(2 * dogData.Tarif.DayPercent, true).Trim());
        floorPart = CommonTools.GetFloorPart(2 * dogData.Tarif.DayPercent);
        if (floorPart == 0)
        {
            tags.Add("doublefineDayTitle", OBBELOR.Libs.Text.Morfology.GetNumericWordForm("процент", "", "а", "ов", (int)(2 * dogData.Tarif.DayPercent)));
        }
        else
        {
            tags.Add("doublefineDayTitle", "процента");
        }

        {
            bool isPercentMinVal = false;
            // GetMinPayValue reports through isPercentMinVal whether the minimum payment is a
            // percent. That flag alone chooses the title: a declined "процент" form or "руб.".
            double minPayValue = dogData.Tarif.GetMinPayValue(out isPercentMinVal);
            // ZaimParkingCost is printed with its plain ToString, not PrintedSumm, next to its
            // in-words form.
            tags.Add("zaimParkingCost", dogData.ZaimParkingCost.ToString());
            tags.Add("zaimParkingCostWritting", PrintedLetterSum(dogData.ZaimParkingCost));

            tags.Add("minPayValue", minPayValue.ToString());
            tags.Add("minPayValueWritting", PrintedLetterSum(minPayValue));
            if (isPercentMinVal)
            {
                floorPart = CommonTools.GetFloorPart(minPayValue);
                if (floorPart == 0)
                {
                    tags.Add("minPayValueTitle", OBBELOR.Libs.Text.Morfology.GetNumericWordForm("процент", "", "а", "ов", (int)(minPayValue)));
                }
                else
                {
                    tags.Add("minPayValueTitle", "процента");
                }
            }
            else
            {
                tags.Add("minPayValueTitle", "руб.");
            }
        }

        {
            int dailyPayment;
            int dailyKopPayment;//копейки
            // The preferential day percent is parsed with GetDouble, and double.MinValue is
            // treated as a failed parse that becomes 0. A zero value then falls back to the tariff
            // day percent, so the ordinary rate is printed.
            double legalDayPercent = CommonTools.GetDouble(dogData.PreferentialPeriodDayPercent);
            if (legalDayPercent == double.MinValue)
            {
                legalDayPercent = 0;
            }

            if (legalDayPercent == 0)
                legalDayPercent = myTarif.DayPercent;

            // The preferential-period daily payment is split and padded the same way as the
            // ordinary daily payment.
            CommonTools.SplitSum(dogData.LegalPeriodDaylyPaymentSumm, out dailyPayment, out dailyKopPayment);
            tags.Add("legalPeriodDaylyPay", PrintedSumm(dailyPayment));
            tags.Add("legalPeriodDaylyPayKop", dailyKopPayment == 0 ? "00" : dailyKopPayment < 10 ? "0" + dailyKopPayment : "" + dailyKopPayment);

            tags.Add("legalPeriodFine", legalDayPercent.ToString());
            tags.Add("legalPeriodFineWritting", OBBELOR.Libs.Text.Morfology.ConvertNumericToText(legalDayPercent, true).Trim());
            floorPart = CommonTools.GetFloorPart(legalDayPercent);
            if (floorPart == 0)
            {
                tags.Add("legalPeriodFineTitle", OBBELOR.Libs.Text.Morfology.GetNumericWordForm("процент", "", "а", "ов", (int)legalDayPercent));
            }
            else
            {
                tags.Add("legalPeriodFineTitle", "процента");
            }


        }
        //Дата закрытия договора
        tags.Add("closedDate", dogData.ClosedDate.ToString("dd.MM.yyyy") + " г.");
        // Each closing-date tag has a long form ending in " г." and a short form. MinusDay
        // subtracts one calendar day. Plus6Month uses AddMonths, which clamps to the month end, so
        // 31.08 gives 28.02 or 29.02.
        tags.Add("cDate", dogData.ClosedDate.ToString("dd.MM.yyyy"));//Короткий тег
        tags.Add("closedDateMinusDay", dogData.ClosedDate.AddDays(-1.0).ToString("dd.MM.yyyy") + " г.");
        tags.Add("cDateMinusDay", dogData.ClosedDate.AddDays(-1.0).ToString("dd.MM.yyyy"));
        tags.Add("closedDatePlus6Month", dogData.ClosedDate.AddMonths(6).ToString("dd.MM.yyyy") + " г.");
        tags.Add("cDatePlus6Month", dogData.ClosedDate.AddMonths(6).ToString("dd.MM.yyyy"));
        
        // Adds the date tag set for the closing date under the "80" suffix.
        AddTagDate(tags, dogData.ClosedDate, "80");

        //Дата начала договора
        tags.Add("openedDate", dogData.CreationDate.ToString("dd.MM.yyyy") + " г.");
        // The offsets are calendar days from CreationDate; for example, 30.12 plus 3 days gives
        // 02.01 of the next year.
        tags.Add("oDate", dogData.CreationDate.ToString("dd.MM.yyyy"));
        tags.Add("oDatePlus1", dogData.CreationDate.AddDays(1.0).ToString("dd.MM.yyyy"));
        tags.Add("oDatePlus3", dogData.CreationDate.AddDays(3.0).ToString("dd.MM.yyyy"));
        tags.Add("oDatePlus10", dogData.CreationDate.AddDays(10.0).ToString("dd.MM.yyyy"));
        tags.Add("oDatePlus14", dogData.CreationDate.AddDays(14.0).ToString("dd.MM.yyyy"));
        tags.Add("oDatePlus40", dogData.CreationDate.AddDays(40.0).ToString("dd.MM.yyyy"));

        //Дата первого открытия договора
        tags.Add("foDate", dogData.FirstOpenedDate.ToString("dd.MM.yyyy"));

        //Доп. поля внутри договора для расчетов
        {
            //Время беспроцентного периода
            tags.Add("legalPreriodBegin", dogData.LegalPeriodBegin.ToString("dd.MM.yyyy") + " г.");
            // Preferential-period begin and end dates follow the same long/short pattern as the
            // closing dates.
            tags.Add("lpBegin", dogData.LegalPeriodBegin.ToString("dd.MM.yyyy"));//Короткий тег
            tags.Add("legalPreriodEnd", dogData.LegalPeriodEnd.ToString("dd.MM.yyyy") + " г.");
            tags.Add("lpEnd", dogData.LegalPeriodEnd.ToString("dd.MM.yyyy"));//Короткий тег

            //Продажа
            tags.Add("saleDate", dogData.BeginRealisationDate.ToString("dd.MM.yyyy") + " г.");

            #region Расчет скидки для корректного закрытия договора для 29 дней

            // The 29-day tags are filled only when Bilet_Use29Days is "1". The close date moves
            // one day earlier and lpBegin takes the ordinary close date. The discount is the
            // preferential daily payment minus the ordinary one, and the period count drops by one
            // (30 becomes 29). Otherwise all four keys are added empty.
            if (RennoLio.Config.Bilet.Bilet_Use29Days == "1")
            {
                tags.Add("29cDate", dogData.ClosedDate.AddDays(-1.0).ToString("dd.MM.yyyy"));
                tags.Add("29lpBegin", dogData.ClosedDate.ToString("dd.MM.yyyy"));//Короткий тег
                // Math.Round with zero digits rounds midpoints to even, so a difference of 2.5
                // prints as 2.
                tags.Add("29discount", PrintedSumm(Convert.ToInt64(Math.Round(dogData.LegalPeriodDaylyPaymentSumm - dogData.DaylyPaymentSumm, 0))));
                tags.Add("29zDays", (dogData.Tarif.CountPeriods - 1).ToString());
            }
            else
            {
                tags.Add("29cDate", "");
                tags.Add("29lpBegin", "");
                tags.Add("29discount", "");
                tags.Add("29zDays", "");
            }

            #endregion
        }


        //Добавление информации об обеспечении
        {
            CollateralAutoData data = null;
            // Vehicle data exists only when the collateral is a CollateralAuto. For any other or
            // missing collateral, data stays null, and the PTS, STS and sale-contract values below
            // become empty strings or null.
            if (collateral != null && (collateral is CollateralAuto))
            {
                data = (collateral as CollateralAuto).ConcreteData;
            }

            //информация из вкладки имущество и сделки, ПТС
            DRADELIN.Base.Classes.Pts pts = data == null ? null : data.Pts;

            string ptsNum = pts == null ? "" : pts.Number;

            string ptsOrgName = pts == null ? "" : pts.IssueName;
            // ptsDate already ends with "года", so later texts do not add that word after it.
            string ptsDate = pts == null ? "" : pts.IssueDate.ToString("dd.MM.yyyy") + " года";

            //Вид транспортного средства
            string xAutoKind = "";
            // Without vehicle data the document kind is the generic "Документа". Motorcycles, cars
            // and trucks get the vehicle-passport wording, and construction equipment gets the
            // self-propelled-machine wording. Any other CarType leaves the kind empty.
            if (data == null || data.ConcreteVehicleData == null)
            { xAutoKind = "Документа"; }
            else
                switch (data.ConcreteVehicleData.AutoType)
                {
                    case CarType.Moto:
                    case CarType.Car:
                    case CarType.Truck:
                        xAutoKind = "Паспорта транспортного средства";
                        break;
                    case CarType.ConstructionEquipment:
                        xAutoKind = "Паспорта самоходной машины";
                        break;
                }

            // With no vehicle data this gives "Документа №, выданного , ", with empty number,
            // issuer and date. Attorney and sale-contract parts may follow before the closing
            // period.
            string fullOwnerString = xAutoKind + " №" + ptsNum + ", выданного " + ptsOrgName + ", " + ptsDate;

            //Если есть доверенность 
            var attorneyLetter = dogData.AttorneyLetter;
            if (attorneyLetter != null && !attorneyLetter.IsEmpty)
            {
                // A null attorney Date prints MinSystemDate in the default date format.
                fullOwnerString += ", Доверенности №" + attorneyLetter.SeriesNumber + " зарегистрированной в реестре за № " + attorneyLetter.RegistryNumber +
                                        ", нотариус " + attorneyLetter.NotaryName + ", " + (attorneyLetter.Date ?? OBBELOR.Libs.DateTime2.MinSystemDate).ToString(DRADELIN.Base.Config.DefaultDateFormat) + " года";
            }

            //Если есть КДП - Договор продажи
            SaleContract contractSale = data == null ? null : data.SaleContract;

            if (contractSale != null)
            {
                fullOwnerString += ", " + contractSale.DocumentTitle + " №" + contractSale.Number + " от " + ((contractSale.DateFrom == null) ? "" : contractSale.DateFrom.Value.ToString(DRADELIN.Base.Config.DefaultDateFormat)) + " года";
            }

            // The period is added last, so it follows whichever optional parts were appended.
            fullOwnerString += ".";

            tags.Add("fullOwnerString", fullOwnerString);

            //Данные о владельце ПТС и его адресе
            string autoOwnerName = "";
            string autoOwnerAddress = "";
            // The property owner is used only when it has a positive ID; otherwise the client is
            // used. With neither, both tags stay empty.
            if (dogData.PropertyOwner != null && dogData.PropertyOwner.ID > 0)
            {
                autoOwnerName = dogData.PropertyOwner.FIO.Result;
                autoOwnerAddress = dogData.PropertyOwner.Passpost.RegisterAddress.DisplayAddress;
            }
            else if (dogData.Client != null)
            {
                autoOwnerName = dogData.Client.FIO.Result;
                autoOwnerAddress = dogData.Client.Passpost.RegisterAddress.DisplayAddress;
            }

            tags.Add("autoOwnerName", autoOwnerName);
            tags.Add("autoOwnerAddress", autoOwnerAddress);


            // Only one of two tag groups gets text: the xDov strings when there is a non-empty
            // attorney letter, otherwise the xBelong strings. The other group is added with empty
            // values, so all five keys always exist.
            if (attorneyLetter != null && !attorneyLetter.IsEmpty)
            {
                //Тег с доверенностью
                string xDovString1 = "Заемщик распоряжается данным АТС на основании доверенности на бланке " + attorneyLetter.SeriesNumber + " выдал " + AttorneyHelper.GetAttorneyCreationDateString(attorneyLetter) + " нотариус " + attorneyLetter.NotaryName + ", рег. номер " + attorneyLetter.RegistryNumber + ".";

                //Тег с подтверждением, что все в порядке
                string xDovString2 = "Заемщик подтверждает, что распоряжается данным АТС на основании доверенности, АТС не является предметом споров, не находится в аресте и не обременено другими обязательствами и ограничениями.";

                //Тег краткое описание доверенности с блока "Имущество"
                string xDovString3 = "Доверенность: номер бланка " + attorneyLetter.SeriesNumber + ", рег. номер " + attorneyLetter.RegistryNumber + ".";

                tags.Add("xDovString1", xDovString1);
                tags.Add("xDovString2", xDovString2);
                tags.Add("xDovString3", xDovString3);

                //Пустые теги по тождественности титульного владельца с личным данным
                tags.Add("xBelongString1", "");
                tags.Add("xBelongString2", "");
            }
            else  //Теги по тождественности титульного владельца с личным данным (если без доверенности)
            {
                //Тег по тождественности  //Приобретено по ПТС № _____ от _________ и____ выдано  ___________, ______ года.

                string tmpDopInfo = "";

                //информация из пользовательских блоков
                Sts sts = data == null ? null : data.Sts;

                if (sts != null)
                {
                    // STS details are included only when vehicle data holds an STS.
                    tmpDopInfo = " и св-ва о регистрации № " + sts.Number + " от " + sts.Date.ToString("dd.MM.yyyy") + " года";
                }

                if (contractSale != null)
                {
                    // With both an STS and a sale contract the text reads " и св-ва ... года, и
                    // <title> № ... года.". With only an STS, or with neither, it ends in a single
                    // ".".
                    if (!string.IsNullOrEmpty(tmpDopInfo))
                        tmpDopInfo += ",";

                    tmpDopInfo += " и " + contractSale.DocumentTitle + " № " + contractSale.Number + " от " + ((contractSale.DateFrom == null) ? "" : contractSale.DateFrom.Value.ToString("dd.MM.yyyy")) + " года.";
                }
                else
                {
                    tmpDopInfo += ".";
                }

                // This sentence always uses the vehicle-passport wording, whatever vehicle kind
                // was chosen above.
                string xBelongString1 = "Данное АТС принадлежит Заемщику на основании Паспорта транспортного средства № " + ptsNum + " от " + ptsDate + tmpDopInfo;

                string xBelongString2 = "Заемщик подтверждает, что данное АТС принадлежит ему по праву собственности, не является предметом споров, не находится в аресте и не обременено другими обязательствами и ограничениями.";

                tags.Add("xBelongString1", xBelongString1);
                tags.Add("xBelongString2", xBelongString2);

                //Пустые теги по подтверждению наличия доверенности
                tags.Add("xDovString1", "");
                tags.Add("xDovString2", "");
                tags.Add("xDovString3", "");
            }


            // Original-contract wording applies only when the contract is set to use its original
            // for prolongation and has a parent. Bilet-type contracts then cite
            // FirstParentContract's number and opening date. Other types print only the client's
            // short name and their own number.
            if (dogData.UseOriginalDogovorForProlongation && dogData.ParentContractId > 0)
            {
                BaseDogovor firstParent = null;

                firstParent = dogData.FirstParentContract;

                if ((dogData.ContractTypeName == "bilet") || (dogData.ContractTypeName == "bilet_pts") ||
                    (dogData.ContractTypeName == "bilet2") || (dogData.ContractTypeName == "bilet2_pts"))
                {
                    string biletDString = "", biletXString = "";
                    biletDString = "Соглашение к З/Б серия " + firstParent.StringNumber;
                    biletXString = firstParent.GetOpenedDate(null).ToString(DRADELIN.Base.Config.DefaultDateFormat) + " г. по З/Б " + firstParent.StringNumber + " " + dogData.Client.FIO.ShortValue;

                    tags.Add("biletDString", biletDString);
                    tags.Add("biletXString", biletXString);

                    //Доп теги для новых данных для печати соглашения
                    tags.Add("V1-biletDString", "СОГЛАШЕНИЕ К З/Б " + firstParent.StringNumber);
                    tags.Add("V1-biletXString", "по З/Б " + firstParent.StringNumber + " от " + firstParent.GetOpenedDate(null).ToString(DRADELIN.Base.Config.DefaultDateFormat) + " г. " + dogData.Client.FIO.ShortValue);

                    tags.Add("V2-biletDString", "СОГЛАШЕНИЕ К ЗАЛОГОВОМУ БИЛЕТУ серия " + firstParent.StringNumber + " от " + firstParent.GetOpenedDate(null).ToString(DRADELIN.Base.Config.DefaultDateFormat) + " г.");

                    // foNumber is the first parent's number for bilet types and the contract's own
                    // number in every other path.
                    tags.Add("foNumber", firstParent.StringNumber);
                }
                else
                {
                    tags.Add("biletDString", "");
                    tags.Add("biletXString", dogData.Client.FIO.ShortValue);

                    tags.Add("V1-biletDString", "");
                    tags.Add("V1-biletXString", dogData.Client.FIO.ShortValue);

                    tags.Add("V2-biletDString", "");
                    tags.Add("foNumber", dogData.StringNumber);
                }

            }
            else
            {
                // In the plain case the five bilet tags are added only when a client exists, while
                // foNumber is always the contract's own number.
                if (dogData.Client != null)
                {
                    tags.Add("biletDString", "");
                    tags.Add("biletXString", dogData.Client.FIO.ShortValue);

                    tags.Add("V1-biletDString", "");
                    tags.Add("V1-biletXString", dogData.Client.FIO.ShortValue);

                    tags.Add("V2-biletDString", "");
                }

                tags.Add("foNumber", dogData.StringNumber);
            }


            // This block runs only when Config.RegKey equals one specific key; for any other key
            // none of the xCustomData tags are added.
            if (DRADELIN.Base.Config.RegKey == "cfb5d0d4-589e-40c2-8789-ba0bd15d6083")
            {
                // Each service is matched by its code in the opened services list; the ?. operator
                // makes a null list behave like a missing service.
                ServicePriceItem xCustomData0 = dogData.OpenedServicesList?.FirstOrDefault(x => x.Code == "settings_CustomServices_8");
                if (xCustomData0 != null)
                {
                    // The composite tag is a chain of %name% placeholders naming the nine part
                    // tags, val1 to val9. The parts hold the clause text, with the service sum
                    // inserted into val4.
                    tags.Add("xCustomData0", "%xCustomData0_val1%%xCustomData0_val2%%xCustomData0_val3%%xCustomData0_val4%%xCustomData0_val5%%xCustomData0_val6%%xCustomData0_val7%%xCustomData0_val8%%xCustomData0_val9%");

                    tags.Add("xCustomData0_val1", @"6.1.Охранно-поисковая услуга по мониторингу с использованием спутниковой охранной-поисковой системы оказывается компанией ");
                    tags.Add("xCustomData0_val2", @"ООО ""Дельта авто системс"" ОГРН 1187746821316, с целью минимизации наступления рисков угона, хищения транспортного средства и ");
                    tags.Add("xCustomData0_val3", @"мошеннических действий третьих лиц по отношению к транспортному средству. Стоимость услуги мониторинга транспортного средства составляет ");
                    tags.Add("xCustomData0_val4", $"{PrintedSumm(xCustomData0.Summ)} рублей. Лизингополучатель вправе в любой момент отказаться от охранно-поисковых услуг, в этом случае Лизингодатель вправе расторгнуть ");
                    tags.Add("xCustomData0_val5", @"настоящий Договор или пересмотреть условия настоящего Договора в части увеличения лизинговых платежей по настоящему договору финансовой аренды ");
                    tags.Add("xCustomData0_val6", @"(лизинга) по аналогичным условиям, не предусматривающим приобретение охранно-поисковых услуг.");
                    tags.Add("xCustomData0_val7", @"");
                    tags.Add("xCustomData0_val8", @"");
                    tags.Add("xCustomData0_val9", @"");
                }
                else
                {
                    // Without the service only the composite tag is added, with an empty value,
                    // and no val1..val9 keys are created.
                    tags.Add("xCustomData0", "");
                }


                // The second service follows the same composite-plus-parts pattern, also with its
                // sum in val4.
                ServicePriceItem xCustomData1 = dogData.OpenedServicesList?.FirstOrDefault(x => x.Code == "settings_CustomServices_9");
                if (xCustomData1 != null)
                {
                    tags.Add("xCustomData1", @"%xCustomData1_val1%%xCustomData1_val2%%xCustomData1_val3%%xCustomData1_val4%%xCustomData1_val5%%xCustomData1_val6%%xCustomData1_val7%%xCustomData1_val8%%xCustomData1_val9%");

                    tags.Add("xCustomData1_val1", @"6. Лизингополучатель приобретает пакет услуг помощи на дороге, предоставляемый АО «ВЭР»");
                    tags.Add("xCustomData1_val2", @" (ОГРН 1217700505835) на условиях публичной оферты, размещённой на сайте АО «ВЭР» по электронному адресу");
                    tags.Add("xCustomData1_val3", @" в сети Интернет https://www.all-evak.ru. Стоимость пакета услуг помощи на дороге составляет");
                    tags.Add("xCustomData1_val4", @"  " + PrintedSumm(xCustomData1.Summ) + @" рублей, который оплачивает Лизингополучатель при заключении настоящего Договора.");
                    tags.Add("xCustomData1_val5", @" Лизингополучатель вправе в любой момент отказаться от услуги помощи на дороге, в этом случае");
                    tags.Add("xCustomData1_val6", @" Лизингодатель вправе расторгнуть настоящий Договор или пересмотреть условия настоящего Договора");
                    tags.Add("xCustomData1_val7", @" в части увеличения лизинговых платежей по настоящему договору финансовой аренды (лизинга) по аналогичным");
                    tags.Add("xCustomData1_val8", @" условиям, не предусматривающим приобретение услуги «карты помощи на дороге».");
                    tags.Add("xCustomData1_val9", @"");
                }
                else
                {
                    tags.Add("xCustomData1", "");
                }

                // The third service repeats the pattern; its sum goes into val4 as well.
                ServicePriceItem xCustomData2 = dogData.OpenedServicesList?.FirstOrDefault(x => x.Code == "settings_CustomServices_10");
                if (xCustomData2 != null)
                {
                    tags.Add("xCustomData2", @"%xCustomData2_val1%%xCustomData2_val2%%xCustomData2_val3%%xCustomData2_val4%%xCustomData2_val5%%xCustomData2_val6%%xCustomData2_val7%%xCustomData2_val8%%xCustomData2_val9%");
                    tags.Add("xCustomData2_val1", @"6.1. Охранно-поисковая услуга оказывается компанией ООО «Спецэлектроника-О» ОГРН 1054002516028, поставкой специализированного ");
                    tags.Add("xCustomData2_val2", @"оборудования необходимого для оказания услуги ООО «Кобра Северо-Запад» ОГРН 1157847416275, с целью минимизации наступления ");
                    tags.Add("xCustomData2_val3", @"рисков угона, хищения транспортного средства и мошеннических действий третьих лиц по отношению к транспортному средству. ");
                    tags.Add("xCustomData2_val4", @"Стоимость услуги мониторинга транспортного средства составляет " + PrintedSumm(xCustomData2.Summ) + @" рублей. Лизингополучатель вправе в любой момент отказаться ");
                    tags.Add("xCustomData2_val5", @"от охранно-поисковых услуг, в этом случае Лизингодатель вправе расторгнуть настоящий Договор или пересмотреть условия настоящего ");
                    tags.Add("xCustomData2_val6", @"Договора в части увеличения лизинговых платежей по настоящему договору финансовой аренды (лизинга) по аналогичным условиям, не ");
                    tags.Add("xCustomData2_val7", @"предусматривающим приобретение охранно-поисковых услуг.");
                    tags.Add("xCustomData2_val8", @"");
                    tags.Add("xCustomData2_val9", @"");
                }
                else
                {
                    tags.Add("xCustomData2", "");
                }
            }
        }

        // contextResult was already assigned by the payment-graph step, so both results are ready
        // here.
        return tags;
    }
}
