/*
 * Computes the peny owed on each qualifying calculation as of a payment date, using two start days
 * and two daily percents from Config. Execute first checks those settings, then narrows the list
 * through FilterCalculationForPeny. For each remaining calculation it picks a start date, counts
 * the overdue days and applies one of two summing methods. It emits a CalculatedPeny only when the
 * amount is positive. Nothing is written back to the calculations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Calculations;
using DRADELIN.Base.PaymentCategories;

namespace DRADELIN.Base.Money.Peny
{
    /// <summary>
    /// Рассчитывает пеню
    /// </summary>
    public class CalculationPeny
    {
        /// <summary>
        /// Выполняет расчет пени
        /// Для расчета пени обязательно использовать корректные начисления (проведение не важно)
        /// </summary>
        /// <param name="paymentDate">Дата платежа, на которую необходимо выполнить расчет пени</param>
        /// <param name="calculations">Начисления, на которые выполняется расчет пени. Учитываются только начисления на приход</param>
        /// <param name="categoryPenyIds">Коллекция идентификаторов категорий, которые следует фильтровать для расчета пени</param>
        /// <returns></returns>
        public static List<CalculatedPeny> Execute(DateTime paymentDate, List<CalculationInfo> calculations, List<long> categoryPenyIds)
        {
            var dayAcrual1 = Config.StartDayAccrualPeny1;
            var dayAcrual2 = Config.StartDayAccrualPeny2;

            var percent1 = Config.CalculatedPenyPercent1;
            var percent2 = Config.CalculatedPenyPercent2;

            // Accepted settings: both percents ≥ 0, the first day ≥ 1, and the second day either 0
            // or greater than the first. For example, 10/30 and 10/0 pass, while 10/10 throws.
            if (percent1 < 0 || percent2 < 0)
                throw new Exception(@"Процент пени должен быть больше или равен 0");

            if (dayAcrual1 < 0 || dayAcrual2 < 0)
                throw new Exception(@"Дни начисления пени должны быть больше нуля");

            if (dayAcrual1 < 1)
                throw new Exception(@"Первый интервал должен быть больше или равен 1");

            if (dayAcrual1 >= dayAcrual2 && dayAcrual2 != 0)
                throw new Exception(@"Второй интервал начисления пени должен быть больше первого");

            var returnVal = new List<CalculatedPeny>();

            // Where/ToList builds a new list, so reassigning the parameter leaves the caller's
            // list untouched.
            calculations = FilterCalculationForPeny(calculations, categoryPenyIds);

            foreach (var cur in calculations)
            {
                // Precedence for the start date is LastAccrualPenyDate, then AmountIntervalBegin,
                // then AccountingDate. MinSystemDate marks a date that is not set.
                DateTime startDate = cur.AccountingDate;
                if (cur.AmountIntervalBegin != OBBELOR.Libs.DateTime2.MinSystemDate)
                    startDate = cur.AmountIntervalBegin;
                if (cur.LastAccrualPenyDate != OBBELOR.Libs.DateTime2.MinSystemDate)
                    startDate = cur.LastAccrualPenyDate;

                // .Days counts whole days and drops any partial day. A payment on or before the
                // start date gives 0 or fewer days, and that calculation is skipped.
                int days = (paymentDate - startDate).Days;

                if (days > 0)
                {
                    double penySum = 0;
                    // The charged base is ToPaymentSum or Sum, depending on TypeTaxableSumPeny.
                    double sumCalculatedPeny = Config.TypeTaxableSumPeny == TypeTaxableSum.ToPayment
                     ? cur.ToPaymentSum : cur.Sum;

                    if (Config.PenyCalculationMethod == CalculationMethodPeny.SumInterval)
                    {
                        //Сложение пени в соответствии с интервалами

                        double sum1days = 0;
                        double sum2days = 0;
                        int intDay2 = 0;
                        // Worked example with start days 10/30, percents 0.1/0.2, base 1000 and
                        // days 40: intDay2 = 40-30+1 = 11, so sum2 = 11*2 = 22. The first interval
                        // then gets 40-10+1-11 = 20 days, so sum1 = 20*1 = 20, and the total is
                        // 42.
                        if (dayAcrual2 != 0 && days >= dayAcrual2)
                        {
                            intDay2 = days - dayAcrual2 + 1;
                            sum2days = intDay2 * (sumCalculatedPeny * (double)percent2 / 100);
                        }

                        // When days is below dayAcrual1, nothing accrues, penySum stays 0 and no
                        // row is emitted.
                        if (dayAcrual1 != 0 && days >= dayAcrual1)
                            sum1days = (days - dayAcrual1 + 1 - intDay2) * (sumCalculatedPeny * (double)percent1 / 100);

                        penySum = sum1days + sum2days;
                    }
                    else
                    {
                        //Сложение пени
                        if (dayAcrual1 != 0 && days >= dayAcrual1)
                            penySum = (days - dayAcrual1 + 1) * (sumCalculatedPeny * (double)percent1 / 100);

                        // Once the second start day is reached, this assignment replaces the first
                        // one. The whole span from dayAcrual1 is then charged at percent2: with
                        // the example above, 31*2 = 62.
                        if (dayAcrual2 != 0 && days >= dayAcrual2)
                            penySum = (days - dayAcrual1 + 1) * (sumCalculatedPeny * (double)percent2 / 100);
                    }


                    // Zero amounts are dropped, so a percent of 0 or too few overdue days produces
                    // no entry.
                    if (penySum > 0)
                        returnVal.Add(new CalculatedPeny
                        {
                            DelayDate = startDate,
                            PaymentDate = paymentDate,
                            ToPaymentSum = sumCalculatedPeny,
                            PenySum = penySum,
                            MoneyDescription = cur.MoneyDescription,
                            CalculationDate = cur.AccountingDate,
                            DelayDays = days,
                            LinkedCalculationId = cur.Id
                        });
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Фильтрует начисления для пени
        /// По категориям, по приходу и сумме к оплате
        /// </summary>
        /// <param name="calculations"></param>
        /// <param name="categoryPenyIds"></param>
        /// <returns></returns>
        public static List<CalculationInfo> FilterCalculationForPeny(List<CalculationInfo> calculations, List<long> categoryPenyIds)
        {
            //для расчета уже пени не считаем, независисмо от конфигурации
            return calculations.Where(x => x.Direction == MoneyDirection.In && categoryPenyIds.Contains(x.CategoryId) && x.CategoryId != PaysStandartCategories.DogovorPeny && x.ToPaymentSum > 0).ToList();
        }
    }
}
