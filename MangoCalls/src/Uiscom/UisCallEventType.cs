/*
 * Call event kinds, with Unknown first so that it is zero.
 */
namespace MangoCalls.Uiscom
{
    public enum UisCallEventType
    {
        Unknown,
        InCall,
        OutCall,
        CallAppeared,
        TalkStart,
        TalkEnd,
        CallEnd,
        MissedCall,
        CallRecording,
    }
}
