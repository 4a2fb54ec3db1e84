namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Сведения об источнике заемных средств в неденежной форме (элемент FL_30_NonMonetarySource)
    /// </summary>
    public class NonMonetarySource
    {
    }
}
