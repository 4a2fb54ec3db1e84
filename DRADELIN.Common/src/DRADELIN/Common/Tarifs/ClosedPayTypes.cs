/*
 * Lists four pay types with explicit values 0 to 3, so their numbers stay stable.
 */
using DRADELIN.Base;
using DRADELIN.Base.Requests;
using DRADELIN.Base.UserLogs;
using DRADELIN.Common.Contracts;
using LANBEREX.Fields;

namespace DRADELIN.Common.Tarifs
{
    public enum ClosedPayTypes
    {
        PeriodPay = 0, DaylyPay = 1, MinPay = 2, ZeroPay = 3,
    }
}
