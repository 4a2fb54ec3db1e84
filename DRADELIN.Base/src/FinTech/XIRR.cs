/*
 * Finds the yearly rate at which a dated cash flow's discounted sum is zero, and supplies fallback
 * rates from three tables keyed by month. CalculateXIRR passes the flow to CalcXirr with Newton's
 * method. CalcXirr checks for mixed signs, runs the solver and turns infinite or NaN results into
 * InvalidOperationException, which makes CalculateXIRR retry with bisection. Both solvers evaluate
 * Xnpv, which discounts each item by whole days from the earliest date over 365. Newton also uses
 * the derivative XnpvPrime, and bisection first widens an interval with Brackets.Find until the
 * sum changes sign.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.FinTech
{
    public class XIRR
    {
        /// <summary>
        /// Whole-day differences are divided by this to get fractions of a year.
        /// </summary>
        private const double DaysPerYear = 365.0;
        /// <summary>
        /// Step cap passed to Newton's method and to the bracket widening.
        /// </summary>
        private const int MaxIterations = 100;
        /// <summary>
        /// Largest Newton step, or bisection half-interval, accepted as converged.
        /// </summary>
        private const double DefaultTolerance = 0.000001;
        /// <summary>
        /// Starting rate as a fraction; the bracket search also centres on it.
        /// </summary>
        private const double DefaultGuess = 0.1;

        /// <summary>
        /// Fallback values for terms up to 12 months, keyed by the first day of each month.
        /// </summary>
        public static Dictionary<DateTime, double> DefaultXirrDictFrom1To12 { get; private set; } = new Dictionary<DateTime, double> {
            { new DateTime(2019, 1, 1), 6.52 },
            { new DateTime(2019, 2, 1), 6.50 },
            { new DateTime(2019, 3, 1), 6.46 },
            { new DateTime(2019, 4, 1), 6.46 },
            { new DateTime(2019, 5, 1), 6.47 },
            { new DateTime(2019, 6, 1), 6.37 },
            { new DateTime(2019, 7, 1), 6.14 },
            { new DateTime(2019, 8, 1), 5.96 },
            { new DateTime(2019, 9, 1), 5.80 },
            { new DateTime(2019, 10, 1), 5.70 },
            { new DateTime(2019, 11, 1), 5.40 },
            { new DateTime(2019, 12, 1), 5.15 },
            { new DateTime(2020, 1, 1), 5.00 },
            { new DateTime(2020, 2, 1), 4.81 },
            { new DateTime(2020, 3, 1), 4.77 },
            { new DateTime(2020, 4, 1), 4.75 },
            { new DateTime(2020, 5, 1), 4.40 },
            { new DateTime(2020, 6, 1), 4.03 },
            { new DateTime(2020, 7, 1), 3.31 },
            { new DateTime(2020, 8, 1), 3.18 },
            { new DateTime(2020, 9, 1), 3.20 },
            { new DateTime(2020, 10, 1), 3.27 },
            { new DateTime(2020, 11, 1), 3.27 },
            { new DateTime(2020, 12, 1), 3.31 },
            { new DateTime(2021, 1, 1), 3.36 },
            { new DateTime(2021, 2, 1), 3.28 },
            { new DateTime(2021, 3, 1), 3.38 },
            { new DateTime(2021, 4, 1), 3.61 },
            { new DateTime(2021, 5, 1), 3.92 },
            { new DateTime(2021, 6, 1), 4.24 },
            { new DateTime(2021, 7, 1), 4.80 },
            { new DateTime(2021, 8, 1), 5.39 },
            { new DateTime(2021, 9, 1), 5.62 },
            { new DateTime(2021, 10, 1), 5.97 },
            { new DateTime(2021, 11, 1), 6.47 },
            { new DateTime(2021, 12, 1), 6.95 },
            { new DateTime(2022, 1, 1), 7.32 },
            { new DateTime(2022, 2, 1), 8.38 },
            { new DateTime(2022, 3, 1), 17.65 },
            { new DateTime(2022, 4, 1), 14.88 },
            { new DateTime(2022, 5, 1), 11.12 },
            { new DateTime(2022, 6, 1), 7.91 },
            { new DateTime(2022, 7, 1), 7.39 },
            { new DateTime(2022, 8, 1), 6.56 },
            { new DateTime(2022, 9, 1), 6.34 },
            { new DateTime(2022, 10, 1), 6.48 },
            { new DateTime(2022, 11, 1), 6.40 },
            { new DateTime(2022, 12, 1), 6.33 },
        };
        /// <summary>
        /// Fallback values for terms of 13 to 36 months, keyed like the table above.
        /// </summary>
        public static Dictionary<DateTime, double> DefaultXirrDictFrom13To36 { get; private set; } = new Dictionary<DateTime, double> {
            { new DateTime(2019, 1, 1), 6.62 },
            { new DateTime(2019, 2, 1), 6.34 },
            { new DateTime(2019, 3, 1), 6.48 },
            { new DateTime(2019, 4, 1), 6.77 },
            { new DateTime(2019, 5, 1), 6.44 },
            { new DateTime(2019, 6, 1), 6.88 },
            { new DateTime(2019, 7, 1), 6.35 },
            { new DateTime(2019, 8, 1), 6.21 },
            { new DateTime(2019, 9, 1), 7.09 },
            { new DateTime(2019, 10, 1), 6.30 },
            { new DateTime(2019, 11, 1), 6.18 },
            { new DateTime(2019, 12, 1), 5.84 },
            { new DateTime(2020, 1, 1), 5.76 },
            { new DateTime(2020, 2, 1), 5.12 },
            { new DateTime(2020, 3, 1), 5.18 },
            { new DateTime(2020, 4, 1), 5.12 },
            { new DateTime(2020, 5, 1), 4.98 },
            { new DateTime(2020, 6, 1), 4.57 },
            { new DateTime(2020, 7, 1), 4.32 },
            { new DateTime(2020, 8, 1), 4.11 },
            { new DateTime(2020, 9, 1), 4.74 },
            { new DateTime(2020, 10, 1), 4.28 },
            { new DateTime(2020, 11, 1), 4.49 },
            { new DateTime(2020, 12, 1), 4.72 },
            { new DateTime(2021, 1, 1), 4.59 },
            { new DateTime(2021, 2, 1), 4.87 },
            { new DateTime(2021, 3, 1), 5.15 },
            { new DateTime(2021, 4, 1), 5.26 },
            { new DateTime(2021, 5, 1), 5.21 },
            { new DateTime(2021, 6, 1), 6.10 },
            { new DateTime(2021, 7, 1), 5.80 },
            { new DateTime(2021, 8, 1), 6.32 },
            { new DateTime(2021, 9, 1), 6.52 },
            { new DateTime(2021, 10, 1), 6.64 },
            { new DateTime(2021, 11, 1), 7.43 },
            { new DateTime(2021, 12, 1), 7.50 },
            { new DateTime(2022, 1, 1), 8.09 },
            { new DateTime(2022, 2, 1), 8.63 },
            { new DateTime(2022, 3, 1), 16.14 },
            { new DateTime(2022, 4, 1), 12.84 },
            { new DateTime(2022, 5, 1), 10.36 },
            { new DateTime(2022, 6, 1), 8.54 },
            { new DateTime(2022, 7, 1), 8.21 },
            { new DateTime(2022, 8, 1), 7.76 },
            { new DateTime(2022, 9, 1), 7.99 },
            { new DateTime(2022, 10, 1), 8.29 },
            { new DateTime(2022, 11, 1), 7.78 },
            { new DateTime(2022, 12, 1), 8.47 },
        };
        /// <summary>
        /// Fallback values for terms above 36 months, keyed like the tables above.
        /// </summary>
        public static Dictionary<DateTime, double> DefaultXirrDictFrom37 { get; private set; } = new Dictionary<DateTime, double> {
            { new DateTime(2019, 1, 1), 7.14 },
            { new DateTime(2019, 2, 1), 7.74 },
            { new DateTime(2019, 3, 1), 7.09 },
            { new DateTime(2019, 4, 1), 7.21 },
            { new DateTime(2019, 5, 1), 6.71 },
            { new DateTime(2019, 6, 1), 6.50 },
            { new DateTime(2019, 7, 1), 5.49 },
            { new DateTime(2019, 8, 1), 7.17 },
            { new DateTime(2019, 9, 1), 8.21 },
            { new DateTime(2019, 10, 1), 6.02 },
            { new DateTime(2019, 11, 1), 4.74 },
            { new DateTime(2019, 12, 1), 4.95 },
            { new DateTime(2020, 1, 1), 5.82 },
            { new DateTime(2020, 2, 1), 4.97 },
            { new DateTime(2020, 3, 1), 6.99 },
            { new DateTime(2020, 4, 1), 5.34 },
            { new DateTime(2020, 5, 1), 4.40 },
            { new DateTime(2020, 6, 1), 3.76 },
            { new DateTime(2020, 7, 1), 4.11 },
            { new DateTime(2020, 8, 1), 3.87 },
            { new DateTime(2020, 9, 1), 5.74 },
            { new DateTime(2020, 10, 1), 4.59 },
            { new DateTime(2020, 11, 1), 3.36 },
            { new DateTime(2020, 12, 1), 4.15 },
            { new DateTime(2021, 1, 1), 4.39 },
            { new DateTime(2021, 2, 1), 4.89 },
            { new DateTime(2021, 3, 1), 5.07 },
            { new DateTime(2021, 4, 1), 3.47 },
            { new DateTime(2021, 5, 1), 5.43 },
            { new DateTime(2021, 6, 1), 4.93 },
            { new DateTime(2021, 7, 1), 5.40 },
            { new DateTime(2021, 8, 1), 4.43 },
            { new DateTime(2021, 9, 1), 5.70 },
            { new DateTime(2021, 10, 1), 6.98 },
            { new DateTime(2021, 11, 1), 7.96 },
            { new DateTime(2021, 12, 1), 7.55 },
            { new DateTime(2022, 1, 1), 7.30 },
            { new DateTime(2022, 2, 1), 8.07 },
            { new DateTime(2022, 3, 1), 16.08 },
            { new DateTime(2022, 4, 1), 13.58 },
            { new DateTime(2022, 5, 1), 14.41 },
            { new DateTime(2022, 6, 1), 7.82 },
            { new DateTime(2022, 7, 1), 8.02 },
            { new DateTime(2022, 8, 1), 7.38 },
            { new DateTime(2022, 9, 1), 5.67 },
            { new DateTime(2022, 10, 1), 4.87 },
            { new DateTime(2022, 11, 1), 5.96 },
            { new DateTime(2022, 12, 1), 5.91 },
        };
        /// <summary>
        /// Picks a table by term: above 36 months, 13 to 36, or otherwise the 1-to-12 table, which
        /// also takes zero or negative terms. The date is reduced to the first of its month, and an
        /// exact key returns its value. A date after the last key in enumeration order gets that
        /// key's value, and one before the first key gets the first value; anything else gives 0.
        /// Example: a 24-month contract dated after the table's last month gets that month's
        /// 13-to-36 value.
        /// </summary>
        public static double GetDefaultXirr(int countractCountMonth, DateTime contractDate)
        {
            var l_res = 0.0; 
            var l_date = DateTools.GetFirstDayOfMonth(contractDate);
            Dictionary<DateTime, double> l_list = null;
            if (countractCountMonth > 36) l_list = DefaultXirrDictFrom37;
            else if (countractCountMonth > 12 && countractCountMonth <= 36) l_list = DefaultXirrDictFrom13To36;
            else l_list = DefaultXirrDictFrom1To12;
            if(l_list != null)
            {
                if (l_list.ContainsKey(l_date)) l_res = l_list[l_date];
                else
                {
                    var l_max = l_list.Keys.LastOrDefault();
                    if(l_date > l_max)
                    {
                        l_res = l_list[l_max];
                    }
                    else
                    {
                        var l_min = l_list.Keys.FirstOrDefault();
                        if (l_min > l_date) l_res = l_list[l_min];
                    }
                }
            }
            return l_res;
        }

        /// <summary>
        /// Newton's method from a guess of 0.1, with tolerance 0.000001 and at most 100 steps.
        /// </summary>
        private static readonly Func<IEnumerable<DiscountFlowItem>, double> NewthonsMethod =
            cf =>
                NewtonsMethodImplementation(cf, Xnpv, XnpvPrime, DefaultGuess,
                    DefaultTolerance, MaxIterations);

        /// <summary>
        /// Bisection with the same tolerance; no cap is passed, so the implementation's own default
        /// of 100 applies.
        /// </summary>
        private static readonly Func<IEnumerable<DiscountFlowItem>, double> BisectionMethod =
            cf =>
                BisectionMethodImplementation(cf, Xnpv,
                 DefaultTolerance, MaxIterations);


        /// <summary>
        /// Returns a percent, the solver's fraction times 100, so 0.125 becomes 12.5. Only an
        /// InvalidOperationException from Newton leads to bisection. An ArgumentException for a
        /// one-signed flow, and any exception from bisection, reach the caller.
        /// </summary>
        public static double CalculateXIRR(List<DiscountFlowItem> cashFlow)
        {
            var ret = 0.0;

            try
            {
                ret = CalcXirr(cashFlow, NewthonsMethod);
            }
            catch (InvalidOperationException)
            {
                ret= CalcXirr(cashFlow, BisectionMethod);
            }
            return ret*100;
        }

        /// <summary>
        /// Needs at least one positive and one negative sum. Every discount factor from Xnpv is
        /// positive, so a one-signed flow can never sum to zero. Non-finite results become
        /// InvalidOperationException, so the caller can retry with another method.
        /// </summary>
        private static double CalcXirr(IEnumerable<DiscountFlowItem> cashFlow,
            Func<IEnumerable<DiscountFlowItem>, double> method)
        {
            if (cashFlow.Count(cf => cf.Sum > decimal.Zero) == 0)
            {
                throw new ArgumentException("Add at least one positive item");
            }

            if (cashFlow.Count(c => c.Sum < decimal.Zero) == 0)
            {
                throw new ArgumentException("Add at least one negative item");
            }

            var result = method(cashFlow);
            
            if (double.IsInfinity(result))
            {
                throw new InvalidOperationException("Could not calculate: Infinity");
            }

            if (double.IsNaN(result))
            {
                throw new InvalidOperationException("Could not calculate: Not a number");
            }

            return result;
        }

        /// <summary>
        /// Each step sets x1 = x0 − f(x0)/f'(x0) and stops once the step is at most tolerance. A
        /// derivative smaller than double.Epsilon throws. Convergence on the last pass breaks
        /// before the counter reaches maxIterations, so it is still returned. A NaN step never
        /// passes the tolerance test, so runs that go NaN end in the max-iterations exception.
        /// </summary>
        private static double NewtonsMethodImplementation(
            IEnumerable<DiscountFlowItem> cashFlow,
            Func<IEnumerable<DiscountFlowItem>, double, double> f,
            Func<IEnumerable<DiscountFlowItem>, double, double> df,
            double guess = DefaultGuess,
            double tolerance = DefaultTolerance,
            int maxIterations = MaxIterations)
        {
            var x0 = guess;
            var i = 0;
            double fx, dfx, x1, dx;

            do
            {
                dfx = df(cashFlow, x0);

                if (Math.Abs(dfx - 0) < double.Epsilon)
                {
                    throw new InvalidOperationException("Could not calculate: No solution found. df(x) = 0");
                }

                fx = f(cashFlow, x0);

                x1 = x0 - fx / dfx;

                dx = Math.Abs(x1 - x0);

                x0 = x1;

                if (dx <= tolerance)
                {
                    break;
                }
            } while (++i < maxIterations);

            if (i == maxIterations)
            {
                throw new InvalidOperationException("Could not calculate: No solution found. Max iterations reached.");
            }

            // Writes the root to standard output on each successful call.
            Console.WriteLine("x0 {0}", x0);
            return x0;
        }
        /// <summary>
        /// The interval comes from Brackets.Find, run on Xnpv with the default guess. A (0, 0)
        /// result means no sign change was found within its widening limit.
        /// </summary>
        internal static double BisectionMethodImplementation(IEnumerable<DiscountFlowItem> cashFlow, 
            Func<IEnumerable<DiscountFlowItem>, double, double> f, double tolerance = DefaultTolerance, int maxIterations = 100)
        {
            var bracket = Brackets.Find(Xnpv, cashFlow, DefaultGuess, MaxIterations);
            if (Math.Abs(bracket.First - bracket.Second) < double.Epsilon)
            {
                throw new InvalidOperationException("Could not calculate: bracket failed");
            }

            var x1 = bracket.First;
            var x2 = bracket.Second;
            var i = 0;
            double fmid, xmid;
            do
            {
                var f1 = f(cashFlow, x1);
                var f2 = f(cashFlow, x2);
                // Both ends evaluating to zero is treated as no solution.
                if (Math.Abs(f1) < double.Epsilon && Math.Abs(f2) < double.Epsilon)
                {
                    throw new InvalidOperationException("Could not calculate: No solution found");
                }
                // Ends with the same sign no longer enclose a root, which is reported as
                // ArgumentException and is not caught by CalculateXIRR.
                if (f1 * f2 > 0)
                {
                    throw new ArgumentException("Could not calculate: bracket failed for x1, x2");
                }

                // Keeps the half whose ends differ in sign. Example: from [-0.4, 0.6] the midpoint
                // is 0.1; with a single root at 0.15, f(0.1) has the same sign as f(-0.4), so x1
                // moves to 0.1 and the interval becomes [0.1, 0.6].
                xmid = (x1 + x2) / 2.0;
                fmid = f(cashFlow, xmid);
                if (fmid * f1 < 0)
                {
                    x2 = xmid;
                }
                else
                {
                    x1 = xmid;
                }

                // Stops when half the interval is within tolerance or f at the midpoint is within
                // double.Epsilon of zero. The midpoint is returned, not the updated end.
                if (Math.Abs(x1 - x2)/2 <= tolerance || Math.Abs(fmid) <= double.Epsilon)
                {
                    break;
                }
            } while (++i < maxIterations);
            
            if (i == maxIterations)
            {
                throw new InvalidOperationException("Could not calculate: No solution found");
            }
            return xmid;
        }

        /// <summary>
        /// Sums each item as Sum / (1 + rate)^(t/365), written as Math.Pow with the negated
        /// exponent, where t is whole days after the earliest payment date. Example: 1000 paid 365
        /// days after the start at rate 0.1 gives 1000 / 1.1 ≈ 909.09. Items on the start date
        /// count in full.
        /// </summary>
        private static double Xnpv(IEnumerable<DiscountFlowItem> cashFlow, double rate)
        {
            // Rates at or below -1 are raised to just above it so that 1 + rate stays positive. A
            // zero base would give infinity for negative powers, and a negative base would give
            // NaN for fractional ones.
            if (rate <= -1.0)
            {
                rate = -0.9999999999d;
            }
            var startDate = cashFlow.OrderBy(i => i.PaymentDate).First().PaymentDate;
            return
                cashFlow.Select(item => new {item, days = -(item.PaymentDate - startDate).Days})
                    .Select(a => (double) a.item.Sum*Math.Pow(1 + rate, a.days/DaysPerYear)).Sum();
        }

        /// <summary>
        /// Derivative of Xnpv with respect to rate: each term is Sum · e · (1 + rate)^(e − 1), with
        /// e = −t/365. Rates are not clamped here.
        /// </summary>
        private static double XnpvPrime(IEnumerable<DiscountFlowItem> cashFlow, double rate)
        {
            var startDate = cashFlow.OrderBy(i => i.PaymentDate).First().PaymentDate;
            return
                cashFlow.Select(
                    item => new {item, daysRatio = -(item.PaymentDate - startDate).Days/DaysPerYear})
                    .Select(
                        a =>
                            (double) a.item.Sum*a.daysRatio*Math.Pow(1 + rate, a.daysRatio - 1))
                    .Sum();
        }

        /// <summary>
        /// A pair of rates meant to enclose a sign change of the discounted sum; (0, 0) stands for
        /// failure.
        /// </summary>
        public struct Brackets
        {
            public readonly double First;
            public readonly double Second;

            public Brackets(double first, double second)
            {
                First = first;
                Second = second;
            }

            /// <summary>
            /// Starts at guess ± 0.5, which is [-0.4, 0.6] for the default guess. Both ends are
            /// widened by 0.5 while f has the same sign at each. Lower ends below -1 are evaluated
            /// by Xnpv at its clamped rate.
            /// </summary>
            internal static Brackets Find(Func<IEnumerable<DiscountFlowItem>, double , double> f,
                IEnumerable<DiscountFlowItem> cashFlow, double guess = DefaultGuess, int maxIterations = MaxIterations )
            {
                var x1 = guess - 0.5;
                var x2 = guess + 0.5;
                var i = 0;
                // The counter only advances when the signs still match, so a sign change on the
                // first check returns the starting pair with i at 0.
                while (f(cashFlow, x1)*f(cashFlow, x2) > 0 && i++ < maxIterations)
                {
                    x1 -= 0.5;
                    x2 += 0.5;
                }

                if (i < maxIterations)
                {
                    return new Brackets(x1, x2);
                }
                return new Brackets(0.0, 0.0);
            }
        }
    }
}
