/*
 * Holds a contact's name, phone and username, each defaulting to an empty string.
 */
namespace DRADELIN.Base.Integration.Wazzup24.Classes
{
    public class InputMessageContact
    {
        public string name { get; set; } = "";

        public string phone { get; set; } = "";

        public string username { get; set; } = "";
    }
}
