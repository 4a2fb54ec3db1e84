namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Идентификатор сделки (элемент FL_17_DealUid)
    /// </summary>
    public class DealUid
    {
    }
}
