/*
 * Explicit values from 0 to 8 fix each project's number, so reordering the members keeps those
 * numbers, and EProkat is the default.
 */
namespace DRADELIN.Base.Strategy
{
    public enum ProjectType
    {
        EProkat = 0,
        XLombard = 1,
        ReCall = 2,
        Rnd = 3,
        XAuto = 4,
        Zalsatro = 5,
        OsagoHistory = 6,
        Agency = 7,
        PawnshopProject = 8
    }
}
