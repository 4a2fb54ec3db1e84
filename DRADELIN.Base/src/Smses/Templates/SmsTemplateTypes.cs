/*
 * None is 0 here, unlike in SmsTaskTypes, so the default is None and Personal starts at 1.
 */
namespace DRADELIN.Base.Smses.Templates
{
    public enum SmsTemplateTypes
    {
        None = 0,

        Personal = 1,

        Mass = 2,

        UserEvent = 3,

        ClientEvent = 4
    }
}
