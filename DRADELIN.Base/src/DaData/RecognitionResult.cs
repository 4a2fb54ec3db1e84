namespace DRADELIN.Base.DaData
{
    /// <summary>
    /// Статус распознавания отдельного поля
    /// </summary>
    public enum RecognitionResult
    {
        /// <summary>
        /// None comes first so that the default value means no recognition was done.
        /// </summary>
        None,
        Success,
        Warning,
        Fail,
        Manual
    }
}
