namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Сведения о созаемщиках, поручителях (элемент FL_20_JointDebtors)
    /// </summary>
    public class JointDebtors
    {
    }
}
