namespace DRADELIN.Base.Nbki.Models.GUTDF.UL.Events
{
    /// <summary>
    /// Событие 2.4 по юридическому лицу
    /// </summary>
    public class UL_Event_2_4 : EventBase
    {
    }
}
