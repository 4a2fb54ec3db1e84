namespace DRADELIN.Base.Events
{
    /// <summary>
    /// Контейнер для файлов
    /// </summary>
    public class FileLinkContainer
    {
        /// <summary>
        /// Slave type describing the attached file content.
        /// </summary>
        public EventSlaveObjectType ContentType{ get; set; }

        /// <summary>
        /// Описание вложенного файла
        /// </summary>
        public string Comment { get; set; } = "";

        public string OrinalName { get; set; } = "";

        public string Url { get; set; } = "";
    }
}
