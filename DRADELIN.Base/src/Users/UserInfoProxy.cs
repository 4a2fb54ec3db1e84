/*
 * Resolves a user ID to a name and IP address: ID -1 is "system" with an empty IP, the session's
 * own user comes from ClientSession's current fields, and any other user comes from
 * GetLoggedUserInfo.
 */
namespace DRADELIN.Base.Users
{
    public class UserInfoProxy
    {
        public UserInfoProxy(long userId)
        {
            UserId = userId;
        }

        public long UserId { get; private set; }

        public string GetUserName()
        {
            if (UserId == -1)
            {
                return "system";
            }
            else if (UserId == ClientSession.Instance.CurrentUserId)
            {
                return ClientSession.Instance.CurrentUserName;
            }
            else
            {
                // GetLoggedUserInfo gives a pair whose first element is the name here and whose
                // second is the IP in GetUserIP.
                return ClientSession.Instance.GetLoggedUserInfo(UserId).Item1;
            }
        }

        public string GetUserIP()
        {
            if (UserId == -1)
            {
                return "";
            }
            else if (UserId == ClientSession.Instance.CurrentUserId)
            {
                return ClientSession.Instance.IpAddress;
            }
            else
            {
                return ClientSession.Instance.GetLoggedUserInfo(UserId).Item2;
            }
        }
    }
}
