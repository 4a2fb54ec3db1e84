/*
 * Unlike CallState, this enum starts PreCreated at 0, making it the default, and its values run
 * from 0 to 5.
 */
namespace DRADELIN.Base.Telephony
{
    public enum SmartCallState
    {
        PreCreated = 0,
        Created = 1,
        Connected = 2,
        Abandoned = 3,
        Succeded = 4,
        Finished = 5
    }
}
