namespace DRADELIN.Base.Modules.Configs.Integration
{
    /// <summary>
    /// Settings of the integration API, kept as database config keys named as the properties.
    /// </summary>
    public class IntegrationConfig : IIntegrationConfig, IModuleConfig
    {
        private static IntegrationConfig _instance;

        public static IntegrationConfig Instance => _instance ?? (_instance = new IntegrationConfig());

        private IntegrationConfig()
        {
        }

        private const string KeyIntegrationApiKey = "IntegrationApiKey";

        /// <summary>
        /// Adds every missing key with its default; gives the collected error text.
        /// </summary>
        public bool Init(out string error)
        {
            var errorBuilder = new System.Text.StringBuilder();
            string err;
            errorBuilder.Append(Config.InitConfigurationValue(KeyIntegrationApiKey, out err, ""));
            error = errorBuilder.ToString();
            return string.IsNullOrEmpty(error);
        }

        public string IntegrationApiKey
        {
            get { return Config.GetConfigurationValue(KeyIntegrationApiKey) ?? ""; }
            set { Config.SetConfigurationValue(KeyIntegrationApiKey, value ?? ""); }
        }
    }
}
