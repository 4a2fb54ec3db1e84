using DRADELIN.Services.SmartAnalytics;

namespace DRADELIN.Base.Integration
{
    public static class SmartAnalyticsExtension
    {
        /// <summary>
        /// The marker as the service writes it in a status: the member's name in lower case
        /// ("none", "failed", "success", "return", "pause").
        /// </summary>
        public static string ToBaseViewRepresentation(this StatusMarker instance)
        {
            return instance.ToString().ToLowerInvariant();
        }
    }
}
