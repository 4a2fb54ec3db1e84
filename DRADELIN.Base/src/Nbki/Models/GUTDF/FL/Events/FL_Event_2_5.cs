namespace DRADELIN.Base.Nbki.Models.GUTDF.FL.Events
{
    /// <summary>
    /// Событие 2.5 по физическому лицу
    /// </summary>
    public class FL_Event_2_5 : EventBase
    {
    }
}
