/*
 * There are no explicit values, so Mango is 0 and the default, followed by Uis 1 and Mirerel 2.
 */
namespace DRADELIN.Base.Telephony
{
    public enum TelephonyProvider
    {
        Mango,

        Uis,

        Mirerel
    }
}
