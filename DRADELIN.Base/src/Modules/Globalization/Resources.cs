namespace DRADELIN.Base.Globalization
{
    /// <summary>
    /// Подписи интерфейса.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Подпись неизвестного (не заданного) значения.
        /// </summary>
        public static string LABEL_UnknownValue => "неизвестно";
    }
}
