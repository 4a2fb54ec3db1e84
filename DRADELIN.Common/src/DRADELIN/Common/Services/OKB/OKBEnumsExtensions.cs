namespace DRADELIN.Common.Services.OKB
{
    /// <summary>
    /// Расширения для типов данных ОКБ
    /// </summary>
    public static class OKBEnumsExtensions
    {
        /// <summary>
        /// Распечатать строку в формате ОКБ для статуса просрочки платежа
        /// </summary>
        public static string ToOKBString(this AccountPaymentStatus instance)
        {
            // Only these three statuses have letter codes; every other status is written as its
            // underlying integer value in decimal digits.
            switch (instance)
            {
                case AccountPaymentStatus.OneTo30days:
                    return "A";
                case AccountPaymentStatus.Litigation:
                    return "L";
                case AccountPaymentStatus.Decommissioned:
                    return "W";
                default:
                    return string.Format("{0}", (int)instance);
            }
        } 
    }
}
