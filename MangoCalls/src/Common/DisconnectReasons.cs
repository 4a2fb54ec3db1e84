/*
 * Reasons a call ended; only Unknown, fixed at zero, is defined.
 */
namespace MangoCalls.Common
{
    public enum DisconnectReasons
    {
        Unknown = 0
    }
}
