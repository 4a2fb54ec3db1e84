using System;
using System.Collections.Generic;
using System.Linq;
using static RennoLio.Dogovor;
using OBBELOR.Libs;
using OBBELOR.Libs.Text;
using Tortalor.Aquilon2.Core;
using RennoLio;
using LANBEREX.Fields;
using DRADELIN.Base;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Dogovors;
using DRADELIN.Base.Money;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Operations;


public partial class Print
{

    //Метод производит заполнение тегов в договоре купли-продажи
    public static Dictionary<string, string> GetTagsForDogPurchase(Item dog, DateTime operationDate, out object contextResult)
    {

        DogovorInfo di = new DogovorInfo(dog);

        Dictionary<string, string> tags = new Dictionary<string, string>();

        AddTagForCurrentDate(tags);

        AddTagsForOperationDate(tags, operationDate);

        // The "№" sign is removed because templates print their own sign in front of the number.
        string dogNumber = di.CarSaleInfo.SaleDogNumber.Replace("№", "");
        DateTime creationDate = di.CarSaleInfo.SaledDate;

        ClientInfo client = di.CarSaleInfo.Client;

        // The text depends on the family. BiletVOCH gets two leading spaces, and any other family
        // leaves the tag empty.
        string xDogNumber = "";
        switch (di.Family)
        {
            case DogovorFamily.Purchase:
                xDogNumber = " Договора №" + di.StringNumber + " от " + di.CreationDate.ToString("dd.MM.yyyy");
                break;
            case DogovorFamily.Bilet:
                xDogNumber = "  Договора №" + di.StringNumber + " от " + di.CreationDate.ToString("dd.MM.yyyy");
                break;
            case DogovorFamily.Loan:
                xDogNumber = " Договора №" + di.StringNumber + " от " + di.CreationDate.ToString("dd.MM.yyyy");
                break;
            default:
                break;
        }


        tags.Add("xDogNumber", xDogNumber);
        tags.Add("originalNumber", di.StringNumber);
        tags.Add("originalDate", di.CreationDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));

        tags.Add("contractNumber", dogNumber);
        tags.Add("internalCode", di.InternalCode);

        // The empty suffix makes the date tags unsuffixed. This must run before any other tag with
        // the same key, or Dictionary.Add will throw.
        AddTagDate(tags, creationDate, ""); // Выставляет все формы даты + oFirstDate тег д ля даны договора

        // Дата подписания договора (заключения)
        tags.Add("oDate", creationDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));

        // Для страховки берём серию и номер из договора КП
        if (di.ContractTypeName == "bilet" || di.ContractTypeName == "bilet_pts" ||
            di.ContractTypeName == "bilet2" || di.ContractTypeName == "bilet2_pts")
        {
            tags.Add("biletNum", di.BiletNumber);
            tags.Add("biletSer", di.BiletSeries);
        }

        AddTagForFizLico(tags, null, client, null, null, "");


        //  Добавление клиента по договору и подписанта компании, теги с суффиксом 2
        AddTagForFizLico(tags, null, di.Client, di.CompanySignInfo, null, "2");

        // True for the first flag is passed only here. The RFM path passes false.
        AddTagsCompany(tags, di, di.CarSaleInfo.DKPManager.CurrentItem, true, true);

        // Добавление выбранного пользователем залога
        CollateralBase currentCollateral = AddTagForCollateral(tags, di, "");

        // Добавление графика платежей
        contextResult = AddTagsForPaymentGraph(tags, di, currentCollateral);

        // Добавление тегов для составной карточки автомобиля вовсех ее свойств
        AddTagsForLeasing(tags, di, currentCollateral);

        // Добавление тегов для доверенности
        AddTagsForAttorney(tags, di);

        // Сумма разделения в % соглашений
        tags.Add("splitPercentValue", PrintedSumm(di.SplitPercent));
        tags.Add("splitPercentValueWritting",
            Morfology.ConvertNumericToText(di.SplitPercent, true).Trim());
        tags.Add("splitPercentValueWrittingUpper",
            Morfology.ConvertNumericToText(di.SplitPercent, true).Trim().ToUpper());

        AddTagsForContractAttributes(tags, di);

        tags.Add("price", di.CarSaleInfo.DogovorSaleSumm.ToString());       // сумма продажи без копеек
        tags.Add("kop_price", PrintedSummWithKop(di.CarSaleInfo.DogovorSaleSumm));
        tags.Add("priceWriting", PrintedLetterSum(di.CarSaleInfo.DogovorSaleSumm));  // сумма прописью без копеек
        tags.Add("kop_priceWriting", PrintedLetterSummWithKop(di.CarSaleInfo.DogovorSaleSumm));    // сумма прописью с копейками

        // Ninety-five percent of the contract sale sum, used as the auction price. Example: 200000
        // gives 190000.
        double priceMinus5percent = CommonTools.GetFloatPercentSumm((double)di.CarSaleInfo.DogovorSaleSumm, 95);
        tags.Add("priceMinus5percent", priceMinus5percent.ToString());                  // сумма для торгов без копеек
        tags.Add("kop_priceMinus5percent", PrintedSummWithKop(priceMinus5percent));
        tags.Add("priceWritingMinus5percent", PrintedLetterSum(priceMinus5percent));    // сумма прописью для торгов без копеек
        tags.Add("kop_priceWritingMinus5percent", PrintedLetterSummWithKop(priceMinus5percent)); // сумма прописью для торгов с копейками

        // Для цессии
        tags.Add("SaleSumm", di.CarSaleInfo.SaleSumm.ToString());       // сумма продажи без копеек
        tags.Add("kop_SaleSumm", PrintedSummWithKop(di.CarSaleInfo.SaleSumm));
        tags.Add("SaleSummWriting", PrintedLetterSum(di.CarSaleInfo.SaleSumm));  // сумма прописью без копеек
        tags.Add("kop_SaleSummWriting", PrintedLetterSummWithKop(di.CarSaleInfo.SaleSumm));    // сумма прописью с копейками

        // Разность суммы продажи и суммы договора
        double saleSumMinusDogSum = di.CarSaleInfo.SaleSumm - di.CarSaleInfo.DogovorSaleSumm;       // сумма продажи без копеек
        tags.Add("saleSumMinusDogSum", saleSumMinusDogSum.ToString());
        tags.Add("kop_saleSumMinusDogSum", PrintedSummWithKop(saleSumMinusDogSum));
        tags.Add("saleSumMinusDogSumWriting", PrintedLetterSum(saleSumMinusDogSum));  // сумма прописью без копеек
        tags.Add("kop_saleSumMinusDogSumWriting", PrintedLetterSummWithKop(saleSumMinusDogSum));    // сумма прописью с копейками

        // Сумма первичная договора
        tags.Add("inSumm", di.ContractSum.ToString());                  // сумма первичная без копеек
        tags.Add("inSummWriting", PrintedLetterSum(di.ContractSum));        // сумма первичная прописью без копеек

        // Торги
        tags.Add("torgiFirstCost", di.CarSaleInfo.TorgiFirstCost.ToString());
        tags.Add("torgiFirstCostWriting", PrintedLetterSum(di.CarSaleInfo.TorgiFirstCost));

        // Кредит
        tags.Add("creditBankName", di.CarSaleInfo.CreditBankName);
        tags.Add("creditFirstPaySumm", Convert.ToInt64(di.CarSaleInfo.FirstPaySumm).ToString());
        tags.Add("creditFirstPaySummString", PrintedLetterSum(Convert.ToInt64(di.CarSaleInfo.FirstPaySumm)));

        // Remainder financed by credit after the first payment. Convert.ToInt64 rounds to the
        // nearest whole number with ties going to the even number, and it does not truncate. This
        // applies to the first-payment tags as well.
        tags.Add("ostCreditFirstPaySumm", Convert.ToInt64(di.CarSaleInfo.SaleSumm - di.CarSaleInfo.FirstPaySumm).ToString());
        tags.Add("ostCreditFirstPaySummString", PrintedLetterSum(Convert.ToInt64(di.CarSaleInfo.SaleSumm - di.CarSaleInfo.FirstPaySumm)));



        // Срок действия договора, в днях. Иначе помечается как срок пользованиями чуть ниже в коде
        tags.Add("numberDaysForProperty", di.Tarif.CountPeriods.ToString());
        tags.Add("numberDaysForPropertyWritting", Morfology.ConvertNumericToText(di.Tarif.CountPeriods).Trim());
        tags.Add("periodString", di.Tarif.FullPeriodString);        // Окончательная дата срока пользования

        // The prolongation clause is printed only when the contract has no payment schedule.
        if (di.CurrentPaymentGraph == null)
            tags.Add("xProlongationString", "Стороны договорились, что при внесении в конце срока действия договора " +
                "только процентов за пользование микрозаймом настоящий договор пролонгируется на новый срок на прежних условиях, " +
                "при этом размер полной стоимости кредита и процентная ставка по кредиту не изменяется.");
        else
            tags.Add("xProlongationString", "");


        // Процент от суммы договора за пропуск платежа. Проставляется в новом договоре по договору родителю
        tags.Add("fine", di.Tarif.PeriodPercent.ToString());
        tags.Add("fineWritting", Morfology.ConvertNumericToText(di.Tarif.PeriodPercent, true).Trim());

        // Сумма выдачи под залог ТП или АВТО
        tags.Add("priceReturns", 0.ToString());
        tags.Add("priceReturnsWritting", "ноль");

        tags.Add("openedDate", di.CreationDate.ToString("dd.MM.yyyy") + " г.");
        tags.Add("closedDate", di.ClosedDate.ToString("dd.MM.yyyy") + " г.");
        tags.Add("saledDate", di.CarSaleInfo.SaledDate.ToString("dd.MM.yyyy") + " г.");

        tags.Add("startTorgiDate", di.BeginRealisationDate.ToString("dd.MM.yyyy") + " г.");

        // Генерация данных для нового договора выкупа
        tags.Add("numberContract", dogNumber);
        tags.Add("dayContract", dog.CreationDate.ToString("dd"));
        tags.Add("monthContract", DateTime2.GetMonthTitle(dog.CreationDate, true));
        tags.Add("yearContract", dog.CreationDate.Year.ToString());

        //Расходы на реализацию.
        double agentDebit = di.GetLombardMoneyInfo(null).AutoExpenses.PaymentsSum();

        tags.Add("agentDebit", agentDebit.ToString());
        tags.Add("agentDebitWriting", PrintedLetterSum(agentDebit));

        //Вознаграждение комиссионера. Разница между ценой продажи и суммой займа
        double agentPrice = di.CarSaleInfo.SaleSumm - Convert.ToDouble(di.ContractSum);
        tags.Add("agentPrice", agentPrice.ToString());
        tags.Add("agentPriceWriting", PrintedLetterSum(agentPrice));

        //Сумма купли продажи
        double principalPrice = di.CarSaleInfo.SaleSumm - agentPrice - agentDebit;
        tags.Add("principalPrice", principalPrice.ToString());
        tags.Add("principalPriceWriting", PrintedLetterSum(principalPrice));

        // Фио понятых, указаны в блоке торгов карточки авто. Список с разделителем - ";"
        tags.Add("torgiUser2", di.CarSaleInfo.TorgiUser2);
        tags.Add("torgiUser3", di.CarSaleInfo.TorgiUser3);

        // Количество случайных понятых на торгах
        Random rnd = new Random(DateTime.Now.Millisecond);
        tags.Add("randomTorgiUsersCount", rnd.Next(2, 5).ToString());

        // Владелец авто и его адрес регистрации
        string _autoOwnerName = "";
        string _autoOwnerAddress = "";
        // The property owner is used only when it points to a saved record, meaning ID > 0.
        // Otherwise the client is shown as the owner.
        if (di.PropertyOwner != null && di.PropertyOwner.ID > 0)
        {
            _autoOwnerName = di.PropertyOwner.FIO.Result;
            _autoOwnerAddress = di.PropertyOwner.Passpost.RegisterAddress.DisplayAddress;
        }
        else
        {
            _autoOwnerName = di.Client.FIO.Result;
            _autoOwnerAddress = di.Client.Passpost.RegisterAddress.DisplayAddress;
        }
        tags.Add("autoOwnerName", _autoOwnerName);
        tags.Add("autoOwnerAddress", _autoOwnerAddress);

        // Данные о расчётах клиентом перед займодавцем по договору займа от ДАТА_ЗАКЛЮЧЕНИЯ_ДОГОВОРА и включающие:
        // задолженность по договору, включая расходы на реализацию заложенного имущества, возмещаемые за счет такого имущества;

        // Поставить сумму договора
        double dogSum = di.ContractSum;
        tags.Add("yy_zaimSum", PrintedSummWithKopEx(dogSum)); // - сумма займа 

        // Проценты
        double percentsValue = di.Tarif.DogovorPeriodPay;
        tags.Add("yy_percentSum", PrintedSummWithKopEx(percentsValue));  // – сумма процентов; 

        // Количество дней (срок) пользования
        int inDays = di.Tarif.CountPeriods;
        tags.Add("yy_countDays", inDays + " " + CommonTools.GetDaysCountString(inDays, false));  // –           срок пользования займом

        // Процентная ставка
        double pcDayPercent = di.Tarif.DayPercent;
        tags.Add("yy_dayPercent", pcDayPercent.ToString());  // – процентная ставка за 1 день пользования

        // Проценты ставка, прошло дней, сумма процентов
        double pcDayPay = di.Tarif.NotRoundFloatDogovorDaylyPay;
        tags.Add("yy_dayPercentSum", PrintedSummWithKopEx(pcDayPay));  // – сумма процентов за 1 день пользования займом 

        // Проценты дата возврата (прошло дней), начислено процентов
        int overdueDaysCount = -1 * Convert.ToInt32((di.ClosedDate.Date - di.CarSaleInfo.SaledDate.Date).TotalDays);
        tags.Add("yy_overdueDaysCount", overdueDaysCount + " " + CommonTools.GetDaysCountString(overdueDaysCount, false));  // – количество дней пользования займом с суммы займа 
        double percentsLiability = Math.Round(pcDayPay * overdueDaysCount, 2);
        tags.Add("yy_percentsLiability", PrintedSummWithKopEx(percentsLiability));  // - начисленных процентов по договору займа.

        // Расчет пени. Прошло дней, начислено пени
        int currYearDays = DateTools.GetCountDaysInYear(di.FactClosedDate);
        // Penalty is an annual rate of 0.2 split over the days in the year of the actual closing
        // date and then taken for each overdue day. It is charged on principal plus contract-term
        // interest. Example: (10000 + 1500) × (0.2 / 365) × 30 = 189.04.
        double penyLiability = Math.Round((percentsValue + dogSum) * ((0.2 / currYearDays) * overdueDaysCount), 2);     //  – сумма пени
        tags.Add("yy_penyLiability", PrintedSummWithKopEx(penyLiability));

        // Сумма расходов на продажу имущества
        double realisationPays = di.GetLombardMoneyInfo(null).AutoExpenses.PaymentsSum();
        tags.Add("yy_realisationPays", PrintedSummWithKopEx(realisationPays));

        // Превышение доходов над суммой займа и процентами за пользование им
        double overDogovorPays = 0;
        tags.Add("yy_overDogovorPays", PrintedSummWithKopEx(overDogovorPays));

        // задолженность по договору
        double totalLiability = dogSum + percentsValue + percentsLiability + penyLiability + realisationPays - overDogovorPays; // задолженность по договору, включая расходы на реализацию заложенного имущества, возмещаемые за счет такого имущества;
        tags.Add("yy_totalLiability", PrintedSummWithKopEx(totalLiability));

        // Выручка от продажи имущества
        double saledSum = di.CarSaleInfo.SaleSumm;
        tags.Add("yy_saledSum", PrintedSummWithKopEx(saledSum));

        // Сумма подлежащая возврату после взаимного погашения требований
        double returnedSum = Math.Round(saledSum - totalLiability, 2);    // сумма после продажи - 
        tags.Add("yy_returnedSum", PrintedSummWithKopEx(returnedSum));


        return tags;
    }

    /// <summary>
    /// Thousands separators are used only when a separator is configured. Otherwise the number's
    /// default ToString is used.
    /// </summary>
    protected static string PrintedSumm(long summ)
    {
        string res = "";
        if (DRADELIN.Base.Config.PrintSummSeparator != "")
            res = Format.FormatNumber(summ, DRADELIN.Base.Config.PrintSummSeparator);
        else
            res = summ.ToString();
        return res;
    }

    protected static string PrintedSumm(double summ)
    {
        string res = "";
        if (DRADELIN.Base.Config.PrintSummSeparator != "")
            res = Format.FormatNumber(summ, DRADELIN.Base.Config.PrintSummSeparator);
        else
            res = summ.ToString();
        return res;
    }

    protected static string PrintedSumm(decimal summ)
    {
        string res = "";
        if (DRADELIN.Base.Config.PrintSummSeparator != "")
            res = Format.FormatNumber(summ, DRADELIN.Base.Config.PrintSummSeparator);
        else
            res = summ.ToString();
        return res;
    }

    /// <summary>
    /// Сумма цифрами с копейками
    /// </summary>
    protected static string PrintedSummWithKop(double summ)
    {
        string res = "";
        int rub = 0, kop = 0;
        CommonTools.SplitSum(summ, out rub, out kop);

        if (DRADELIN.Base.Config.PrintSummSeparator != "")
            res = Format.FormatNumber(rub, DRADELIN.Base.Config.PrintSummSeparator);
        else
            res = rub.ToString();
        res += ",";
        if (kop == 0)
            res += "00";
        else
            res += kop < 10 ? "0" + kop : kop.ToString();
        return res;
    }


    /// <summary>
    /// Сумма цифрами с копейками
    /// </summary>
    protected static string PrintedSummWithKopEx(double summ)
    {
        string res = "";
        int rub = 0, kop = 0;
        CommonTools.SplitSum(summ, out rub, out kop);

        if (DRADELIN.Base.Config.PrintSummSeparator != "")
            res = Format.FormatNumber(rub, DRADELIN.Base.Config.PrintSummSeparator);
        else
            res = rub.ToString();
        res += " руб.";
        if (kop == 0)
            res += " 00 коп.";
        else
            res += " " + (kop < 10 ? "0" + kop : kop.ToString()) + " коп.";
        return res;
    }

    /// <summary>
    /// Rubles are written in words and kopecks in two digits. insertBracket wraps only the words.
    /// insertSum puts the digit form in front after the capitalization, so the digits stay as they
    /// are.
    /// </summary>
    protected static string PrintedLetterSummWithKop(object sum, bool insertBracket = false, bool insertSum = false)
    {
        string res = "";

        int rub = 0, kop = 0;
        CommonTools.SplitSum(sum, out rub, out kop);

        res = Morfology.ConvertNumericToText(rub).Trim();

        if (insertBracket)
            res = "(" + res + ")";
        res += " руб.";
        if (kop == 0)
            res += " 00 коп.";
        else
            res += " " + (kop < 10 ? "0" + kop : kop.ToString()) + " коп.";

        if (RennoLio.Config.PrintSumsFirstUpper == "1")
            res = CommonTools.FirstCharToUpper(res);

        if (insertSum)
            res = PrintedSumm(rub) + " " + res;
        return res;
    }

    /// <summary>
    /// int and long both go through Convert.ToInt32, so a long above Int32.MaxValue throws
    /// OverflowException. For any other type the result is an empty string.
    /// </summary>
    protected static string PrintedLetterSum(object summ)
    {
        string res = "";
        if (summ is int || summ is long)
            res = OBBELOR.Libs.Text.Morfology.ConvertNumericToText(Convert.ToInt32(summ)).Trim();
        else if (summ is double)
            res = OBBELOR.Libs.Text.Morfology.ConvertNumericToText(Convert.ToDouble(summ), true).Trim();
        else if (summ is decimal)
            res = OBBELOR.Libs.Text.Morfology.ConvertNumericToText(Convert.ToDecimal(summ), true).Trim();
        if (RennoLio.Config.PrintSumsFirstUpper == "1")
            res = CommonTools.FirstCharToUpper(res);
        return res;
    }

    // стро с добавлением валют
    protected static string AppendRubString(string value, int amount, bool shortMoneyString)
    {
        string res = value.Trim();
        if (shortMoneyString)
        {
            res += " руб.";
        }
        else
        {
            res += " " + OBBELOR.Libs.Text.Morfology.GetNumericWordForm("рубл", "ь", "я", "ей", amount);
        }

        return res;

    }
	
	protected static string AppendKopString(string value, int amount, bool shortMoneyString)
    {
        string res = value.Trim();
        if (shortMoneyString)
        {
            res += " коп.";
        }
        else
        {
            res += " " + OBBELOR.Libs.Text.Morfology.GetNumericWordForm("копе", "йка", "йки", "ек", amount);
        }

        return res;

    }

    /// <summary>
    /// For int/long the value is read as rubles only. For double/decimal a zero ruble part is left
    /// out, and kopecks are added only when above zero. An input of 0.0 therefore gives an empty
    /// string.
    /// </summary>
    protected static string PrintedMoneySum(object summ, bool shortMoneyString)
    {
        int rub = 0;
        int kop = 0;
        string res = "";
        if (summ is int || summ is long)
        {
            res = OBBELOR.Libs.Text.Morfology.ConvertNumericToText(Convert.ToInt32(summ)).Trim();
            res = AppendRubString(res, Convert.ToInt32(summ), shortMoneyString); 
        }
        else if (summ is double || summ is decimal)
        {
           
            CommonTools.SplitSum(summ, out rub, out kop);

            if (rub != 0)
            {
                res = OBBELOR.Libs.Text.Morfology.ConvertNumericToText(rub).Trim();
                res = AppendRubString(res, rub, shortMoneyString);
            }
            
            if (kop > 0)
            {
                var resKop = OBBELOR.Libs.Text.Morfology.ConvertNumericToText(kop).Trim();
                resKop = AppendKopString(resKop, kop, shortMoneyString);
                if (!string.IsNullOrEmpty(res))
                {
                    res = res + " " + resKop;
                }
                else
                {
                    res = resKop;
                }

                
            }


        }




        if (RennoLio.Config.PrintSumsFirstUpper == "1")
            res = CommonTools.FirstCharToUpper(res);
        return res;
    }


    /// <summary>
    /// Теги для операций с таблицей операций.
    /// </summary>
    /// <param name="tags"></param>
    /// <param name="operationDate"></param>
    protected static void AddTagsForOperationDate(Dictionary<string, string> tags, DateTime operationDate)
    {
        // исправление невозможности выполнения корректной обработки для операции с минимальной датой
        if (operationDate == DateTime2.MinSystemDate)
        {
            DateTime DT = DateTime.Now;
            operationDate = DT.Date;
        }


        // A caller may already have put operDate in the dictionary. The keys below are added
        // without this check, so calling twice on the same dictionary throws.
        if (!tags.ContainsKey("operDate"))
            tags.Add("operDate", operationDate.ToString(DRADELIN.Base.Config.DefaultDateFormat));
        tags.Add("operDateDayNumber", operationDate.Date.ToString("dd"));
        tags.Add("operDateMonthNumber", DateTime2.GetMonthTitle(operationDate.Date, true));
        tags.Add("operDateYearNumber", operationDate.Date.Year.ToString());
        // Fixed day offsets from the operation date, each given its own named tag.
        tags.Add("operDateMinus3", operationDate.AddDays(-3).ToString(DRADELIN.Base.Config.DefaultDateFormat));
        tags.Add("operDatePlus1", operationDate.AddDays(1).ToString(DRADELIN.Base.Config.DefaultDateFormat));
        tags.Add("operDatePlus3", operationDate.AddDays(3).ToString(DRADELIN.Base.Config.DefaultDateFormat));
        tags.Add("operDatePlus5", operationDate.AddDays(5).ToString(DRADELIN.Base.Config.DefaultDateFormat));
        tags.Add("operDatePlus6", operationDate.AddDays(6).ToString(DRADELIN.Base.Config.DefaultDateFormat));
        tags.Add("operDatePlus7", operationDate.AddDays(7).ToString(DRADELIN.Base.Config.DefaultDateFormat));
        tags.Add("operDatePlus13", operationDate.AddDays(13).ToString(DRADELIN.Base.Config.DefaultDateFormat));
        tags.Add("operDatePlus14", operationDate.AddDays(14).ToString(DRADELIN.Base.Config.DefaultDateFormat));
    }

    /// <summary>
    /// Возвращает теги для операций с таблицей операций связанных с РФМ для различных типоы договоров
    /// </summary>
    /// <param name="dog"></param>
    /// <param name="dogUser"></param>
    /// <param name="operationDate"></param>
    /// <param name="operationUser"></param>
    /// <param name="operation"></param>
    public static Dictionary<string, string> GetTagsForRfmOperation(Item dog, Item dogUser,
        DateTime operationDate, Item operationUser, Operation operation)
    {
        
        DogovorInfo di = new DogovorInfo(dog);
        string dogNumber = di.StringNumber;
        
        Dictionary<string, string> tags = new Dictionary<string, string>();
        AddTagForCurrentDate(tags);
        AddTagsForOperationDate(tags, operationDate);
        AddTagDate(tags, di.CreationDate); // Выставляет все формы даты + oFirstDate тег д ля даны договора
        AddTagDogovorNumber(tags, di);
        AddTagForFizLico(tags, di, di.Client, di.CompanySignInfo, null, "");

        AddTagsCompany(tags, di, dogUser, false, true);

        // Operation user tags use the "09" suffix, so they do not clash with the client or company
        // tags.
        AddTagsForUser(tags, "09", operationUser, di.CompanyId);
        
        // Для закупки , отсылки, завершения. После заключения его теги подставляются. Дополнительное соглашение на прологнацию не имеет операции (нет в алгоритме)
        if (operation != null)
        {
            tags.Add("oSum", PrintedSumm(operation.Sum));
            tags.Add("kop_oSum", PrintedSummWithKop(operation.Sum));
            tags.Add("oSumWriting", PrintedLetterSum(operation.Sum));
            tags.Add("kop_oSumWriting", PrintedLetterSummWithKop(operation.Sum));
        }

        string dealMessage_1 = "";
        string dealMessage_2 = "";
        string dealMessage_3 = "";
        // Message lines are filled only for an unusual-deal operation with one of the three listed
        // qualification codes. Otherwise all three tags are empty strings, but they are still
        // present.
        if (di.ContractOtherFields.RfmOperationType == "необычная сделка")
        {
            switch (di.ContractOtherFields.RfmOperationQualification)
            {
                // сообщение о подозрительной операциии
                case "код 1112":
                    dealMessage_1 = "Передача клиентом поручения об осуществлении операции через представителя (посредника), ";
                    dealMessage_2 = "если представитель (посредник) выполняет поручение клиента без вступления в прямой (личный) контакт с организацией";
                    break;
                // The long message is split across three tags, probably to fit template lines.
                case "код 1181":
                    dealMessage_1 = "Поручение клиента перечислить полученные по операции (сделке) денежные средства на счет клиента, отличный от счета, ";
                    dealMessage_2 = "указанного в договоре, в том числе на счет в банк– нерезидент, либо на свой счет в банке, отличном от банка, из которого ";
                    dealMessage_3 = "первоначально поступили средства для проведения данной сделки, либо на счет третьего лица, не являющегося стороной по сделке";
                    break;
                case "код 1194":
                    dealMessage_1 = "Осуществление расчетов между сторонами сделки с использованием расчетных счетов третьих лиц";
                    break;
            }

        }

        tags.Add("dealMessage_1", dealMessage_1);
        tags.Add("dealMessage_2", dealMessage_2);
        tags.Add("dealMessage_3", dealMessage_3);


        return tags;
    }



}
