namespace DRADELIN.Services.StelsTps.Dto
{
    /// <summary>
    /// An event of a tracking provider, as ITpsService.GetEventsAsync returns it.
    /// </summary>
    public class Event
    {
    }
}
