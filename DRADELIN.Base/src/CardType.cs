namespace DRADELIN.Base
{
    /// <summary>
    /// Тип карт операции
    /// </summary>
    public enum CardType
    {
        /// <summary>
        /// Numeric values are fixed explicitly, so entries may be reordered, but existing numbers
        /// must not be reused.
        /// </summary>
        Visa = 0,

        MasterCard = 1,

        VisaElectron = 2,
        
        /// <summary>
        /// МИР
        /// </summary>
        MIR = 3,

        Maestro = 4,

        UnionPay = 5,

        Discover = 6,

        Amex = 7,

        Diners = 8,

        Jcb = 9
    }
}
