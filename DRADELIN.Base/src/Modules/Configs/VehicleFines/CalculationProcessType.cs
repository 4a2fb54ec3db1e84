namespace DRADELIN.Base.Modules.Configs.VehicleFines
{
    /// <summary>
    /// Values of the fines write-off setting (VehicleFinesConfig.CalculationProcessType and
    /// PaidTravelsCalculationProcessType, stored as numbers).
    /// </summary>
    public static class CalculationProcessType
    {
        /// <summary>
        /// 2 - write-off after some days: the fine is charged at its discounted sum until the
        /// discount date (DiscountCountDays).
        /// </summary>
        public const int WithDiscount = 2;
    }
}
