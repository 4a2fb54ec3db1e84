/*
 * Location states of an observer, numbered 0 to 2.
 */
namespace DRADELIN.Base.Observers
{
    /// <summary>
    /// Состояние
    /// </summary>
    public enum ObserverLocationStates
    {
        None = 0,

        Connected = 1,

        TakeOff = 2
    }
}
