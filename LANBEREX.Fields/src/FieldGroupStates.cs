using Newtonsoft.Json;

namespace LANBEREX.Fields
{
    /// <summary>
    /// CurrentStep gives NeedAddInfo priority, then EditFail, EditValues and EditSuccess. ClearAll
    /// resets every step to New.
    /// </summary>
    public enum FieldGroupStates
    {
        /// <summary>
        /// не заполнялась
        /// </summary>
        New = 0,
        /// <summary>
        /// В процессе редактирования
        /// </summary>
        EditValues = 1,
        /// <summary>
        /// Отредактирована успешно
        /// </summary>
        EditSuccess = 2,
        /// <summary>
        /// Отредактирована некорректно/не полностью
        /// </summary>
        EditFail = 3,
        /// <summary>
        /// Дозаполняется
        /// </summary>
        NeedAddInfo = 4
    }
}
