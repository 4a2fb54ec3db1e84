namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Источник финансирования (элемент FL_24_Fund)
    /// </summary>
    public class Fund
    {
    }
}
