/*
 * None is 0 and the default, and each event type has a fixed value from SpeedOver 1 to Maintenance
 * 8.
 */
namespace DRADELIN.Base.TpsEvents
{
    public enum TpsEventTypes
    {
        None = 0,

        SpeedOver = 1,

        ZoneChanged = 2,

        ConnectionLost = 3,

        SpeedOverGis = 4,

        BeaconChanged = 5,

        Idle = 6,

        ParamaterInMessage = 7,

        Maintenance = 8
    }
}
