/*
 * None is 0 and the default, followed by Paid 1 and Accured 2, with the names spelled as declared.
 */
namespace DRADELIN.Base.VehicleFines
{
    public enum PaymentInternalStatuses
    {
        None = 0,
        Paid = 1,
        Accured = 2
    }
}
