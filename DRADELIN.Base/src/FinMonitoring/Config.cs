using DRADELIN.Finmonitoring.Classes;

namespace DRADELIN.Base.FinMonitoring
{
    /// <summary>
    /// Settings of the financial monitoring module.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Adds the missing per-list date settings with an empty default.
        /// </summary>
        public static bool Init(out string exception)
        {
            exception = "";
            foreach (RosFinCatalogType catalog in System.Enum.GetValues(typeof(RosFinCatalogType)))
                if (!Base.Config.InitConfigurationValue("modules_Fin_LastReestrDate_" + catalog, out string _, "", out exception))
                    return false;
            return true;
        }

        /// <summary>
        /// Stores, as a setting per list, the date (dd.MM.yyyy) of the latest published
        /// Rosfinmonitoring list the daily task fetched.
        /// </summary>
        /// <param name="catalogDate">Date of the list</param>
        /// <param name="catalog">The list</param>
        public static void Set_Modules_Fin_LastReestrDate(string catalogDate, RosFinCatalogType catalog)
        {
            Base.Config.SetConfigurationValue("modules_Fin_LastReestrDate_" + catalog, catalogDate, null);
        }
    }
}
