namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Информация о долговой нагрузке (элемент FL_29_1_DebtBurdenInfo)
    /// </summary>
    public class FL_29_1_DebtBurdenInfo
    {
    }
}
