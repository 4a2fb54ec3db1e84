/*
 * Parses a gradient formula into a list of intervals, each covering a number of payment periods
 * with a share of 100 percent, and then maps a payment number to its interval. The constructor can
 * first pick one sub-formula from a '|'-separated keyed set by comparing keys against the
 * contract's current rate. It then splits the chosen text on ';' into "percent-length" pairs and
 * turns each length into a month count. The last interval gets whatever remains of 100.
 * GetInterval reads the same Intervals list in order, adding up month counts until the requested
 * payment number is covered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.FinTech.PaymentGraph
{
    /// <summary>
    /// Класс обработчик фомрулы градиента
    /// </summary>
    public class GradientFormula
    {
        /// <summary>
        /// Обработанный интервалы формулы градиента
        /// </summary>
        public List<GradientIntervalInfo> Intervals = new List<GradientIntervalInfo>();

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="formula">Формула градиента. 16-81;(1.66)-12</param>
        /// <param name="countPerdiods">Количество периодов</param>
        /// <param name="currentPercent">Текущая процентная ставка договора</param>
        public GradientFormula(string formula, int countPerdiods, decimal currentPercent)
        {
            // A null or empty formula is rejected before any parsing.
            if (string.IsNullOrEmpty(formula))
            {
                throw new Exception("не задана формула градиента");
            }

            string usedFormula = "";
            var formulas = new List<KeyValuePair<decimal, string>>();

            // The keyed form looks like "20%16-4;x-4|40%10-2;x-2", where each part is
            // "key%formula". Text that yields a single part, even one ending in '|', is used as a
            // plain formula.
            string[] formulasParts = formula.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            if (formulasParts.Length > 1)
            {
                foreach (string formulaPart in formulasParts)
                {
                    // Each keyed part must split on '%' into exactly two non-empty pieces, or the
                    // whole formula is rejected.
                    string[] keyPart = formulaPart.Split(new char[] { '%' }, StringSplitOptions.RemoveEmptyEntries);
                    if (keyPart.Length == 2)
                    {
                        decimal keyPercent = CommonTools.GetDecimal(keyPart[0].Replace("%", ""), 0);
                        // A part whose key GetDecimal turns into zero or less is dropped without
                        // an error, unlike a malformed part.
                        if (keyPercent > 0)
                        {
                            formulas.Add(new KeyValuePair<decimal, string>(keyPercent, keyPart[1]));
                        }
                    }
                    else
                    {
                        throw new Exception("некорретный формат формулы градиента, отсутствует процент градиента");
                    }
                }

                // Keys are sorted in ascending order and the first key at or above currentPercent
                // wins. With keys 20 and 40, a current rate of 25 selects the 40 formula and a
                // rate of 20 selects the 20 formula. If every key is below the current rate, First
                // throws InvalidOperationException.
                formulas = formulas.OrderBy(x => x.Key).ToList();
                var formulaOrigin = formulas.Where(x => x.Key >= currentPercent).First();
                usedFormula = formulaOrigin.Value;
            }
            else
            {
                usedFormula = formula;
            }

            // Each ';' item is "percent-length". Splitting on '-' must give exactly two pieces, so
            // a negative number or an extra dash ends in the "ошибочное выражение" exception.
            string[] items = usedFormula.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string interval in items)
            {
                string[] intervalItems = interval.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);
                if (intervalItems.Length == 2)
                {
                    bool isStatic = false;
                    decimal intervalPercent = 0;

                    // An "x" percent, in any case, leaves intervalPercent at 0. This only has an
                    // effect on intervals other than the last, because the last total is
                    // recomputed below.
                    if (intervalItems[0].Trim().ToLower() != "x")
                    {
                        string sIntervalPercentForParse = intervalItems[0].Trim();
                        // A percent in parentheses is a fixed per-period value rather than a share
                        // of the total. "(1.66)" loses its first character and then its last,
                        // leaving "1.66", and the interval is marked static.
                        if (sIntervalPercentForParse.StartsWith("(") && sIntervalPercentForParse.EndsWith(")"))
                        {
                            sIntervalPercentForParse = sIntervalPercentForParse.Substring(1, sIntervalPercentForParse.Length - 1);
                            sIntervalPercentForParse = sIntervalPercentForParse.Substring(0, sIntervalPercentForParse.Length - 1);
                            isStatic = true;
                        }

                        // GetDecimal is called without a default here, and a result of
                        // decimal.MinValue is treated as an unparsable percent.
                        intervalPercent = CommonTools.GetDecimal(sIntervalPercentForParse);
                        if (intervalPercent == decimal.MinValue)
                        {
                            throw new Exception("некорретный процент в интервале");
                        }
                    }

                    // A length in brackets, such as "[6]", is an absolute month count. Any other
                    // length is a divider of countPerdiods.
                    if (intervalItems[1].Contains("[")
                        && intervalItems[1].Contains("]"))
                    {
                        int partCountMonth = CommonTools.GetInt(intervalItems[1].Replace("[", "").Replace("]", ""), 0);
                        if (partCountMonth > 0)
                        {
                            if (isStatic == false)
                            {
                                // Static intervals keep TotalPercent at 0, so they add nothing to
                                // the sum that sets the last interval.
                                Intervals.Add(
                                new GradientIntervalInfo()
                                {
                                    CountMonth = partCountMonth,
                                    TotalPercent = intervalPercent,
                                }
                            );
                            }
                            else
                            {
                                Intervals.Add(
                                new GradientIntervalInfo()
                                {
                                    CountMonth = partCountMonth,
                                    StaticPeriodPercent = intervalPercent,
                                    UseStaticPeriodPercent = true
                                }
                            );
                            }
                        }
                        else
                        {
                            throw new Exception("некорректное количество месяцев в интервале");
                        }
                    }
                    else
                    {
                        // With 12 periods, "30-4" gives 12 / 4 = 3 months. A divider that does not
                        // split the period count evenly, such as 5, throws instead of rounding.
                        int partDivider = CommonTools.GetInt(intervalItems[1], 0);
                        if (partDivider > 0)
                        {
                            if (countPerdiods % partDivider == 0)
                            {
                                if (isStatic == false)
                                {
                                    Intervals.Add(
                                    new GradientIntervalInfo()
                                    {
                                        CountMonth = countPerdiods / partDivider,
                                        TotalPercent = intervalPercent,
                                    }
                                );
                                }
                                else
                                {
                                    Intervals.Add(
                                    new GradientIntervalInfo()
                                    {
                                        CountMonth = countPerdiods / partDivider,
                                        StaticPeriodPercent = intervalPercent,
                                        UseStaticPeriodPercent = true
                                    }
                                );
                                }
                            }
                            else
                            {
                                throw new Exception("недопустимое количество месяцев в интервале");
                            }
                        }
                        else
                        {
                            throw new Exception("некорректное количество месяцев в интервале");
                        }
                    }
                }
                else
                {
                    throw new Exception("ошибочное выражение в формуле градиента");
                }
            }

            // The last interval's parsed percent is replaced by 100 minus the totals of all
            // earlier intervals. For "30-4;x-2" over 12 periods the intervals become 3 months at
            // 30 and 6 months at 70. Month counts are not checked against countPerdiods.
            if (Intervals.Count > 1)
            {
                var lastInterval = Intervals.Last();
                decimal sumIntervalPercent = 0;
                for (int i = 0; i < Intervals.Count - 1; i++)
                {
                    sumIntervalPercent += Intervals[i].TotalPercent;
                }
                lastInterval.TotalPercent = 100 - sumIntervalPercent;
            }

            // With two or more intervals the recomputed totals always add up to exactly 100 in
            // decimal arithmetic. This check can therefore only fail for a single interval, such
            // as "50-1" or any single static interval.
            if (Intervals.Sum(x => x.TotalPercent) != 100)
            {
                throw new Exception("сумма процентов не равна 100");
            }
        }

        /// <summary>
        /// Получить интервал для платежа
        /// </summary>
        /// <param name="monthIndex">номер платежа</param>
        /// <returns>интервал градиента</returns>
        public GradientIntervalInfo GetInterval(int monthIndex)
        {
            // Payment numbers are 1-based and matched against running month totals. For intervals
            // of 3 and 6 months, payments 1–3 get the first interval and 4–9 the second. A number
            // of 0 or below lands in the first interval.
            int month = 0;

            for (int i = 0; i < Intervals.Count; i++)
            {
                GradientIntervalInfo interval = Intervals[i];
                month += interval.CountMonth;
                if (monthIndex <= month)
                {
                    return interval;
                }
            }

            // A number past the summed months, such as 10 in that example, throws.
            throw new Exception($"интервал для номера платежа {monthIndex} не найден");
        }
    }
}
