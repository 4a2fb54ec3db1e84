/*
 * Data holder: one string property defaulting to empty and four integers defaulting to zero.
 */
namespace DRADELIN.Base.Users
{
    using Newtonsoft.Json;

    public class LayoutItem
    {
        public string i { get; set; } = "";

        public int w { get; set; }

        public int h { get; set; }

        public int x { get; set; }

        public int y { get; set; }
    }
}
