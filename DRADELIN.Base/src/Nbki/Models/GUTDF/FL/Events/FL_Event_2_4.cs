namespace DRADELIN.Base.Nbki.Models.GUTDF.FL.Events
{
    /// <summary>
    /// Событие 2.4 по физическому лицу
    /// </summary>
    public class FL_Event_2_4 : EventBase
    {
    }
}
