namespace DRADELIN.Base.Requests.RequestStateLog
{
    /// <summary>
    /// Storage settings for request status log entries.
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Имя таблицы в базе данных
        /// </summary>
        public const string DbTableName = "request_state_log";
    }
}
