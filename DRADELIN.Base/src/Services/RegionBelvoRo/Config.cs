namespace DRADELIN.Base.Services.RegionBelvoRo
{
    /// <summary>
    /// Address of the regions directory service (subjects, their regions with time zones, and
    /// cities); static, so a run can point it elsewhere.
    /// </summary>
    public class Config
    {
        public static string ApiUrl = "https://region.belvoro.example/api/";
    }
}
