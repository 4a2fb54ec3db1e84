namespace DRADELIN.Base.Nbki.Models.GUTDF.FL.Events
{
    /// <summary>
    /// Событие 1.16 по физическому лицу
    /// </summary>
    public class FL_Event_1_16 : EventBase
    {
    }
}
