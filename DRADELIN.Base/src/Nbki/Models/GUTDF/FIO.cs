namespace DRADELIN.Base.Nbki.Models.GUTDF
{
    /// <summary>
    /// ФИО субъекта (элемент FIO)
    /// </summary>
    public class FIO
    {
    }
}
