/*
 * Extends WazzupUser with an accountId string that defaults to empty.
 */
namespace DRADELIN.Base.Integration.Wazzup24.Classes
{
    public class WazzupUserItem : WazzupUser
    {
        public string accountId { get; set; } = "";
    }
}
