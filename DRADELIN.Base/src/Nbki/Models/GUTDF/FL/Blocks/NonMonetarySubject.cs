namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Сведения о сделке, подлежащей финансированию в неденежной форме (элемент FL_31_NonMonetarySubject)
    /// </summary>
    public class NonMonetarySubject
    {
    }
}
