namespace DRADELIN.Base.Modules.Configs.Acquiring
{
    using System;

    /// <summary>
    /// Settings of the acquiring module: the queue its payment notices come through, kept as
    /// database config keys.
    /// </summary>
    public class AcquiringConfig : IAcquiringConfig, IModuleConfig
    {
        private static AcquiringConfig _instance;

        public static AcquiringConfig Instance => _instance ?? (_instance = new AcquiringConfig());

        private AcquiringConfig()
        {
        }

        private const string KeyModuleEnable = "modules_Acquiring_Enable";
        private const string KeyRabbitMqConnectionString = "AcquiringRabbitMqConnectionString";
        private const string KeyAcquiringExchange = "AcquiringExchange";

        public bool Init(out string error)
        {
            var errorBuilder = new System.Text.StringBuilder();
            string err;
            errorBuilder.Append(Config.InitConfigurationValue(KeyModuleEnable, out err, "0"));
            errorBuilder.Append(Config.InitConfigurationValue(KeyRabbitMqConnectionString, out err, ""));
            errorBuilder.Append(Config.InitConfigurationValue(KeyAcquiringExchange, out err, ""));
            error = errorBuilder.ToString();
            return string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Whether the acquiring module is switched on ("1").
        /// </summary>
        public static bool ModuleEnable => Config.GetConfigurationValue(KeyModuleEnable) == "1";

        public string RabbitMqConnectionString => Config.GetConfigurationValue(KeyRabbitMqConnectionString) ?? "";

        public string AcquiringExchange => Config.GetConfigurationValue(KeyAcquiringExchange) ?? "";

        public string RegKey => Config.RegKey;

        /// <summary>
        /// Raised by FireSettingsChsnged with the settings before and after a reload.
        /// </summary>
        public event Action<IAcquiringConfig, IAcquiringConfig> SettingsChanged;

        /// <summary>
        /// Tells the subscribers that the settings may have changed since old was taken.
        /// </summary>
        public void FireSettingsChsnged(IAcquiringConfig old)
        {
            SettingsChanged?.Invoke(old, this);
        }
    }
}
