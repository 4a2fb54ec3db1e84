namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Полная стоимость займа (элемент FL_22_TotalCost)
    /// </summary>
    public class FL_22_TotalCost
    {
    }
}
