namespace DRADELIN.Services.Mango
{
    /// <summary>
    /// Settings of the Mango call-tracking client; the program sets the key and the widget from
    /// its own settings (Modules_MangoCalltracking_*).
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Address of the call-tracking API that takes the widget's deals; none is known here, so
        /// the program has to set it before deals are sent.
        /// </summary>
        public static string ApiUrl = "";
        public static string Token = "";
        public static string WidgetId = "";
    }
}
