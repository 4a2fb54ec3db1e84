namespace DRADELIN.Validator.Validation
{
    /// <summary>
    /// Причина, по которой поле не прошло проверку. Повторяющиеся по смыслу имена отдельных
    /// обработчиков форм - синонимы.
    /// </summary>
    public enum ValidErrorCodes
    {
        /// <summary> Ошибки нет </summary>
        NONE = 0,

        /// <summary> Значение не передано </summary>
        EmptyRequiredValue,

        /// <summary> Передан null </summary>
        NullValue,

        /// <summary> Значение не приводится к типу поля </summary>
        TypeConversationError,

        /// <summary> Значение не прошло проверку (текст ошибки в ErrorDesription) </summary>
        Custom,

        /// <summary> Значение неверно </summary>
        ValidationError,

        /// <summary> Значения полей противоречат правилам операции </summary>
        BusinessLogicError,

        /// <summary> Поле не заполнено </summary>
        NotFilled,

        /// <summary> У клиента нет телефона </summary>
        ClientHasNotPhone,

        valid_error = ValidationError,
        ValidationFailed = ValidationError,
        Error = ValidationError,
        notCorrectFormat = ValidationError,
        BusinessLogicNotValid = BusinessLogicError,
        ComplexValidationError = BusinessLogicError,
        EmptyIn = NotFilled,
    }
}
