namespace DRADELIN.Services.Roistat
{
    /// <summary>
    /// Settings of the Roistat client. The program sets the key and the project from its own
    /// settings (Modules_Roistat_*); the fields are static, so they hold for every caller.
    /// </summary>
    public class Config
    {
        public static string ApiUrl = "https://cloud.roistat.com/api/v1/";
        public static string ApiToken = "";
        public static string ApiProjectId = "";
    }
}
