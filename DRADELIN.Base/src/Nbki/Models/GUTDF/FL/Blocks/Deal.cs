namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Данные о сделке (элемент FL_18_Deal)
    /// </summary>
    public class Deal
    {
    }
}
