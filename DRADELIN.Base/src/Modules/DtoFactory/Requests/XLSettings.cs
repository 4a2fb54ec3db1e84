namespace DRADELIN.Base.Modules.DtoFactory.Requests
{
    /// <summary>
    /// Общие значения представлений заявки.
    /// </summary>
    public static class XLSettings
    {
        /// <summary>
        /// Значение (и текст) пустого выбора в списках.
        /// </summary>
        public const string EmptyString = "";
    }
}
