/*
 * Telegram bot message kinds. Blank is -1, so Register starts at zero.
 */
namespace DRADELIN.Base.Bots.Telegram.Common
{
    public enum MessagesTypes
    {
        Blank = -1,
        Register,
        AddRequest,
        RequestStatus,
        GetRequests,
        Authorize,
        RejectOperation,
        Ping,
        Logout,
        NeedMoney,
        Contacts
    }
}
