namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Данные о фактическом месте проживания или месте пребывания (элемент FL_9_AddrFact)
    /// </summary>
    public class FL_9_AddrFact
    {
    }
}
