/*
 * A Wazzup24 user with id, name and phone, each defaulting to an empty string.
 */
namespace DRADELIN.Base.Integration.Wazzup24.Classes
{
    public class WazzupUser
    {
        //DRADELIN.Base.Integration.Wazzup24.Classes.WazzupUser
        public string id { get; set; } = "";

        public string name { get; set; } = "";

        public string phone { get; set; } = "";
    }
}
