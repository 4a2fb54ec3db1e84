/*
 * One Wazzup24 error with a code and description; ToString joins them with a colon, so code 400
 * and description bad give 400:bad.
 */
namespace DRADELIN.Base.Integration.Wazzup24.Classes
{
    public class WazzaupError
    {
        //DRADELIN.Base.Integration.Wazzup24.Classes.WazzaupError
        public string code { get; set; } = "";

        public string description { get; set; } = "";

        public override string ToString()
        {
            return this.code + ":" + this.description;
        }
    }
}
