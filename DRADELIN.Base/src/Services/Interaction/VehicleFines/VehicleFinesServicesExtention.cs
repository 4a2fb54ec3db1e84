/*
 * Gives each fines provider type a display name, such as "shtrafov.net V3" for ShtrafovnetV3. A
 * value with no case, including an undefined number cast to the enum, yields an empty string.
 */
using System.Security.AccessControl;

namespace DRADELIN.Base.Services.Interaction.VehicleFines
{
    public static class VehicleFinesServicesExtention
    {
        /// <summary>
        /// As an extension method it is called as providerType.ToBaseViewRepresentation().
        /// </summary>
        public static string ToBaseViewRepresentation(this FinesProviderTypes instance)
        {
            switch (instance)
            {
                case FinesProviderTypes.Shtrafovnet:
                    return "shtrafov.net";
                case FinesProviderTypes.ShtrafovnetV3:
                    return "shtrafov.net V3";
                case FinesProviderTypes.Taksi_0Nalog:
                    return "1c.0nalog.com";
                case FinesProviderTypes.Onlinegibdd:
                    return "onlinegibdd.ru";
                case FinesProviderTypes.OnlinegibddV3:
                    return "onlinegibdd.ru V3";
                case FinesProviderTypes.EProkat:
                    return "eprokat";
                default:
                    return "";
            }
        }
    }
}
