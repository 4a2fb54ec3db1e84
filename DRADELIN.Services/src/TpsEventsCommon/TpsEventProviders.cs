/*
 * Lists the event provider kinds, where None is the default zero value.
 */
namespace DRADELIN.Services.TpsEventsCommon
{
    public enum TpsEventProviders
    {
        None,
        Stels,
        Gelios,
        Wialon
    }
}
