/*
 * None is -1 and every other task type has an explicit value, from Personal 0 to ClientRules 5, so
 * zero means Personal.
 */
namespace DRADELIN.Base.Smses
{
    public enum SmsTaskTypes
    {
        None = -1,

        Personal = 0,

        Mass = 1,

        Event = 2,

        Delivery = 3,

        Reminder = 4,

        ClientRules = 5,
    }
}
