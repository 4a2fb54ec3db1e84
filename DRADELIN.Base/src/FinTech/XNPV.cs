/*
 * Builds, for charting, each row's balance at its date as the value of that row and following rows
 * discounted at a yearly percent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Base.FinTech
{
    public class XNPV
    {
        
        /// <summary>
        /// Numbers the rows in list order, and each row opens at the previous row's closing
        /// balance. The first row closes at minus its own sum. Later rows close at CalculateXNPV
        /// over themselves and the rows after them, dated at that row and rounded to 2 places.
        /// </summary>
        public static void ClaculateXNPVForGraph(double xirr, List<DiscountFlowItem> discountFlow)
        {
            var index = 0;
            foreach (var row in discountFlow)
            {
                row.Index = index;
                index++;
            }
            double EndPeriodActiveSumPrev = 0;
            int cur_iteration = 0;

            foreach (var row in discountFlow)
            {
                var cashFlow = discountFlow.Where(x => row.Index <= x.Index).ToList();
                
                row.BeginPeriodActiveSum = EndPeriodActiveSumPrev;

                if (cur_iteration == 0)
                {
                    row.EndPeriodActiveSum = (double)row.Sum * -1;
                }
                else
                {
                    row.EndPeriodActiveSum = Math.Round(CalculateXNPV(xirr, cashFlow, row.PaymentDate), 2);
                }

                EndPeriodActiveSumPrev = row.EndPeriodActiveSum;

                cur_iteration++;
            }
        }

        public static double CalculateXNPV(double rate, List<DiscountFlowItem> Cashflow, DateTime? StartDate = null)
        {
            if (Cashflow == null || Cashflow.Count == 0) return 0;

            if (StartDate == null)
                StartDate = Cashflow.Cast<DiscountFlowItem>().Select(flow => flow.PaymentDate).Min();

            double sum = 0;

            foreach (var flow in Cashflow)
            {
                sum = sum + ((double)flow.Sum / Math.Pow((1D + rate / 100D), (flow.PaymentDate - StartDate.Value).Days / 365.0));
            }
            // When StartDate is the first item's date, subtracting that item leaves the later
            // flows' discounted value: 1100 one year out at rate 10 gives 1000.
            return -((double)Cashflow[0].Sum - sum);
        }
    }
}
