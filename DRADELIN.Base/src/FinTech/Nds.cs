using System;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.FinTech
{
    /// <summary>
    /// Value-added tax calculations with a default rate of 20%.
    /// </summary>
    public class Nds
    {
        /// <summary>
        /// How a company's VAT is taken from a sum (Company.NdsCalcMethod): In - contained in the
        /// sum (CalcNdsInSum), Up - added on top of it (CalcNdsUpper).
        /// </summary>
        public enum NdsCalcMethod
        {
            None = 0,
            In = 1,
            Up = 2
        }

        /// <summary>
        /// Tax contained in a gross amount: sum*p/(1+p), rounded to 2 places. For 120 at 20% that
        /// is 20. A rate of zero or less gives 0.
        /// </summary>
        public static double CalcNdsInSum(double sum, double ndsPercent = 20)
        {
            double l_res = 0;

            if (ndsPercent > 0)
            {
                var l_percent = ndsPercent / 100;

                l_res = sum * l_percent / (1 + l_percent);

                l_res = Math.Round(l_res, 2);
            }

            return l_res;
        }
        /// <summary>
        /// Tax added on top of a net amount. A rate of zero or less gives 0.
        /// </summary>
        public static double CalcNdsUpper(double sum, double ndsPercent = 20)
        {
            double l_res = 0;

            if (ndsPercent > 0)
            {
                l_res = CommonTools.GetPercentSummWithKop(sum, ndsPercent);
            }

            return l_res;
        }
        
    }
}
