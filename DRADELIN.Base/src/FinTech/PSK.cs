/*
 * Estimates a per-period rate and an annual figure for a payment schedule. CalculatePSK takes the
 * typical gap in days from GetBasePaymentPeriod and the rate from GetI. GetI sets up period counts
 * and shift factors, then calls Calc five times. Each pass scans with a step ten times smaller,
 * starting from just below where the previous pass crossed zero. GetPercentString formats percents
 * with a comma.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.FinTech
{
    public class PSK
    {
        public const int PskRoundedSign = 3;
        /// <summary>
        /// Expects at least two payments. The first gap is counted from the first payment date, and
        /// each later gap from the day after the previous payment. With minPeriod set, the smallest
        /// positive gap is returned, so same-day payments are ignored.
        /// </summary>
        public static int GetBasePaymentPeriod(List<CashFlowItem> payments, bool minPeriod)
        {
            var days = 0;
            var l_paymentcount = payments.Count;
            var l_dates = new int[l_paymentcount - 1];
            var l_mindate = payments[0].PaymentDate.Date;
            for (var i = 0; i < l_paymentcount; i++)
            {
                    if (i > 0)
                    {
                        l_dates[i-1] = DateTools.GetCountDaysBeetwenDates(l_mindate, payments[i].PaymentDate);

                        l_mindate = payments[i].PaymentDate.AddDays(1);
                    }
            }

            if (minPeriod)
            {
                days = l_dates.Where(y => y > 0).Min();
            }
            else
            {
                // Otherwise the most frequent gap wins: gaps 31, 30, 31 give 31. If every gap is
                // distinct, as in 28, 31, 30, the truncated average 29 is used. Any other tie
                // takes the smallest of the tied gaps.
                var l_groups = l_dates.GroupBy(y => y);

                var maxFreq = l_groups.OrderByDescending(y => y.Count())
                    .FirstOrDefault();
                var ll = maxFreq.Count();
                var l_maxfew = l_groups.Where(y => y.Count() == maxFreq.Count()).ToList();
                if (l_maxfew.Count == 1)
                {
                    days = maxFreq.Key;
                }
                else if (l_maxfew.Count == payments.Count - 1)
                {
                    days = (int)l_maxfew.Select(y => y.Key).ToList().Average();
                }
                else days = l_maxfew.Select(y => y.Key).Min();
            }

            return days;
        }
        /// <summary>
        /// Returns the rate per period as a fraction, and qk holds each payment's index as its
        /// period count. An OriginalPaymentDate equal to DateTime2.MinSystemDate is filled from
        /// PaymentDate, which changes the input items. A payment moved off its original date, in a
        /// period of 32 days or more, gets ek = shift days / 30, so a 15-day shift gives 0.5. Index
        /// 0 keeps zeros in both arrays.
        /// </summary>
        protected static decimal GetI(List<CashFlowItem> payments, out int[] qk, out decimal[] ek)
        {
            var l_res = 0m;
            var l_paymentcount = payments.Count;
            ek = new decimal[l_paymentcount];
            qk = new int[l_paymentcount];
            for (var i = 1; i < l_paymentcount; i++)
            {
                ek[i] = 0;
                if(payments[i].OriginalPaymentDate == OBBELOR.Libs.DateTime2.MinSystemDate)
                {
                    payments[i].OriginalPaymentDate = payments[i].PaymentDate;
                }
                if (payments[i].PaymentDate != payments[i].OriginalPaymentDate && DateTools.GetCountDaysBeetwenDates(payments[i].BeginPeriodDate, payments[i].PaymentDate) >= 32)
                {
                    var l_originaldiff = DateTools.GetCountDaysBeetwenDates(payments[i].OriginalPaymentDate, payments[i].PaymentDate);

                    ek[i] = (decimal)l_originaldiff / 30;

                }
                
                qk[i] = i;
            }
            var x_start = 1m;
            var x_m = 0m;
            var s = 0.000001m;

            Calc(payments, ek, qk, ref x_start, ref x_m, ref s, ref l_res);
            
            // Calc stops one step past the first rate with a non-positive sum, so going back two
            // steps lands on the last rate with a positive sum. For example, a crossing at 0.012
            // returns 0.012001, and the next pass starts at 0.011999. x_start takes that last
            // positive sum so the next loop runs.
            l_res = l_res - 2*s;
            s = 0.0000001m;
            x_start = x_m;

            Calc(payments, ek, qk, ref x_start, ref x_m, ref s, ref l_res);

            l_res = l_res - 2 * s;
            s = 0.00000001m;
            x_start = x_m;

            Calc(payments, ek, qk, ref x_start, ref x_m, ref s, ref l_res);

            l_res = l_res - 2 * s;
            s = 0.000000001m;
            x_start = x_m;

            Calc(payments, ek, qk, ref x_start, ref x_m, ref s, ref l_res);

            l_res = l_res - 2 * s;
            s = 0.0000000001m;
            x_start = x_m;
            Calc(payments, ek, qk, ref x_start, ref x_m, ref s, ref l_res);
            return l_res;
        }

        /// <summary>
        /// Raises i by s while the sum over all payments of Sum / ((1 + ek·i)·(1 + i)^qk) stays
        /// positive; x_m keeps the previous sum. The power is computed in double and converted back
        /// to decimal. After ten million steps, i is reset to 0.
        /// </summary>
        protected static void Calc(List<CashFlowItem> payments, decimal[] ek, int[] qk, ref decimal x, ref decimal x_m, ref decimal s, ref decimal i)
        {
            var l_paymentcount = payments.Count;
            var iteration = 0;
            
            while (x > 0)
            { 
                x_m = x;
                x = 0;
                for (var j = 0; j < l_paymentcount; j++)
                {
                    x = x + payments[j].Sum /
                    ((1 + ek[j] * i) * Convert.ToDecimal(Math.Pow(Convert.ToDouble(1 + i), Convert.ToDouble(qk[j]))));
                }
                
                i = i + s;

                iteration++;
                if (iteration > 10000000)
                {
                    i = 0;
                    break;
                }
            }
            if (x > x_m)
            {
                i = i - s;
            }
        }
        /// <summary>
        /// With fewer than two payments, 0 is returned and the outputs are zero or null. i is
        /// returned in percent, rounded to five places. The result is i times 12, rounded to three
        /// places, so an i of 1.5 gives 18.000.
        /// </summary>
        public static decimal CalculatePSK(List<CashFlowItem> payments, out decimal i, out int bp, out decimal cbp, out int[] qk, out decimal[] ek)
        {
            i = 0;
            bp = 0;
            cbp = 0;
            qk = null;
            ek = null;
            var psk = 0.0m;
            if (payments.Count >= 2)
            {
                var l_minPeriod = false;
                bp = GetBasePaymentPeriod(payments, l_minPeriod);

                i = GetI(payments, out qk, out ek);
                i = i * 100;
                i = Math.Round(i,5, MidpointRounding.AwayFromZero);
                cbp = 365 / (decimal)bp;
                cbp = Math.Round(cbp, 0);

                
                cbp = 12;
                psk = Math.Round(i * cbp, 3, MidpointRounding.AwayFromZero);
            }
            return psk;
        }
        /// <summary>
        /// Annualises over 365 days: 2 per 30-day period gives 2 · 365 / 30 = 24.333.
        /// </summary>
        public static decimal CalculateSimplePSK(int periodLength, decimal periodPercent)
        {
            decimal res = 0m;
            var i = periodPercent;
            var bp = periodLength;
            decimal cbp = 365m / (decimal)bp;

            res = Math.Round(i * cbp, 3, MidpointRounding.AwayFromZero);

            return res;
        }
        /// <summary>
        /// Uses the current culture, turns a dot into a comma and pads the fraction to three
        /// digits: 12.5 gives "12,500" and 7 gives "7,000". Longer fractions are kept as they are.
        /// </summary>
        public static string GetPercentString(double percent)
        {
            var l_res = percent.ToString().Replace(".", ",");
            var l_sep = l_res.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
            if (l_sep.Length == 1)
            {
                l_res = l_sep[0] + ',' ?? "";
                for (var i = 0; i < PskRoundedSign; i++)
                {
                    l_res += "0";
                }
            }
            else if(l_sep.Length == 2 && l_sep[1].Length < PskRoundedSign)
            {
                var l_length = l_sep[1].Length;
                for (var i = 0; i < PskRoundedSign - l_length; i++)
                {
                    l_sep[1] += "0";
                }
                l_res = l_sep[0] + ',' + l_sep[1];
            }
            return l_res;
        }

    }
}
