/*
 * Computes the payable amount of a vehicle fine from its full and discounted sums, adding a
 * percentage commission and optional rounding. The constructor picks one of two configuration sets
 * once. Calculate then fills the result properties from a given fine. Each call resets those
 * properties first, so one instance can be reused for many fines of the same type.
 */
using System;
using DRADELIN.Base.Modules.Configs.VehicleFines;
using DRADELIN.Base.Services.VehicleFinesServices.Shtrafovnet.Dto;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.VehicleFines
{
    public class FinesSumCalculator
    {
        public FinesSumCalculator(VehicleFinesConfig config, FineType fineType)
        {
            // Ckad and Sdkp fines use the paid-travels settings only when that category id is
            // positive; every other case uses the general settings. For example, an Sdkp fine with
            // category id 0 takes the general commission.
            if ((fineType == FineType.Ckad || fineType == FineType.Sdkp) && config.PaidTravelsCalculationCategoryId > 0)
            {
                CalculateWithDiscount = config.PaidTravelsCalculationProcessType == CalculationProcessType.WithDiscount;
                Comission = (double)config.PaidTravelsComission;
                MinComission = (double)config.PaidTravelsMinComission;
                DiscountDays = config.PaidTravelsDiscountCountDays;
                RoundFineSum = config.PaidTravelsRoundFineSum;
            }
            else
            {
                CalculateWithDiscount = config.CalculationProcessType == CalculationProcessType.WithDiscount;
                Comission = (double)config.Comission;
                MinComission = (double)config.MinComission;
                DiscountDays = config.DiscountCountDays;
                RoundFineSum = config.RoundFineSum;
            }
        }

        public double MinComission { get; private set; }
        public double Comission { get; private set; }
        public bool CalculateWithDiscount { get; private set; }
        public int DiscountDays { get; private set; }
        public bool RoundFineSum { get; private set; }

        public double CalculatedSum { get; private set; }
        public double OriginalSum { get; private set; }
        public double DiscountSum { get; private set; }
        public double DiscountValue => Math.Round(OriginalSum - DiscountSum, 2);
        public DateTime DiscountDate { get; private set; }

        /// <summary>
        /// Applies the commission floor. With MinComission 50, a computed 30 becomes 50 while 70
        /// stays 70; a MinComission of 0 disables the floor.
        /// </summary>
        private double GetActualComission(double comission)
        {
            var actualComission = comission;

            if (MinComission > 0 && comission < MinComission)
                actualComission = MinComission;

            return actualComission;
        }

        public void Calculate(VehicleFine fine, DateTime accountDate)
        {
            CalculatedSum = fine.FineTotalAmount;
            OriginalSum = fine.FineTotalAmount;
            DiscountSum = 0;
            // Stays at the minimum system date unless a discount date is set below.
            DiscountDate = OBBELOR.Libs.DateTime2.MinSystemDate;

            if (CalculateWithDiscount)
            {
                // A discount applies only when the fine carries a positive discounted sum;
                // otherwise the full amount is charged.
                if (fine.FineDiscountSum > 0)
                {
                    CalculatedSum = (double)fine.FineDiscountSum;
                    DiscountSum = (double)fine.FineDiscountSum;
                    // A DiscountDays value of -1 leaves no due date, and zero or other negative
                    // values take the provider's due date. A positive count gives accountDate plus
                    // that many days, cut to midnight.
                    if (DiscountDays != -1)
                    {
                        if (DiscountDays <= 0)
                            DiscountDate = (DateTime)fine.ExternalDiscountDueDateTime;
                        else
                            DiscountDate = accountDate.AddDays(DiscountDays).Date;
                    }
                }
            }

            // Commission is added separately to each positive sum, each with its own floor. A zero
            // DiscountSum therefore stays zero, and DiscountValue measures the gap after
            // commission.
            if (Comission > 0)
            {
                if (CalculatedSum > 0)
                    CalculatedSum += GetActualComission(CommonTools.GetFloatPercentSumm(CalculatedSum, Comission));

                if (OriginalSum > 0)
                    OriginalSum += GetActualComission(CommonTools.GetFloatPercentSumm(OriginalSum, Comission));

                if (DiscountSum > 0)
                    DiscountSum += GetActualComission(CommonTools.GetFloatPercentSumm(DiscountSum, Comission));
            }

            // Only CalculatedSum is rounded, to whole units using Math.Round's default to-even
            // midpoint rule, so 2.5 becomes 2.
            if (RoundFineSum)
                CalculatedSum = Math.Round(CalculatedSum, 0);
        }
    }
}
