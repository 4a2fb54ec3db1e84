namespace DRADELIN.Base.Geovisor
{
    /// <summary>
    /// Settings of the Geovisor violations (table kenejda_service).
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Title of the charge category whose charges carry a kenejda_service record id in
        /// SomeObjectId (setting "geovisorPaymentCategoryTitle"; "" while not set).
        /// </summary>
        public static string PaymentCategoryTitle
        {
            get { return DRADELIN.Base.Config.GetConfigurationValue("geovisorPaymentCategoryTitle") ?? ""; }
        }
    }
}
