/*
 * Describes a percent schedule made of day ranges, each carrying a total percent spread evenly
 * over its days, and computes the charge on a sum for a number of used days.
 * CustomPercentSumCalcType selects the method: "0" adds up each day's rate from the range that day
 * falls in, while "1" applies the rate of the range holding the last day to all the days. Ranges
 * are sorted by DayBegin each time one is picked, so PercentData can be filled in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRADELIN.Common
{
    /// <summary>
    /// One range of days, DayBegin to DayEnd inclusive, with Percent as the total for the whole
    /// range. For example, days 1..10 with Percent 5 give CountDays 10 and a day percent of 0.5.
    /// </summary>
    public class CustomPercentInfo
    {
        private int _roundSignCount = 0;

        public int DayBegin { get; set; }
        public int DayEnd { get; set; }
        public double Percent { get; set; }
        /// <summary>
        /// Number of digits kept when rounding DayPercent; zero or a negative value falls back to
        /// 5.
        /// </summary>
        public int RoundSignCount
        {
            get
            {
                if(_roundSignCount <= 0)
                {
                    return 5;
                }
                return _roundSignCount;
            }
            set
            {
                _roundSignCount = value;
            }
        }

        public int CountDays
        {
            get
            {
                return (DayEnd - DayBegin) + 1;
            }
        }

        public double DayPercent
        {
            get
            {
                return Math.Round(NotRoundedDayPercent, RoundSignCount);
            }
        }

        /// <summary>
        /// Returns 0 when DayEnd is before DayBegin, which avoids dividing by zero or by a negative
        /// day count.
        /// </summary>
        public double NotRoundedDayPercent
        {
            get
            {
                if (CountDays > 0)
                {
                    return Percent / CountDays;
                }
                return 0;
            }
        }
    }

    public class CustomPercent
    {
        private string _customPercentSumCalcType = "0";
        public List<CustomPercentInfo> PercentData { get; set; } = new List<CustomPercentInfo>();

        public CustomPercent()
        {

        }

        public CustomPercent(string customPercentSumCalcType)
        {
            this._customPercentSumCalcType = customPercentSumCalcType;
        }


        /// <summary>
        /// A null or empty value is replaced by "0" and stored, so the per-day method is the
        /// default. Any value other than "0" or "1" makes GetPeriodPercent and CalcSum return 0.
        /// </summary>
        public string CustomPercentSumCalcType
        {
            get
            {
                if (string.IsNullOrEmpty(_customPercentSumCalcType))
                {
                    _customPercentSumCalcType = "0";
                }
                return _customPercentSumCalcType;
            }
        }

        public bool IsEmpty
        {
            get
            {
                bool retVal = false;

                if(PercentData == null || (PercentData != null && PercentData.Count == 0))
                {
                    retVal = true;
                }

                return retVal;
            }
        }

        public double FirstPeriodPercent
        {
            get
            {
                double retVal = 0;

                if (PercentData != null && PercentData.Count > 0)
                {
                    retVal = PercentData.OrderBy(x => x.DayBegin).First().Percent;
                }

                return retVal;
            }
        }

        public double LastPeriodPercent
        {
            get
            {
                double retVal = 0;

                if (PercentData != null && PercentData.Count > 0)
                {
                    retVal = PercentData.OrderBy(x => x.DayBegin).Last().Percent;
                }

                return retVal;
            }
        }

        public double FirstDayPercent
        {
            get
            {
                double retVal = 0;

                if (PercentData != null && PercentData.Count > 0)
                {
                    retVal = PercentData.OrderBy(x => x.DayBegin).First().DayPercent;
                }

                return retVal;
            }
        }

        public double LastDayPercent
        {
            get
            {
                double retVal = 0;

                if (PercentData != null && PercentData.Count > 0)
                {
                    retVal = PercentData.OrderBy(x => x.DayBegin).Last().DayPercent;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Day 0 picks the earliest range. Any other day uses the first range that contains it, and
        /// a day covered by no range gets the latest range. For example, with ranges 1..10 and
        /// 11..20, day 25 uses 11..20. Returns null only when PercentData is null or empty.
        /// </summary>
        public CustomPercentInfo GetCurrentPercentInfo(int currentUsedDay)
        {
            CustomPercentInfo retVal = null;

            if (PercentData != null && PercentData.Count > 0)
            {
                if(currentUsedDay == 0)
                {
                    retVal = PercentData.OrderBy(x => x.DayBegin).First();
                }
                else
                {
                    retVal = PercentData.OrderBy(x => x.DayBegin).FirstOrDefault(x => currentUsedDay >= x.DayBegin && currentUsedDay <= x.DayEnd);
                    if (retVal == null)
                    {
                        retVal = PercentData.OrderBy(x => x.DayBegin).Last();
                    }
                }                
            }

            return retVal;
        }

        public CustomPercentInfo GetLastPercentInfo()
        {
            CustomPercentInfo retVal = null;

            if (PercentData != null && PercentData.Count > 0)
            {
                retVal = PercentData.OrderBy(x => x.DayBegin).Last();
            }

            return retVal;
        }

        /// <summary>
        /// Average daily percent over countPeriods days, rounded to 5 digits; 0 when countPeriods
        /// is not positive.
        /// </summary>
        public double GetDayPercent(double sum, int countPeriods)
        {
            double retVal = 0;

            if(countPeriods > 0)
            {
                retVal = Math.Round(GetPeriodPercent(sum, countPeriods) / countPeriods, 5);
            }            

            return retVal;
        }

        /// <summary>
        /// Method "0" computes the charge with CalcSum and turns it back into a percent of sum
        /// through CommonTools.GetPercent. Method "1" multiplies the unrounded day percent of the
        /// range holding the last day by the day count; e.g. range 11..20 with Percent 10 and 12
        /// days gives 1 × 12 = 12.
        /// </summary>
        public double GetPeriodPercent(double sum, int countPeriods)
        {
            double retVal = 0;

            if (CustomPercentSumCalcType == "0")
            {
                double sumcalc = CalcSum(sum, countPeriods);
                retVal = Math.Round(DRADELIN.Base.Utils.CommonTools.GetPercent(sum, sumcalc),5);
            }
            else if (CustomPercentSumCalcType == "1")
            {
                CustomPercentInfo currentCustomPercent = GetCurrentPercentInfo(countPeriods);
                if(currentCustomPercent != null)
                {
                    retVal = currentCustomPercent.NotRoundedDayPercent * countPeriods;
                }                
            }

            return retVal;
        }

        /// <summary>
        /// Worked case with sum 1000, range 1..10 at 5 and range 11..20 at 10, over 12 days. Method
        /// "0" adds 10 days at 0.5% and 2 days at 1%, giving 50 + 20 = 70. Method "1" takes the
        /// day-12 range for all days, giving 1000 × 12 × 1 / 100 = 120. useLastDayPercent forces
        /// the latest range for every day. The result is rounded to 2 decimals, and empty
        /// PercentData gives 0.
        /// </summary>
        public double CalcSum(double sum, int countUsedDays, bool useLastDayPercent = false)
        {
            double retVal = 0;

            if (PercentData != null && PercentData.Count > 0)
            {
                if (CustomPercentSumCalcType == "0")
                {
                    for (int i = 1; i <= countUsedDays; i++)
                    {
                        CustomPercentInfo currentCustomPercent = !useLastDayPercent ? GetCurrentPercentInfo(i) : GetLastPercentInfo();
                        if (currentCustomPercent != null)
                        {
                            // The config switch picks the exact day percent ("0") or the one
                            // rounded to RoundSignCount digits (any other value); the two can give
                            // slightly different totals over many days.
                            if(RennoLio.Config.Bilet_CalcCustomPercentWithRoundValue == "0")
                            {
                                retVal += sum * currentCustomPercent.NotRoundedDayPercent / 100;
                            }
                            else
                            {
                                retVal += sum * currentCustomPercent.DayPercent / 100;
                            }
                        }
                    }
                }
                else if (CustomPercentSumCalcType == "1")
                {
                    CustomPercentInfo currentCustomPercent = !useLastDayPercent ? GetCurrentPercentInfo(countUsedDays) : GetLastPercentInfo();
                    if (currentCustomPercent != null)
                    {
                        if (RennoLio.Config.Bilet_CalcCustomPercentWithRoundValue == "0")
                        {
                            retVal = sum * countUsedDays * currentCustomPercent.NotRoundedDayPercent / 100;   
                        }
                        else
                        {
                            retVal = sum * countUsedDays * currentCustomPercent.DayPercent / 100; 
                        }                        
                    }
                }
            }
            retVal = Math.Round(retVal, 2);

            return retVal;
        }
    }
}
