/*
 * Turns a contract record into a tariff and derives its percents, annual rates and payment amounts
 * from it. GetTarif reads the record's properties and passes them to the constructor, which only
 * stores them. Each derived property first checks whether a payment graph is attached: if one is,
 * values come from the graph's settings; if not, they are computed from the stored percents, the
 * optional custom percent and configuration switches. Nothing is cached, so every read recomputes
 * its value and reads the configuration again. Many properties build on one another: DayPercent,
 * PeriodPercent and CountPeriods feed the annual rates, the daily pay and the minimum and period
 * payments.
 */
using System;
using System.Data;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base;
using DRADELIN.Base.Utils;
using DRADELIN.Base.FinTech;
using DRADELIN.Base.FinTech.PaymentGraph;
using DRADELIN.Base.Auto;

namespace DRADELIN.Common.Tarifs
{
    /// <summary>
    /// Тариф
    /// </summary>
    public class Tarif
    {
        /// <summary>
        /// Тариф при описании договора
        /// </summary>
        /// <param name="dog"></param>
        /// <param name="documentsPackName"></param>
        /// <returns></returns>
        public static Tarif GetTarif(Item dog, string documentsPackName = "")
        {
            // A null record gives a null tariff rather than an exception, so callers must check
            // the result before reading any property.
            if (dog != null)
            {
                // The contract info built from the record supplies the creation date, the custom
                // percent and the current payment graph. It is also kept as _contract, and
                // DogovorPeriodPay uses it to detect parent contracts and prolongations.
                RennoLio.Dogovor.DogovorInfo cInfo = new RennoLio.Dogovor.DogovorInfo(dog);

                // Arguments are positional. Property 72 becomes the contract sum, property 71 the
                // period percent, and property 81 the count of periods after Convert.ToInt32,
                // which throws on values outside Int32. The car type is parsed from the auto_type
                // string. The pack name is the given argument unless it is null or empty,
                // otherwise the record's Description. A property whose runtime type differs from
                // its cast throws InvalidCastException.
                return new Tarif(cInfo
                    , cInfo.CreationDate
                    , ((IntegerProperty)dog.Properties[72L]).TypedValue
                    , ((DoubleProperty)dog.Properties[71L]).TypedValue
                    , ((DoubleProperty)dog.AliasProperties["dayPercent"]).TypedValue
                    , ((DoubleProperty)dog.AliasProperties["LegalPeriodDayPercent"]).TypedValue
                    , cInfo.CustomPercent
                    , System.Convert.ToInt32(((IntegerProperty)dog.Properties[81L]).TypedValue)
                    , ((IntegerProperty)dog.Properties[DRADELIN.Base.Dogovors.DogovorFields.FILIAL]).TypedValue
                    , CarTypes.GetCarTypeByStringIndex(dog.AliasProperties["auto_type"].StringValue)
                    , !String.IsNullOrEmpty(documentsPackName)?documentsPackName: dog.Description
                    , cInfo.CurrentPaymentGraph);
            }
            return null;
        }

        #region Internal fields and properties
        /// <summary>
        /// Информация о договоре
        /// на основе которой получен тариф
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        private RennoLio.Dogovor.DogovorInfo _contract;

        /// <summary>
        /// Дата открытия договор, на основе которого производится расчет
        /// </summary>
        protected DateTime _openedDate = OBBELOR.Libs.DateTime2.MinSystemDate;

        /// <summary>
        /// Наименование пакета документов
        /// </summary>
        protected string _docPackName = "";

        /// <summary>
        /// Настраиваемые проценты
        /// </summary>
        protected CustomPercent _customPercent;

        /// <summary>
        /// График платежей
        /// </summary>
        protected PaymentGraphInfo _paymentGraph;

        /// <summary>
        /// Идентификатор филиала
        /// </summary>
        protected Int64 _filialId = -1;

        /// <summary>
        /// Класс автомобиля
        /// </summary>
        protected CarTypes.CarType _carType;

        /// <summary>
        /// Количество периодов
        /// </summary>
        protected Int32 _countPeriods;

        /// <summary>
        /// Процент начисления в день
        /// </summary>
        protected Double _dayPercent;

        /// <summary>
        /// Процент начисления за период
        /// </summary>
        protected Double _periodPercent;

        /// <summary>
        /// Процент начисления в день для льготного периода
        /// </summary>
        private Double _legalPeriodDayPercent;
        #endregion

        /// <summary>
        /// Тариф
        /// </summary>
        public Tarif(RennoLio.Dogovor.DogovorInfo contract, DateTime openedDate, Int64 summ, Double periodPerscnt, Double dayPercent, Double legalPeriodDayPercent, CustomPercent customPercent, Int32 countPeriods, Int64 filialid, CarTypes.CarType carType, string docPackName, PaymentGraphInfo paymentGraph)
        {
            // Values are stored without any check. A null customPercent or paymentGraph is allowed
            // and selects the fallback branches in the derived properties. Note that summ, the
            // third parameter, lands in _dogovorSumm.
            _contract = contract;
            _openedDate = openedDate;
            _periodPercent = periodPerscnt;
            _customPercent = customPercent;
            _dayPercent = dayPercent;
            _legalPeriodDayPercent = legalPeriodDayPercent;
            _dogovorSumm = summ;
            _countPeriods = countPeriods;
            _filialId = filialid;
            _carType = carType;
            _docPackName = docPackName;
            _paymentGraph = paymentGraph;
        }

        #region Properties (public)
        /// <summary>
        /// Дата открытия договор, на основе которого производится расчет
        /// </summary>
        public DateTime OpenedDate
        {
            get { return _openedDate; }
        }

        /// <summary>
        /// Наименование пакета документов
        /// </summary>
        public string DocPackName
        {
            get { return _docPackName; }
        }

        /// <summary>
        /// Класс автомобиля
        /// </summary>
        public CarTypes.CarType CarType
        {
            get { return _carType; }
        }

        /// <summary>
        /// Филиал
        /// на основе которого получен тариф
        /// </summary>
        public Int64 FilialId
        {
            get { return _filialId; }
        }

        /// <summary>
        /// Получить количество периодов, на основании количества дней договора
        /// </summary>
        public Int32 CountPeriods 
        { 
            get 
            {
                Int32 countPeriods = 0;

                // An attached graph overrides the stored count. Every property that divides by
                // CountPeriods therefore depends on which of the two sources is active.
                if (_paymentGraph == null)
                {
                    countPeriods = _countPeriods;
                }
                else
                {
                    // With a graph, the count comes from the graph settings, and FullPeriodString
                    // words it as a number of months rather than days.
                    countPeriods = _paymentGraph.GraphSettings.CountPeriods;

                }
                return countPeriods;
            } 
        }

        /// <summary>
        /// Процент начисления в день
        /// </summary>
        public Double DayPercent
        {
            get 
            { 
                Double dayPercent = 0;

                // Without a graph or a custom percent, the stored day percent is returned as is.
                // With a custom percent, the day percent is derived from PeriodPercent, and that
                // call itself goes through CustomPercent.CalcSum.
                if (_paymentGraph == null)
                {
                    if (_customPercent == null)
                    {
                        dayPercent = _dayPercent;
                    }
                    else
                    {
                        // A count of zero leaves the result at 0 and avoids dividing by zero. For
                        // example, a period percent of 15 over 30 periods gives 0.5.
                        if (CountPeriods > 0)
                        {
                            // Math.Round with only a digit count uses banker's rounding (to even),
                            // unlike the away-from-zero rounding used for the graph branch below.
                            dayPercent = Math.Round(PeriodPercent / CountPeriods , 5);
                        }
                    }
                }
                else
                {
                    // The graph's day percent is rounded to 3 decimals, for example 0.12345
                    // becomes 0.123. NotRoundFloatDogovorDaylyPercent returns the same graph value
                    // without this rounding.
                    dayPercent = (Double)(Math.Round((double)_paymentGraph.GraphSettings.DayPercent,3, MidpointRounding.AwayFromZero));
                }
                return dayPercent;
            } 
        }

        /// <summary>
        /// Количество дней в году
        /// </summary>
        public int DaysInYear
        {
            get 
            {
               // This is a fixed 365 that ignores leap years. DaysInCurrentYear is the
               // calendar-aware alternative.
               return 365; 
            }
        }

        /// <summary>
        /// Количество дней в текущем календарном году
        /// </summary>
        public int DaysInCurrentYear
        {
            get 
            {
                // The Dec 31 day-of-year of the opening year is 366 in a leap year and 365
                // otherwise. An opened date that is not after the minimum system date, such as the
                // field's default, falls back to 365.
                if (OpenedDate > OBBELOR.Libs.DateTime2.MinSystemDate)
                {
                    DateTime openedDate = OpenedDate;
                    openedDate = new DateTime(openedDate.Year, 12, 31);
                    return openedDate.DayOfYear;
                }
                else
                {
                    return DaysInYear;
                }
            }
        }

        /// <summary>
        /// Полная стоимость кредита (ПСК) в процентах годовых
        /// </summary>
        public Double PSK
        { 
            get 
            { 
                Double pskValue = 0;

                // With no graph, the setting value selects the formula. YearPercent uses the same
                // table of codes but its own setting, so the two results can differ.
                if (_paymentGraph == null)
                {
                    //Т.к. используется различные способы определения процента за год
                    //то для определения ПСК пользуемся таким же способом
                    Double DPercent = this.DayPercent;
                    // Both percents are computed up front even though each case uses only one of
                    // them. With a custom percent this means CalcSum runs on every read.
                    Double PPercent = this.PeriodPercent;
                    string pskCalcType = RennoLio.Config.PSKCalcType;
                    switch (pskCalcType)
                    {
                        // как определено в настройках
                        case "0":
                            // Code 0: the day percent times 365. For example, 0.5 × 365 = 182.5.
                            pskValue = Math.Round(DPercent * DaysInYear, 3, MidpointRounding.AwayFromZero);
                            break;
                        case "1":
                            // Code 1: the period percent is spread evenly over the periods and
                            // then scaled to 365 days. For example, 15 / 30 = 0.5, and 0.5 × 365 =
                            // 182.5. Zero periods leave 0.
                            if (CountPeriods > 0)
                            {
                                pskValue = Math.Round((PPercent / CountPeriods) * DaysInYear, 3, MidpointRounding.AwayFromZero);
                            }
                            break;
                        case "2":
                            // Code 2 takes the month-based calculation, which branches on the
                            // period count.
                            pskValue = YearPercentByMonth;
                            break;
                        case "3":
                            // Code 3 scales by 30 × 12.167 = 365.01 days. For example, a day
                            // percent of 0.5 gives 182.505.
                            pskValue = Math.Round(DPercent * 30* 12.167, 3, MidpointRounding.AwayFromZero);
                            break;
                        case "5":
                            // Code 5 is code 0 with the calendar-aware day count, so a contract
                            // opened in a leap year gets 366 days.
                            pskValue = Math.Round(DPercent * DaysInCurrentYear, 3, MidpointRounding.AwayFromZero);
                            break;
                        case "6":
                            if (CountPeriods > 0)
                            {
                                // Code 6 is code 1 with the calendar-aware day count.
                                pskValue = Math.Round((PPercent / CountPeriods) * DaysInCurrentYear, 3, MidpointRounding.AwayFromZero);
                            }
                            break;
                        default:
                            // Any other value falls back to the code 0 formula. That includes "4"
                            // and a null setting, because a null string switch reaches default.
                            pskValue = Math.Round(DPercent * DaysInYear, 3, MidpointRounding.AwayFromZero);
                            break;
                    }
                }
                else
                {
                    // With a graph, its PSK is taken unrounded and unchanged. YearPercent reads
                    // the graph settings' YearPercent instead, so the two are separate values.
                    pskValue = (Double)_paymentGraph.PSK;
                }
                return pskValue;
            } 
        }

        /// <summary>
        /// Процент за год
        /// </summary>
        public Double YearPercent
        {
            get
            {
                Double yearPercent = 0;

                if (_paymentGraph == null)
                {

                    Double DPercent = this.DayPercent;
                    Double PPercent = this.PeriodPercent;
                    // Same formula table as PSK, keyed by the YearPercentCalcType setting. See the
                    // PSK cases for worked numbers.
                    string yearType = RennoLio.Config.YearPercentCalcType;
                    switch (yearType)
                    {
                        case "0":
                            yearPercent = Math.Round(DPercent * DaysInYear, 3, MidpointRounding.AwayFromZero);
                            break;
                        case "1":
                            if (CountPeriods > 0)
                            {
                                yearPercent = Math.Round((PPercent / CountPeriods) * DaysInYear, 3, MidpointRounding.AwayFromZero);
                            }
                            break;
                        case "2":
                            yearPercent = YearPercentByMonth;
                            break;
                        case "3":
                            yearPercent = Math.Round(DPercent * 30 * 12.167, 3, MidpointRounding.AwayFromZero);
                            break;
                        case "5":
                            yearPercent = Math.Round(DPercent * DaysInCurrentYear, 3, MidpointRounding.AwayFromZero);
                            break;
                        case "6":
                            if (CountPeriods > 0)
                            {
                                yearPercent = Math.Round((PPercent / CountPeriods) * DaysInCurrentYear, 3, MidpointRounding.AwayFromZero);
                            }
                            break;
                        default:
                            yearPercent = Math.Round(DPercent * DaysInYear, 3, MidpointRounding.AwayFromZero);
                            break;
                    }
                }
                else
                {
                    // With a graph, the graph settings' annual percent is returned without
                    // rounding.
                    yearPercent = (Double)_paymentGraph.GraphSettings.YearPercent;
                }
                return yearPercent;
            }
        }

        /// <summary>
        /// Рассчитать значение процентов за год. 
        /// Данный метод исчисляет проценты на основании процентов за месяц
        /// </summary>
        public Double YearPercentByMonth
        {
            get 
            { 
                Double yearPercent = 0;
                if (_paymentGraph == null)
                { 
                    Double DPercent = this.DayPercent;
                    Double PPercent = this.PeriodPercent;
                    int countPeriods = CountPeriods;

                    // Here the period count is read as a number of days. Periods of 14, 7 and 30
                    // days are annualised by multiplying the period percent by 26, 52 and 12. For
                    // example, 10% per 14 days gives 260. Any other count falls back to day
                    // percent × 365.
                    switch (countPeriods)
                    {
                        //Если график платежей ровно 2 недели (14 дней)
                        case 14:
                            yearPercent = Math.Round(PPercent * Convert.ToInt32(26), 3, MidpointRounding.AwayFromZero);
                            break;
                        case 7:
                            yearPercent = Math.Round(PPercent * Convert.ToInt32(52), 3, MidpointRounding.AwayFromZero);
                            break;
                        default:
                            if (countPeriods == 30)
                            {
                                yearPercent = Math.Round(PPercent * 12, 3, MidpointRounding.AwayFromZero);
                            }
                            else
                            {
                                // A count such as 45 takes this branch. With a custom percent,
                                // DayPercent is then PeriodPercent / 45 rounded to 5 decimals.
                                yearPercent = Math.Round(DPercent * DaysInYear, 3, MidpointRounding.AwayFromZero);
                            }
                            break;
                    }
                }
                else
                {
                    // With a graph this gives the same value as YearPercent.
                    yearPercent = (Double)_paymentGraph.GraphSettings.YearPercent;
                }
                return yearPercent;
            } 
        }

        /// <summary>
        /// Процент начисления за период
        /// </summary>
        public Double PeriodPercent
        { 
            get
            {
                Double percent = 0;

                // Without a graph or a custom percent, only a positive stored percent is used.
                // Zero and every negative value, including -1, give 0.
                if (_paymentGraph == null)
                {
                    if (_customPercent == null)
                    {
                        if (_periodPercent > 0)
                        {
                            percent = _periodPercent;
                        }
                        else
                        {
                            if (_periodPercent == -1)
                            {
                                percent = 0;
                            }
                        }
                    }
                    else
                    {
                        // With a custom percent, CalcSum turns the contract sum and the period
                        // count into an amount. CommonTools.GetPercent then expresses that amount
                        // relative to the contract sum.
                        Double calced = _customPercent.CalcSum(DogovorSumm, CountPeriods, false);

                        percent = CommonTools.GetPercent(DogovorSumm, calced);
                    }
                }
                else
                {
                    // With a graph, PeriodPercentForCalc from the graph settings is used
                    // unrounded.
                    percent = (Double)_paymentGraph.GraphSettings.PeriodPercentForCalc;
                }
                return percent;
            }
        }

        /// <summary>
        /// Вывести строку с полным количеством дней
        /// в формате Количество (текстовый вид) день
        /// </summary>
        public String FullPeriodString
        { 
            get
            {
                String str = "";
                // The count is written as digits and then in words in parentheses. With a graph
                // the unit word comes from the month-count helper; without one, from the
                // calendar-day helper.
                if (_paymentGraph != null)
                {
                    str = CountPeriods + " (" + OBBELOR.Libs.Text.Morfology.ConvertNumericToText(CountPeriods).Trim() + ") " + CommonTools.GetMonthCountString(CountPeriods);
                }
                else
                {
                    str = CountPeriods + " (" + OBBELOR.Libs.Text.Morfology.ConvertNumericToText(CountPeriods).Trim() + ")  календарных " + CommonTools.GetDaysCountString(CountPeriods);
                }
                return str;
            }
        }

        /// <summary>
        /// Тип периода
        /// </summary>
        public PayPeriodType PeriodType
        {
            get
            {
                // The result is Interval exactly when a graph is attached and Day otherwise.
                // GetMinPayValue only divides by the count when this is Day.
                PayPeriodType periodType = PayPeriodType.Day;

                if (_paymentGraph != null)
                {
                    periodType = PayPeriodType.Interval;
                }
                else
                {
                    periodType = PayPeriodType.Day;
                }
                return periodType;
            }
        }

        /// <summary>
        /// Количество периодов в строковом представлении
        /// </summary>
        public String PeriodString
        {
            get
            {
                // With a graph, its own period type and interval length describe the count.
                // Without one, this tariff's PeriodType (Day) and an interval length of 0 are
                // passed.
                return CommonTools.GetPeriodLengthString(CountPeriods, _paymentGraph?.GraphSettings.PeriodType ?? PeriodType, _paymentGraph?.GraphSettings.IntervalLength ?? 0);
            }
        }

        /// <summary>
        /// Вывести строку
        /// </summary>
        public String Title
        {
            get
            {
                String str = "";
                // An empty string is returned when there are no periods. Otherwise the period
                // percent is rounded to 5 decimals and formatted with the current culture, for
                // example "… (15%)".
                if (CountPeriods > 0)
                {
                    str = PeriodString + " (" + Math.Round(PeriodPercent, 5) + "%)";
                }
                return str;
            }
        }

        /// <summary>
        /// Сумма договора
        /// на основе которой получен тариф
        /// </summary>
        public Int64 DogovorSumm
        {
            get { return this._dogovorSumm; }
        }
        /// <summary>
        /// Сумма договора
        /// на основе которой получен тариф
        /// </summary>
        private Int64 _dogovorSumm = 0;

        /// <summary>
        /// Returns the minimum payment setting and reports through isPercent whether it is a
        /// percent of the contract sum. The first source is a percent config item matched by sum,
        /// pack name, filial, car type and stored count. The pack-level settings are used only when
        /// that source gives nothing positive. With a graph, there is no minimum.
        /// </summary>
        public double GetMinPayValue(out bool isPercent)
        {
            Double minSum = 0;
            isPercent = false;

            if (_paymentGraph == null)
            {
                //Пытаемся определить в соответствии с измененными настройками
                RennoLio.Config.PercentConfig.PercentItem percentItem = RennoLio.Config.PercentConfig.GetPercentItem(Convert.ToInt32(_dogovorSumm),
                    _docPackName, _filialId, _carType, Convert.ToInt32(_countPeriods));

                if (percentItem != null)
                {
                    minSum = percentItem.MinPayValue;
                    // Type 1 means the value is a percent of the contract sum, applied later by
                    // MinPay. Any type other than 1 or 2 keeps the value as a fixed amount.
                    if (percentItem.MinPayType == 1)
                    {
                        isPercent = true;
                    }
                    else
                    {
                        if (percentItem.MinPayType == 2)
                        {
                            // Type 2 multiplies the value by the rounded daily pay. For example, a
                            // value of 3 with a daily pay of 150 gives 450.
                            if (this.DogovorDaylyPay > 0)
                            {
                                minSum = this.DogovorDaylyPay * minSum;
                            }
                            else
                            {
                                // When the daily pay rounds to 0, the value is multiplied by the
                                // per-period percent rounded to 2 decimals instead. For example,
                                // 15 / 30 = 0.5, and 0.5 × 3 = 1.5. PeriodType is always Day here
                                // because there is no graph.
                                if (this.PeriodType == PayPeriodType.Day && this.CountPeriods > 0)
                                {
                                    minSum = Math.Round(this.PeriodPercent / this.CountPeriods, 2) * minSum;
                                }
                            }
                        }
                    }
                }

                //Определяем по классическому способу
                if (minSum <= 0)
                {
                    // The fallback runs when no config item matched or the item gave a
                    // non-positive value. Resetting isPercent drops a percent flag set by an item
                    // whose value was zero.
                    isPercent = false;
                    // The pack setting is parsed with GetDouble. A result of Double.MinValue or
                    // any negative value is clamped to 0.
                    minSum = CommonTools.GetDouble(RennoLio.Dogovor.Settings.MinDogovorPay(_docPackName));

                    if (minSum == Double.MinValue || minSum < 0)
                    {
                        minSum = 0;
                    }
                    // The pack's payment type setting follows the same codes as the config item:
                    // "1" means a percent, "2" is multiplied by the daily pay, and anything else
                    // is a fixed amount.
                    if (RennoLio.Dogovor.Settings.MinDogovorPayType(_docPackName) == "1")
                    {
                        isPercent = true;
                    }
                    else
                    {
                        if (RennoLio.Dogovor.Settings.MinDogovorPayType(_docPackName) == "2")
                        {
                            if (this.DogovorDaylyPay > 0)
                            {
                                minSum = this.DogovorDaylyPay * minSum;
                            }
                            else
                            {
                                if (this.PeriodType == PayPeriodType.Day && this.CountPeriods > 0)
                                {
                                    minSum = Math.Round(this.PeriodPercent / this.CountPeriods, 2) * minSum;
                                }
                            }
                        }
                        else
                        {
                            isPercent = false;
                        }
                    }
                }

            }
            else
            {
                // With a graph the minimum is 0 and isPercent stays false, so MinPay returns 0.
                minSum = 0;
            }
            return minSum;
        }

        /// <summary>
        /// Расчитать минимальный платеж
        /// </summary>
        public Double MinPay
        {
            get
            {
                Double pay = 0;

                Boolean isPercent = false;

                Double minPayLocal = GetMinPayValue(out isPercent);

                // A percent minimum is applied to the contract sum and passed through
                // Utils.GetRoundedSum. For example, a sum of 10000 with 5 gives 500 before that
                // rounding. A fixed minimum is returned unchanged.
                if (isPercent)
                {
                    pay = Utils.GetRoundedSum((Double)_dogovorSumm * minPayLocal / 100);
                }
                else
                {
                    pay = minPayLocal;
                }

                return pay;
            }
        }

        /// <summary>
        /// Расчитать общий платеж
        /// </summary>
        public Double DogovorPeriodPay
        {
            get
            {
                Double pay = 0;

                //Корректируем количество дней
                Boolean isCorrectedCount = false;
                // For the bilet packs, the "minus one day" setting switches to charging one period
                // less. When the "only for open" setting is also "1", contracts with a parent or
                // with any prolongation keep the full count. A null _contract also gets the
                // correction.
                if (DocPackName == "bilet" || DocPackName == "bilet_pts")
                {
                    if (RennoLio.Config.Bilet.Bilet_MinusOneDayToCalcPercent == "1")
                    {
                        if (RennoLio.Config.Bilet.Bilet_MinusOneDayToCalcPercentOnlyForOpen == "1" &&
                            this._contract != null &&
                            (this._contract.ParentContractId > 0 ||
                            (this._contract.ProlongationsInfo != null && this._contract.ProlongationsInfo.PList.Count > 0)))
                        {
                            //Корректировка не требуется. Это новый займ основанный на договоре пролонгации
                        }
                        else
                        {
                            isCorrectedCount = true;
                        }
                    }
                }
                // Same rule for the bilet2 packs, driven by their own pair of settings.
                if (DocPackName == "bilet2" || DocPackName == "bilet2_pts")
                {
                    if (RennoLio.Config.Bilet2.Bilet_MinusOneDayToCalcPercent == "1")
                    {
                        if (RennoLio.Config.Bilet2.Bilet_MinusOneDayToCalcPercentOnlyForOpen == "1" &&
                            this._contract != null &&
                            (this._contract.ParentContractId > 0 ||
                            (this._contract.ProlongationsInfo != null && this._contract.ProlongationsInfo.PList.Count > 0)))
                        {
                            //Корректировка не требуется. Это новый займ основанный на договоре пролонгации
                        }
                        else
                        {
                            isCorrectedCount = true;
                        }
                    }
                }
                if (isCorrectedCount)
                {
                    // The corrected pay is the unrounded daily pay times one period less, rounded
                    // to 2 decimals rather than through GetRoundedSum. For example, 50 × (30 − 1)
                    // = 1450.
                    return Math.Round(this.NotRoundFloatDogovorDaylyPay * (this.CountPeriods - 1),2);
                }
                else
                {
                    // Учитываем специальные договора (для спец. тарифов)
                    if (PeriodPercent > 0)
                    {
                        // Without the correction, the pay is the period percent of the contract
                        // sum. For example, 10000 × 15 / 100 = 1500 before GetRoundedSum. A zero
                        // percent leaves 0.
                        pay = Utils.GetRoundedSum((Double)_dogovorSumm * PeriodPercent / 100);
                    }
                    return pay;
                }
            }
        }

        /// <summary>
        /// Расчитать минимальный платеж
        /// </summary>
        public Double CalcPeriodPay(out Double minPay)
        {
            // The period pay is raised to the minimum when it is lower. For example, a pay of 400
            // against a minimum of 500 returns 500. The minimum is also handed back so callers can
            // tell whether the floor applied.
            minPay = MinPay;

            Double pay = DogovorPeriodPay;

            if (pay < minPay)
            {
                pay = minPay;
            }
            return pay;
        }

        /// <summary>
        /// Расчитать сумму дневного взноса
        /// </summary>
        public Int64 DogovorDaylyPay
        {
            get
            {
                // Math.Round with 0 digits uses banker's rounding, so 150.5 becomes 150 and 151.5
                // becomes 152. GetMinPayValue compares this rounded value with 0.
                return Convert.ToInt64(Math.Round(this.NotRoundFloatDogovorDaylyPay, 0));
            }
        }

        /// <summary>
        /// Расчитать сумму дневного взноса (вещественный тип 2 знака после запятой)
        /// </summary>
        public Double FloatDogovorDaylyPay
        {
            get
            {
                // The same unrounded daily pay, rounded to 2 decimals with banker's rounding.
                return Math.Round(this.NotRoundFloatDogovorDaylyPay, 2);
            }
        }

        /// <summary>
        /// Рассчитать дневной взнос без округления
        /// </summary>
        public Double NotRoundFloatDogovorDaylyPercent
        {
            get
            {
                double dogovorDaylyPercent = 0;

                if (_paymentGraph == null)
                {

                    // Setting "0" spreads the period percent over the periods. Setting "1" uses
                    // DayPercent, which with a custom percent is itself rounded to 5 decimals. Any
                    // other value, or a count of zero under "0", yields 0.
                    String dailyPayRoundType = RennoLio.Config.DaylyPayCalcType;
                    if (dailyPayRoundType == "0")
                    {
                        if (CountPeriods > 0)
                        {
                            dogovorDaylyPercent = (PeriodPercent / CountPeriods);
                        }
                        else
                        {
                            //Ничего не делаем. Ошибка
                        }
                    }
                    else
                    {
                        if (dailyPayRoundType == "1")
                        {
                            dogovorDaylyPercent = (DayPercent);
                        }
                        else
                        {
                            //Ничего не делаем. Ошибка
                        }
                    }
                }
                else
                {
                    // With a graph, the graph's day percent is used without the 3-decimal rounding
                    // that DayPercent applies.
                    dogovorDaylyPercent = (Double)_paymentGraph.GraphSettings.DayPercent;
                }

                return dogovorDaylyPercent;
            }
        }

        /// <summary>
        /// Рассчитать дневной взнос без округления
        /// </summary>
        public Double NotRoundFloatDogovorDaylyPay
        {
            get
            {
                double dogovorDaylyPay = 0;

                if (_paymentGraph == null)
                {

                    // Setting "0" gives sum × period percent / 100 / count, for example 10000 ×
                    // 0.15 / 30 = 50. Setting "1" gives sum × DayPercent / 100, for example 10000
                    // × 0.5 / 100 = 50. Any other value yields 0.
                    String dailyPayRoundType = RennoLio.Config.DaylyPayCalcType;
                    if (dailyPayRoundType == "0")
                    {
                        if (CountPeriods > 0)
                        {
                            dogovorDaylyPay = _dogovorSumm * (PeriodPercent / 100) / CountPeriods;
                        }
                        else
                        {
                            //Ничего не делаем. Ошибка
                        }
                    }
                    else
                    {
                        if (dailyPayRoundType == "1")
                        {
                            if (DayPercent > 0)
                            {
                                dogovorDaylyPay = _dogovorSumm * DayPercent / 100;
                            }
                        }
                        else
                        {
                            //Ничего не делаем. Ошибка
                        }
                    }
                }
                else
                {
                    // With a graph, the daily amount comes straight from the graph settings.
                    // DogovorPeriodPay and GetMinPayValue then work from that amount.
                    dogovorDaylyPay = (Double)_paymentGraph.GraphSettings.DaylyPay;
                }

                return dogovorDaylyPay;
            }
        }

        /// <summary>
        /// Процент указанный для льготного периода
        /// </summary>
        public double LegalPeriodDayPercent
        {
            get 
            {
                // Only a positive stored percent is used. Otherwise the pack's preferential-period
                // setting is read, defaulting to 0. Each read repeats the settings lookup.
                Double legalPeriodDayPercent = this._legalPeriodDayPercent;

                if (legalPeriodDayPercent <= 0)
                {
                    legalPeriodDayPercent = CommonTools.GetDouble(RennoLio.Dogovor.Settings.PreferentialPeriodDayPercent(this._docPackName), 0);
                }
                return legalPeriodDayPercent;
            }
        }

        /// <summary>
        /// Расчитать сумму дневного льготного взноса (вещественный тип 2 знака после запятой)
        /// </summary>
        public Double FloatDogovorLegalPeriodDaylyPay
        {
            get 
            {
                return Math.Round(this.NotRoundFloatDogovorLegalPeriodDaylyPay, 2);
            }
        }

        /// <summary>
        /// Рассчитать дневной льготный взнос без округления
        /// </summary>
        public Double NotRoundFloatDogovorLegalPeriodDaylyPay
        {
            get
            {
                double dogovorLegalPeriodPrecent_DaylyPay = this.FloatDogovorDaylyPay;

                // A positive preferential percent gives its own daily amount, for example 10000 ×
                // 0.3 / 100 = 30. Otherwise the regular unrounded daily pay is used, so the result
                // never falls to 0 only because no preferential percent is set.
                if (this.LegalPeriodDayPercent > 0)
                {
                    dogovorLegalPeriodPrecent_DaylyPay = _dogovorSumm * (this.LegalPeriodDayPercent) / 100;
                }
                else
                {
                    dogovorLegalPeriodPrecent_DaylyPay = this.NotRoundFloatDogovorDaylyPay;
                }
                return dogovorLegalPeriodPrecent_DaylyPay;
            }
        }

        /// <summary>
        /// Расчитать сумму дневного льготного взноса
        /// </summary>
        public Int64 DogovorLegalPeriodDaylyPay
        {
            get
            {
                // The default is the rounded regular daily pay. A positive preferential percent
                // replaces it with sum × percent / 100, rounded to a whole number with banker's
                // rounding.
                Int64 dogovorLegalPeriodDaylyPay = this.DogovorDaylyPay;

                if (this.LegalPeriodDayPercent > 0)
                {
                    dogovorLegalPeriodDaylyPay = dogovorLegalPeriodDaylyPay = Convert.ToInt64(Math.Round(_dogovorSumm * (this.LegalPeriodDayPercent) / 100, 0));
                }
                return dogovorLegalPeriodDaylyPay;
            }
        }
        #endregion
    }
}
