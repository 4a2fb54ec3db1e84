namespace DRADELIN.Base.Modules.Configs.Integration
{
    /// <summary>
    /// Key used to authorize calls to the integration API.
    /// </summary>
    public interface IIntegrationConfig
    {
        /// <summary>
        /// Ключ авторизации для API
        /// </summary>
        string IntegrationApiKey { get; set; }
    }
}
