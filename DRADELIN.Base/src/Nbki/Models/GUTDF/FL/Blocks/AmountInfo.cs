namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Информация о сумме обязательств (элемент FL_19_1_AmountInfo)
    /// </summary>
    public class AmountInfo
    {
    }
}
