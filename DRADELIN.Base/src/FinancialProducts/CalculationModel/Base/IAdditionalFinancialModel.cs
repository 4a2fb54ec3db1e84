namespace DRADELIN.Base.FinancialProducts.CalculationModel.Base
{
    /// <summary>
    /// Marker interface; any additional calculation model must implement it to be stored on a
    /// product.
    /// </summary>
    public interface IAdditionalFinancialModel
    {
    }
}
