/*
 * Undefined is 0 and the default, with Processed as 1 and NotProcessed as 2.
 */
namespace DRADELIN.Base.Telephony
{
    public enum CallProcessingStatus
    {
        Undefined=0,
        Processed=1,
        NotProcessed=2
    }
}
