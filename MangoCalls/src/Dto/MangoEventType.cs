/*
 * Kinds of event: call, summary or recording, numbered from zero.
 */
namespace MangoCalls.Dto
{
    using MangoCalls.Common;

    public enum MangoEventType
    {
        Call,
        Summary,
        Recording
    }
}
