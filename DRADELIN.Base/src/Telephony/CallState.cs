/*
 * The values leave gaps between stages: PreCreated 1, Appeared 101, Connected 201, PreDisconnected
 * 300 and Disconnected 301.
 */
namespace DRADELIN.Base.Telephony
{
    public enum CallState
    {
        Unknown = 0,
        PreCreated = 1,
        Appeared = 101,
        Connected = 201,
        PreDisconnected = 300,
        Disconnected = 301
    }
}
