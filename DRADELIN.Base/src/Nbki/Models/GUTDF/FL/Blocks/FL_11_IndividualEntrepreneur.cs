namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Сведения об индивидуальном предпринимателе (элемент FL_11_IndividualEntrepreneur)
    /// </summary>
    public class FL_11_IndividualEntrepreneur
    {
    }
}
