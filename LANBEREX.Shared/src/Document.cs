namespace LANBEREX.Shared
{
    /// <summary>
    /// Шаг оценки документов
    /// </summary>
    public class Document
    {
        /// <summary>
        /// Код
        /// </summary>
        public string Code = "";

        /// <summary>
        /// Заголовок документа
        /// </summary>
        public string Title = "";

        /// <summary>
        /// Состояние документа (проверен/не проверен)
        /// </summary>
        public bool IsChecked = false;

        /// <summary>
        /// Код связанного объекта
        /// </summary>
        public string LinkedCode = "";

    }
}
