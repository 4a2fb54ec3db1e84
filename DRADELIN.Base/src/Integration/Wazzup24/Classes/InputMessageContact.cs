/*
 * Contact details attached to a Wazzup24 message; every field defaults to an empty string, and
 * matchingPhones is kept as a single string.
 */
namespace DRADELIN.Base.Integration.Wazzup24.Classes
{
    public class InputMessageContact
    {
        //DRADELIN.Base.Integration.Wazzup24.Classes.InputMessageContact
        public string name { get; set; } = "";
        public string phone { get; set; } = "";
        public string avatarUri { get; set; } = "";
        public string username { get; set; } = "";
        public string matchingPhones { get; set; } = "";
    }
}
