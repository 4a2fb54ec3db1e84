namespace DRADELIN.Base.Modules.DtoFactory.Classes
{
    /// <summary>
    /// Команда
    /// </summary>
    public class CommandDto
    {
        /// <summary>
        /// Отображаемый заголовок
        /// </summary>
        public string Title { get; set; } = "";

        /// <summary>
        /// Код команды
        /// </summary>
        public string Code { get; set; } = "";
    }
}
