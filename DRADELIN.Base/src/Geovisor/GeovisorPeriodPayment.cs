/*
 * A long-backed enum with two explicit values, 1 and 2.
 */
namespace DRADELIN.Base.Geovisor
{
    public enum GeovisorPeriodPayment : long
    {
        EveryViolation = 1L,
        AfterNViolationPerDay = 2L
    }
}
