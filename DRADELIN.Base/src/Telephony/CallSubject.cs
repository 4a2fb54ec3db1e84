/*
 * Unknown is 0 and the default. The subjects are numbered explicitly from 1 to 10, with AgentsCall
 * 9 and EmployeesCall 10 last.
 */
namespace DRADELIN.Base.Telephony
{
    public enum CallSubject
    {
        Unknown = 0,
        Loan = 1,
        Buyout = 2,
        Buy = 3,
        Commission = 4,
        Consultation = 5,
        Rectification = 6,
        Common = 7,
        CallingDebtors = 8,
        AgentsCall=9,
        EmployeesCall=10
    }
}
