namespace DRADELIN.Base.Nbki.Models.GUTDF
{
    /// <summary>
    /// Лизинговые сделки (элемент Leasing)
    /// </summary>
    public class Leasing
    {
    }
}
