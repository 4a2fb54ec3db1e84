/*
 * The explicit values run from 0 to 3, which makes SaveAsContactPerson the default choice.
 */
namespace DRADELIN.Base.Telephony
{
    public enum AlreadyExistPhoneVariants
    {
        SaveAsContactPerson = 0,
        ChangeClient = 1,
        SavePhoneNoMatter = 2,
        LeaveUnchanged = 3
    }
}
