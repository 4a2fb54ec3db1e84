/*
 * Undefined is 0, so an unset status reads as Undefined, and the other statuses run from 1 to 3.
 */
namespace DRADELIN.Base.Telephony
{
    public enum CallConnectionStatus
    {
        Undefined=0,
        SuccessfulConnection=1,
        MissedCall=2,
        ClientUnavailable=3
    }
}
