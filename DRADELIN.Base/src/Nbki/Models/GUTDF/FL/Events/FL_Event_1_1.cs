namespace DRADELIN.Base.Nbki.Models.GUTDF.FL.Events
{
    /// <summary>
    /// Событие 1.1 по физическому лицу
    /// </summary>
    public class FL_Event_1_1 : EventBase
    {
    }
}
