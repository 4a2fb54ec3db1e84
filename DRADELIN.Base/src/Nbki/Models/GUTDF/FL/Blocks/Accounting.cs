namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Учетные данные (элемент FL_54_Accounting)
    /// </summary>
    public class Accounting
    {
    }
}
