namespace LANBEREX.Fields
{
    #region Различные простые набор состояний объектов

    /// <summary>
    /// Состояние группы полей: NeedAddInfo = F; EditValues = T; EditSuccess = T|F; EditFail = F; New = F;
    /// </summary>
    public enum FieldGroupStates
    {
        NeedAddInfo,
        EditValues,
        EditSuccess,
        EditFail,
        New
    }

    /// <summary>
    /// Состояние объекта. Предупреждение: ошибка, нет предупреждений.
    /// </summary>
    public enum ObjectWarningState
    {
        Error,
        Warning,
        NoWarnings
    }

    #endregion


    /// <summary>
    /// Simple enumerator, no vars or parameters. Default - Usual.
    /// </summary>
    public enum MacroFieldTypes
    {
        /// <summary>
        /// Unknown type
        /// </summary>
        Unknown,
        /// <summary>
        /// Complex field (contains other fields)
        /// </summary>
        Complex,
        /// <summary>
        /// Dictionary field
        /// </summary>
        Dict,
        /// <summary>
        /// Multiselect dictionary field
        /// </summary>
        MultiDict,
        /// <summary>
        /// Editable dictionary field
        /// </summary>
        EndDict,
        /// <summary>
        /// Usual field with any value
        /// </summary>
        Usual
    }
}
