namespace DRADELIN.Base.Integration.AmoCRM.CallAnalysis
{
    /// <summary>
    /// Describes a recording moved to file storage and the analysis created from it.
    /// </summary>
    public class Response
    {
        /// <summary>
        /// Идентификатор перемещаемого файла в файловом хранилище
        /// </summary>
        public long? externalId { get; set; }

        /// <summary>
        /// Идентификатор анализа в сервсиа анализа звонков
        /// </summary>
        public long analysisId { get; set; }

        /// <summary>
        /// Адрес перемещенного файла
        /// </summary>
        public string linkToFile { get; set; }
    }
}
