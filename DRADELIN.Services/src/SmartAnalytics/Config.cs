namespace DRADELIN.Services.SmartAnalytics
{
    /// <summary>
    /// Settings of the SmartAnalytics client. The program sets the account and the saved pipeline
    /// and statuses from its own settings (Modules_SmartAnalytics_*); the fields are static, so
    /// they hold for every caller.
    /// </summary>
    public class Config
    {
        public static string ApiUrl = "https://api.smartanalytics.io/api/v1/";
        public static string Username = "";
        public static string Password = "";
        public static string Pipeline = "";
        public static string StatusesJSON = "";
    }
}
