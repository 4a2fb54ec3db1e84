/*
 * Number category: Undefined is zero, and Unknown is a separate member.
 */
namespace MangoCalls.Common
{
    public enum NumberTypes
    {
        Undefined,
        Internal,
        External,
        Unknown
    }
}
