namespace DRADELIN.Base.Common.DocumentDatas
{
    /// <summary>
    /// Category of a document inside the system. None is 0.
    /// </summary>
    public enum DocumentInSystemCategories
    {
        /// <summary>
        /// Нет
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Шаблон документа
        /// </summary>
        DocumentTemplate = 1,
    }
}
