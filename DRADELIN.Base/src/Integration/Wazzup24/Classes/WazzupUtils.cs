/*
 * Converts a channel state string into the ChannelState enum; ChannelInfo.ChannelState calls it
 * with either state or status. Matching is exact and case-sensitive.
 */
namespace DRADELIN.Base.Integration.Wazzup24.Classes
{
    public class WazzupUtils
    {
        public static ChannelState GetChannelState(string channelState)
        {
            switch (channelState)
            {
                case "active":
                    return ChannelState.active;
                case "init":
                    return ChannelState.init;
                case "disabled":
                    return ChannelState.disabled;
                case "phoneUnavailable":
                    return ChannelState.phoneUnavailable;
                case "qridle":
                    return ChannelState.qridle;
                case "openelsewhere":
                    return ChannelState.openelsewhere;
                case "notEnoughMoney":
                    return ChannelState.notEnoughMoney;
                case "foreignphone":
                    return ChannelState.foreignphone;
                case "unauthorized":
                    return ChannelState.unauthorized;
                case "waitForPassword":
                    return ChannelState.waitForPassword;
                // Three different input strings collapse into blocked, so callers cannot tell them
                // apart after mapping.
                case "blocked":
                case "error":
                case "need action":
                    return ChannelState.blocked;
                // Null, empty or unknown strings, including case variants such as "Active", map to
                // ChannelState.None rather than throwing.
                default:
                    return ChannelState.None;
            }
        }
    }
}
