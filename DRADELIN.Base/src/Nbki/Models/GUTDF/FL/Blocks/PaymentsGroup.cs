namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Информация о состоянии расчетов, платежи (элемент FL_25_26_27_28_Group)
    /// </summary>
    public class PaymentsGroup
    {
    }
}
