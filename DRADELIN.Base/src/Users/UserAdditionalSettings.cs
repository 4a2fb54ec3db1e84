/*
 * Per-user settings object mapped to JSON with Newtonsoft, where each property is read and written
 * under its JsonProperty key rather than its C# name, so renaming a property leaves stored JSON
 * intact. Strings default to empty and the first two lists to empty lists, so JSON missing those
 * keys still yields usable values instead of null.
 */
namespace DRADELIN.Base.Users
{
    using System;
    using System.Collections.Generic;

    using Newtonsoft.Json;

    using DRADELIN.Base.Modules.DtoFactory.Classes;

    public class UserAdditionalSettings
    {
        [JsonProperty(PropertyName = "favoritesObjects")]
        public List<BaseObjectFavoritesLinkDto> FavoritesObjects { get; set; }  = new List<BaseObjectFavoritesLinkDto>();

        [JsonProperty(PropertyName = "favoritesModules")]
        public List<FavoriteModule> FavoritesModulesNew { get; set; } = new List<FavoriteModule>();

        [JsonProperty(PropertyName = "telephonyInternalNumber")]
        public string TelephonyInternalNumber { get; set; } = "";

        [JsonProperty(PropertyName = "telephonyEmployeeId")]
        public string TelephonyEmployeeId { get; set; } = "";

        /// <summary>
        /// Stored data is matched on the key string exactly as written here, not on the property
        /// name.
        /// </summary>
        [JsonProperty(PropertyName = "telephonyVirtuaNumber")]
        public string TelephonyVirtualNumber { get; set; } = "";

        [JsonProperty(PropertyName = "telephonyMirerelSubId")]
        public string TelephonyMirerelSubId { get; set; } = "";

        [JsonProperty(PropertyName = "telephonyLinesNames")]
        public string TelephonyLinesNames { get; set; } = "";

        [JsonProperty(PropertyName = "saveTelephonySettingsInProfile")]
        public bool SaveTelephonySettingsInProfile { get; set; }
        
        [JsonProperty(PropertyName = "certSerialNumber")]
        public string CertSerialNumber { get; set; } = "";

        [JsonProperty(PropertyName = "activeToDateChecked")]
        public bool ActiveToDateChecked { get; set; }

        /// <summary>
        /// Null means no date was set.
        /// </summary>
        [JsonProperty(PropertyName = "activeToDate")]
        public DateTime? ActiveToDate { get; set; }

        /// <summary>
        /// With no initializer this stays null when the JSON lacks the key, so readers must check
        /// for null before iterating.
        /// </summary>
        [JsonProperty(PropertyName = "layoutItems")]
        public List<LayoutItem> LayoutItems { get; set; }
    }

}
