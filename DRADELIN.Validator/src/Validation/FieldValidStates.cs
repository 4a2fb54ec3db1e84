namespace DRADELIN.Validator.Validation
{
    /// <summary>
    /// Итог проверки поля. Проверка знает два итога; остальные имена - те же два значения под
    /// именами, которыми их называют отдельные обработчики форм.
    /// </summary>
    public enum FieldValidStates
    {
        /// <summary> Значение прошло проверку </summary>
        Valid = 0,

        /// <summary> Значение не прошло проверку </summary>
        Invalid = 1,

        Ok = Valid,
        ok = Valid,
        OK = Valid,
        VALID = Valid,
        Success = Valid,
        ValidSuccess = Valid,
        ValidValue = Valid,

        Error = Invalid,
        error = Invalid,
        InvalidValue = Invalid,
        NOT_VALID = Invalid,
        Fail = Invalid,
    }
}
