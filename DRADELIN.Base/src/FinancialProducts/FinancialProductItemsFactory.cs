/*
 * Specializes DefaultMyVerySmartTaskItemsFactory for FinancialProduct with long keys, supplying
 * FinancialProduct.TableName as its table name.
 */
using DRADELIN.Base.Common.MyTasks;

namespace DRADELIN.Base.FinancialProducts
{
    public class FinancialProductItemsFactory : DefaultMyVerySmartTaskItemsFactory<FinancialProduct, long>
    {
        protected override string TableName => FinancialProduct.TableName;
    }
}
