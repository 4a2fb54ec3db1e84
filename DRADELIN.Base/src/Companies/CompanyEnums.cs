/*
 * Defines two enums of company settings: kinds of activity and tax models. Values are explicit, so
 * reordering members keeps their numbers. For activity types, None (-1) is kept apart from
 * Unspecified (0).
 */
namespace DRADELIN.Base.Companies
{
    /// <summary>Виды деятельности компании</summary>
    public enum ActivitiesTypes
    {
        None = -1,
        Unspecified = 0,
        Pawnshop = 1,
        MFK = 2,
        MKK = 3,
        Rent = 4,
        Leasing = 5,
        Bank = 6,
        Broker = 7,
        Provider = 8,
        IP = 9,
        vatIP = 10,
        SZ_IP = 11,
        PartsOnlyRetail = 12,
        PartsAndCarsCommission = 13
    }

    /// <summary>Системы налогообложения</summary>
    public enum TaxModels
    {
        Unspecified = 0,
        Osn = 1,
        UsnIncome = 2,
        UsnIncomeOutcome = 3,
        Envd = 4,
        Esn = 5,
        Patent = 6
    }
}
