namespace DRADELIN.Base.Dictionaries.VirtualDictionaries
{
    /// <summary>
    /// Значение 
    /// </summary>
    public class VirtualDictItem
    {
        /// <summary>
        /// Код значения
        /// </summary>
        public string Code { get; set; } = "";
        /// <summary>
        /// Имя значения
        /// </summary>
        public string Name { get; set; } = "";
        /// <summary>
        /// Краткое описание значения (в столбце таблицы)
        /// </summary>
        /// <remarks>
        /// поле не обязательно для реализации и может не заполняться
        /// </remarks>
        public string Summary { get; set; } = "";
        /// <summary>
        /// Дорполнительное краткое описание значения (в столбце таблицы)
        /// </summary>
        /// <remarks>
        /// поле не обязательно для реализации и может не заполняться
        /// </remarks>
        public string Summary2 { get; set; } = "";
    }
}
