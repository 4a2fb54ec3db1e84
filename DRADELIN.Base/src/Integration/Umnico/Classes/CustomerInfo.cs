/*
 * Holds the customer of an Umnico lead as read from JSON; fields the payload omits read as empty
 * strings rather than null.
 */
namespace DRADELIN.Base.Integration.Umnico.Classes
{
    //DRADELIN.Base.Integration.Umnico.Classes.CustomerInfo
    public class CustomerInfo
    {
        public string id { get; set; } = "";
        public string login { get; set; } = "";
        public string name { get; set; } = "";
        public string avatar { get; set; } = "";
        public string email { get; set; } = "";
        public string phone { get; set; } = "";
    }
}
