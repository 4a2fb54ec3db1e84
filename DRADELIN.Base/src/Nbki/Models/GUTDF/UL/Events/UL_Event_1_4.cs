namespace DRADELIN.Base.Nbki.Models.GUTDF.UL.Events
{
    /// <summary>
    /// Событие 1.4 по юридическому лицу
    /// </summary>
    public class UL_Event_1_4 : EventBase
    {
    }
}
