/*
 * Holds a sum and a profit type for one payment category; ProfitType and Category can only be set
 * by the constructor, while Sum stays writable.
 */
namespace DRADELIN.Base.Money
{
    /// <summary>
    /// Необходимость модели
    /// Для расчета различий между показателями за периоды
    /// </summary>
    public class CategoryProfit
    {
        public ProfitTypes ProfitType
        {
            get; private set;
        } = ProfitTypes.Undefined;

        public CategoryProfit(long categoryId, decimal sum, ProfitTypes profitType)
        {
            // The category object is fetched from the factory's buffer by id.
            Category = PaymentCategories.CategoriesFactory.GetCategoryByIdFromBuffer(categoryId);
            Sum = sum;
            ProfitType = profitType;
        }

        public PaymentCategories.FinCategory Category
        {
            get;
            private set;
        }

        public decimal Sum
        {
            get;
            set;
        }

    }


}
