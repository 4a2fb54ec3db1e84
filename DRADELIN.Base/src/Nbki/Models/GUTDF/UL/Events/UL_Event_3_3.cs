namespace DRADELIN.Base.Nbki.Models.GUTDF.UL.Events
{
    /// <summary>
    /// Событие 3.3 по юридическому лицу
    /// </summary>
    public class UL_Event_3_3 : EventBase
    {
    }
}
