namespace DRADELIN.Base.Modules.Configs.Acquiring
{
    /// <summary>
	/// Интерфейс общих настроек модуля эквайринга
	/// </summary>
	public interface IAcquiringConfig
    {
        /// <summary>
        /// Connection string and exchange name for the message broker used by acquiring.
        /// </summary>
        string RabbitMqConnectionString { get; }

        string AcquiringExchange { get; }

	    /// <summary>
	    /// Registration key for the acquiring module.
	    /// </summary>
	    string RegKey { get; }
	}
}
