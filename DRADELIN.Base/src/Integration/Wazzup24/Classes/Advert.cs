/*
 * Holds six string fields describing an advert. There is no logic and no default values.
 */
namespace DRADELIN.Base.Integration.Wazzup24.Classes
{
    public class Advert
    {
        public string id { get; set; }

        public string url { get; set; }

        public string sha1 { get; set; }

        public string type { get; set; }

        public string title { get; set; }

        public string locationTitle { get; set; }
    }
}
