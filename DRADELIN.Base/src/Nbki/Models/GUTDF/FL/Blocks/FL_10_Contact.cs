namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Контактная информация (элемент FL_10_Contact)
    /// </summary>
    public class FL_10_Contact
    {
    }
}
