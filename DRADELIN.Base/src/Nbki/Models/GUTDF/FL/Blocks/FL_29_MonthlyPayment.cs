namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Информация о ежемесячном платеже (элемент FL_29_MonthlyPayment)
    /// </summary>
    public class FL_29_MonthlyPayment
    {
    }
}
