namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Сумма обязательств (элемент FL_19_Amount)
    /// </summary>
    public class Amount
    {
    }
}
