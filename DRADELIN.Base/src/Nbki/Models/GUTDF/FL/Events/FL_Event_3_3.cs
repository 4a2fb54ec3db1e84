namespace DRADELIN.Base.Nbki.Models.GUTDF.FL.Events
{
    /// <summary>
    /// Событие 3.3 по физическому лицу
    /// </summary>
    public class FL_Event_3_3 : EventBase
    {
    }
}
