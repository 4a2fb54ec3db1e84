/*
 * Lists the kinds of object attached to an event, numbered explicitly from None = 0 to 15. Calls
 * are split by direction, and file links are split by media type.
 */
namespace DRADELIN.Base.Events
{
    /// <summary>Тип вложенного объекта события</summary>
    public enum EventSlaveObjectType
    {
        None = 0,
        Comment = 1,
        Sms = 2,
        Mail = 3,
        Message = 4,
        Error = 5,
        Warning = 6,
        InCall = 7,
        OutCall = 8,
        JSonImagesMessage = 9,
        JSonChangesHistoryItem = 10,
        TpsEvent = 11,
        ImageFileLink = 12,
        AudioFileLink = 13,
        VideoFileLink = 14,
        DocumentFileLink = 15
    }
}
