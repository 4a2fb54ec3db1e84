namespace DRADELIN.Base.Nbki.Models.GUTDF.FL.Events
{
    /// <summary>
    /// Событие 1.3 по физическому лицу
    /// </summary>
    public class FL_Event_1_3 : EventBase
    {
    }
}
