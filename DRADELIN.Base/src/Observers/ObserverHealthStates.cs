/*
 * Health states of an observer; Unknown is 0, so it is the default value.
 */
namespace DRADELIN.Base.Observers
{
    public enum ObserverHealthStates
    {
        Unknown = 0,

        Enable = 1,

        Warning = 2,

        Disable = 3
    }
}
