namespace DRADELIN.Base.Nbki.Models.GUTDF.FL
{
    /// <summary>
    /// Прилегаемые документы (элемент FL_55_Application)
    /// </summary>
    public class Application
    {
    }
}
