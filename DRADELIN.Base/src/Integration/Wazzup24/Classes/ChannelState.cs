/*
 * Channel states with None first, so an unset value is None. The others follow implicitly.
 */
namespace DRADELIN.Base.Integration.Wazzup24.Classes
{
    public enum ChannelState
    {
        None,
        active,
        init,
        disabled,
        phoneUnavailable,
        qridle,
        openelsewhere,
        notEnoughMoney,
        foreignphone,
        unauthorized,
        waitForPassword,
        blocked
    }
}
