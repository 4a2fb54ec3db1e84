/*
 * Holds the API key and base address every request URL starts from.
 */
namespace DRADELIN.CallTouch
{
    public partial class API
    { 
        public static string ApiToken = "";

        public static string ApiUrl = "https://api.calltouch.ru/";
    }
}
