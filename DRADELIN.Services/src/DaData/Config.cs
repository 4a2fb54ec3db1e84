/*
 * Process-wide settings for DaData calls: two credential strings and two base URLs, all mutable
 * public static fields.
 */
namespace DRADELIN.Services.DaData
{
    public class Config
    {
        public static string Token = "YOUR_DADATA_TOKEN";
        public static string Secret = "YOUR_DADATA_SECRET";
        public static string ApiUrl = "https://cleaner.dadata.ru/api/v1/";
        public static string SuggestionsUrl = "https://suggestions.dadata.ru/suggestions/api/4_1/rs/";


    }
}
