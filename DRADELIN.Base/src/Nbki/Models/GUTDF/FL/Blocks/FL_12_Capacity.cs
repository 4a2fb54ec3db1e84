namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Юридическое лицо, в котором физическое лицо является участником, действует в качестве ИП (элемент FL_12_Capacity)
    /// </summary>
    public class FL_12_Capacity
    {
    }
}
