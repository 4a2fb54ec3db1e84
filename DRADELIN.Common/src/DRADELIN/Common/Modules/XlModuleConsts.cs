/*
 * String constants name module lists and modules by symbolic identifier, grouped in two static
 * classes. Each class also has an All property that hands its own type to
 * ReflectionUtils.GetConstantsOfType<string>, so the set of identifiers it offers comes from that
 * helper rather than from a hand-kept array.
 */
using DRADELIN.Base.Common.Utils.Reflection;
using System.Collections.Generic;

namespace DRADELIN.Common.Modules
{
    /// <summary>
    /// Константы списков модулей.
    /// Символьные идентификаторы.
    /// </summary>
    public static class XlModuleLists
    {
        /// <summary>
        /// Currently the only list constant, so All here works over a single declared value.
        /// </summary>
        public const string CurrentContractsModuleList = "CurrentContractsModuleList";

        public static IEnumerable<string> All
        {
            get
            {
                // The helper runs again on every read of All, because the getter calls it each
                // time and keeps no cached result.
                return ReflectionUtils.GetConstantsOfType<string>(typeof(XlModuleLists));
            }
        }
    }

    /// <summary>
    /// Константы идентификаторов модулей.
    /// Символьные идентификаторы.
    /// </summary>
    public static class XlModuleIds
    {
        /// <summary>
        /// Each value is the name with its trailing Id suffix removed, except
        /// OldWebInterfaceModuleId, whose value keeps the suffix.
        /// </summary>
        public const string CurrentContractsModuleId = "CurrentContractsModule";
        public const string AllContractsModuleId = "AllContractsModule";
        public const string PlainLeasingContractsModuleId = "PlainLeasingContractsModule";
        public const string ClosedContractsModuleId = "ClosedContractsModule";
        public const string SalonContractsModuleId = "SalonContractsModule";
        public const string ComissionContractsModuleId = "ComissionContractsModule";
        public const string SaledContractsModuleId = "SaledContractsModule";
        public const string AccountsOperationsControlModuleId = "AccountsOperationsControlModule";
        public const string ArchiveContractsModuleId = "ArchiveContractsModule";
        public const string CollateralModuleId = "CollateralModule";
        public const string ReportsModuleId = "ReportsModule";
        public const string InvestorsModuleId = "InvestorsModule";
        public const string OldWebInterfaceModuleId = "OldWebInterfaceModuleId";

        /// <summary>
        /// The three Installment identifiers are declared in the same class, so the same All call
        /// covers them.
        /// </summary>
        public const string InstallmentOpenedContractsModuleId = "InstallmentOpenedContractsModule";
        public const string InstallmentArchiveContractsModuleId = "InstallmentArchiveContractsModule";
        public const string InstallmentClosedContractsModuleId = "InstallmentClosedContractsModule";

        public static IEnumerable<string> All
        {
            get
            {
                return ReflectionUtils.GetConstantsOfType<string>(typeof(XlModuleIds));
            }
        }
    }
}
