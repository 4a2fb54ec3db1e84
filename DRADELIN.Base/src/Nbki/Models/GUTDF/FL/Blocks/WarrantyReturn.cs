namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Возврат гарантийной вещи (элемент FL_37_WarrantyReturn)
    /// </summary>
    public class WarrantyReturn
    {
    }
}
