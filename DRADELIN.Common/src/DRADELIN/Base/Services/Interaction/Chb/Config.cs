/*
 * Keeps one switch, whether uploads to the credit history bureau are on, as a stored configuration
 * value under a single key. Init asks the shared configuration to set the key up with the default
 * "0", and the property reads and writes it as "1" or "0".
 */
namespace DRADELIN.Base.Services.Interaction.Chb
{
    /// <summary>
    /// Settings of the credit history bureau uploads.
    /// </summary>
    public class Config : IConfig
    {
        private const string ModulesChbsUploadEnabled = "ModulesChbsUploadEnabled";

        private static Config _instance;
        public static Config Instance => _instance ?? (_instance = new Config());

        private Config() { }

        /// <summary>
        /// Инициализация параметров конфигурации
        /// </summary>
        public bool Init(out string error)
        {
            string value;
            error = DRADELIN.Base.Config.InitConfigurationValue(ModulesChbsUploadEnabled, out value, "0");
            // Success means no error text came back.
            return string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// Выгрузка в БКИ включена
        /// </summary>
        public bool ModulesChbsUploadEnabledBool
        {
            // Any stored value other than exactly "1", including null, reads as false.
            get { return "1" == DRADELIN.Base.Config.GetConfigurationValue(ModulesChbsUploadEnabled); }
            set { DRADELIN.Base.Config.SetConfigurationValue(ModulesChbsUploadEnabled, value ? "1" : "0"); }
        }
    }
}
