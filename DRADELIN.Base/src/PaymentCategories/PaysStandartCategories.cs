/*
 * Holds the ids of the standard payment categories as public static fields, each starting at -1;
 * CategoriesFactory reads them into its static and system id lists, so unassigned ones appear
 * there as -1.
 */
namespace DRADELIN.Base.PaymentCategories
{
    public class PaysStandartCategories
    {
        public static long DogovorBaseSummPay = -1;

        public static long DogovorPercentPay = -1;

        public static long DogovorBill = -1;

        public static long DogovorPeny = -1;

        public static long ClientDiscount = -1;

        public static long Saled = -1;

        public static long KomissiaBill = -1;

        public static long ClientBalanceFlow = -1;

        public static long BuyCar = -1;

        public static long DogovorDeposit = -1;

        public static long ContractPrepayment = -1;
    }
}
