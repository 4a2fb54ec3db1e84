namespace DRADELIN.Base.Nbki.Models.GUTDF
{
    /// <summary>
    /// Адрес субъекта (элемент Address)
    /// </summary>
    public class Address
    {
    }
}
