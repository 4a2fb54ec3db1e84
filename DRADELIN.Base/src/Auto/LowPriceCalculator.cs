/*
 * Projects a value that falls month by month from a list of dated starting sums, each with its own
 * monthly reduction percentage. CalculatePrice sorts the items and splits them. The latest item
 * dated on or before the calculation month becomes the current one; every earlier item is history.
 * Each history item is projected up to the month of the next item, and the current item is
 * projected up to the calculation month. Its final value is returned, and both series are joined
 * into the out list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Auto
{
   public class LowPriceCalculator
   {

      /// <summary>
      /// Расчет стоимости порученной стоимости.
      /// </summary>
      /// <param name="items">Исходное значение стоимости</param>
      /// <param name="calcToDate">Дата расчета стоимости страховки</param>
      /// <param name="prices">Коллекция стоимостей с даты начала располагающихся данных до даты окончания </param>
      /// <returns></returns>
      public static long CalculatePrice(List<LowPriceParams> items, DateTime calcToDate, out List<MarketPrice> prices)
      {
         prices = new List<MarketPrice>();
         //Проверка входного списка на валидные значения
         if (items == null || (items != null && items.Count == 0))
         {
            return 0L;
         }
         long retSum = 0;
         //изменияем дату расчета на первое значение месяца
         calcToDate = calcToDate.GetFirstDayOfMonth();
         List<LowPriceParams> itemsInLimit = new List<LowPriceParams>();
         //сортируем все стоимости по дате
         items = items.OrderBy(x => x.Date).ToList();
         // This ends as the latest item dated on or before calcToDate. Because calcToDate is moved
         // to the 1st, an item on 15 March with a calculation date in March falls after it and is
         // ignored, as is every later item.
         LowPriceParams firstOutLimitItem = null;
         foreach (var item in items)
         {
            if (item.Date <= calcToDate)
            {
               firstOutLimitItem = item;
               itemsInLimit.Add(firstOutLimitItem);
            }
            else
            {
               break;
            }
         }
         if (firstOutLimitItem != null)
         {
            itemsInLimit.Remove(firstOutLimitItem);
         }

         List<MarketPrice> tmpPrices = new List<MarketPrice>();
         for (int i = 0; i < itemsInLimit.Count; i++)
         {
            LowPriceParams current = itemsInLimit[i];
            long sum = current.Sum;
            DateTime currentDate = current.Date.GetFirstDayOfMonth();
            DateTime currentToDate = DateTime2.MinSystemDate;
            // Each history item runs until the day before the month of the next history item, or
            // of the current item when it is the last one.
            if ((i + 1) < itemsInLimit.Count)
            {
               DateTime nextDate = itemsInLimit[i + 1].Date.GetFirstDayOfMonth();
               currentToDate = nextDate.AddDays(-1);
            }
            else if (firstOutLimitItem != null)
            {
               DateTime firstOutLimitItemDate = firstOutLimitItem.Date.GetFirstDayOfMonth();
               currentToDate = firstOutLimitItemDate.AddDays(-1);
            }
            else
            {
               currentToDate = current.Date.GetLastDayOfMonth();
            }

            long currentDelta = 0L;
            // When an earlier projection already has an entry for this month, the new starting sum
            // replaces it and Delta covers the whole drop. Example: history items on 5 January at
            // 100 and 20 January at 90 leave one January entry with Sum 90 and Delta (100 - 90) +
            // 0 = 10.
            var existSum = tmpPrices.FirstOrDefault(x => x.Date == currentDate);
            if (existSum != null)
            {
               currentDelta = (existSum.Sum - current.Sum) + existSum.Delta;
               tmpPrices.Remove(existSum);
            }
            tmpPrices.Add(new MarketPrice() { Sum = current.Sum, Date = currentDate, Delta = currentDelta });
            // Steps one month at a time while the inclusive day span up to currentToDate is at
            // least GetCountDaysInMonth of currentToDate.
            while (currentDate < currentToDate && ((currentToDate - currentDate).TotalDays + 1 >= currentToDate.GetCountDaysInMonth()))
            {
               // The reduction comes from GetFloatPercentSumm on the running sum and is rounded to
               // whole units. It is then subtracted, so each month's loss is taken from the
               // already reduced value.
               var delta = Convert.ToInt64(Math.Round(((decimal)sum).GetFloatPercentSumm(current.LowPercent), 0));
               sum = sum - delta;
               tmpPrices.Add(new MarketPrice() { Sum = sum, Date = currentDate.AddMonths(1), Delta = delta });
               currentDate = currentDate.AddMonths(1);
            }
         }


         if (firstOutLimitItem != null)
         {
            DateTime currentDate = firstOutLimitItem.Date.GetFirstDayOfMonth();
            prices.Add(new MarketPrice() { Sum = firstOutLimitItem.Sum, Date = currentDate, Delta = 0L });
            retSum = firstOutLimitItem.Sum;
            // Same stepping as above, but the span is measured to calcToDate and compared with
            // GetCountDaysInMonth of currentDate.
            while (currentDate < calcToDate && ((calcToDate - currentDate).TotalDays + 1 >= currentDate.GetCountDaysInMonth()))
            {
               var delta = Convert.ToInt64(Math.Round(((decimal)retSum).GetFloatPercentSumm(firstOutLimitItem.LowPercent), 0));
               retSum = retSum - delta;
               prices.Add(new MarketPrice() { Sum = retSum, Date = currentDate.AddMonths(1), Delta = delta });
               currentDate = currentDate.AddMonths(1);
            }
         }

         // The current item's first month replaces any history entry for that month, using the
         // same Delta rule.
         if (prices.Count > 0)
         {
            var firstInCurrent = prices[0];
            long deltaFirst = 0L;
            var existSum = tmpPrices.FirstOrDefault(x => x.Date == firstInCurrent.Date);
            if (existSum != null)
            {
               tmpPrices.Remove(existSum);
               deltaFirst = (existSum.Sum - firstInCurrent.Sum) + existSum.Delta;
               firstInCurrent.Delta = deltaFirst;
            }
         }
         tmpPrices.AddRange(prices);
         prices = tmpPrices;
         // If no item is dated on or before the calculation month, the result is 0 and the out
         // list is empty.
         return retSum;
      }
   }

   /// <summary>
   /// CalculatePrice uses the exact Date for sorting and for the cut-off, and only its month for
   /// the series.
   /// </summary>
   public class LowPriceParams
   {
      /// <summary>
      /// Дата страховки
      /// </summary>
      public DateTime Date { get; set; } = DateTime.Now.Date;

      /// <summary>
      /// Сумма страховки на начало первого месяца
      /// </summary>
      public long Sum { get; set; }

      /// <summary>
      /// Процент снижения в месяц
      /// </summary>
      public decimal LowPercent { get; set; }

   }

   /// <summary>
   /// One entry of a series: Sum is the value for the month in Date, and Delta is how much it fell
   /// from the previous month.
   /// </summary>
   public class MarketPrice
   {
      public long Sum { get; set; }
      public long Delta { get; set; }
      public DateTime Date { get; set; } = DateTime2.MinSystemDate;
   }
}
