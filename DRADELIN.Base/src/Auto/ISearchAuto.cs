namespace DRADELIN.Base.Auto
{
    /// <summary>
    /// Auto search that exposes its result and takes a text pattern.
    /// </summary>
    public interface ISearchAuto
    {
        /// <summary>
        /// Result of the last search.
        /// </summary>
        AutoInfo SearchResult { get; }

        /// <summary>
        /// Контекст: если не Null, то поиск будет осуществляться с учетом переданного контекста
        /// </summary>
        object SearchContext { get; set; }
        
        /// <summary>
        /// Отменить поиск (флагов т/с)
        /// </summary>
        bool DisableFilterForFlags { get; set; }
        
        /// <summary>
        /// Write-only text to search for.
        /// </summary>
        string TextPattern { set; }
    }
}
