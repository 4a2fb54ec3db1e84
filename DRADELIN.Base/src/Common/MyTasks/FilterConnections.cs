namespace DRADELIN.Base.Common.MyTasks
{
    /// <summary>
    /// Варианты логической связки условий ("И" и "ИЛИ")
    /// </summary>
    public enum FilterConnections
    {
        /// <summary>
        /// Логическое "И"
        /// </summary>
        And = 0,

        /// <summary>
        /// Логическое "ИЛИ"
        /// </summary>
        Or = 1
    }
}
