namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Участие (элемент FL_56_Participation)
    /// </summary>
    public class Participation
    {
    }
}
