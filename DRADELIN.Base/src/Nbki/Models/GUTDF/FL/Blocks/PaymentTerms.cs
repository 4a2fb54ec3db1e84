namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Условия по платежам (элемент FL_21_PaymentTerms)
    /// </summary>
    public class PaymentTerms
    {
    }
}
