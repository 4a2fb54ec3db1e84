namespace DRADELIN.Base.Nbki.Models.GUTDF
{
    /// <summary>
    /// Данные о кредиторе (элемент Data контейнера Source)
    /// </summary>
    public class Source_Data
    {
    }
}
