namespace DRADELIN.Validator.Validation
{
    /// <summary>
    /// Проверка, которой подвергается приведённое значение поля. Остальные имена - те же проверки
    /// под именами, которыми их называют отдельные обработчики форм: имена, которые обычно идут с
    /// функцией Validator, означают Custom; имена, называющие только тип значения, означают None.
    /// </summary>
    public enum ValidationValueType
    {
        /// <summary> Без проверки </summary>
        None = 0,

        /// <summary> Проверка функцией FieldValidResult.Validator </summary>
        Custom,

        /// <summary> Непустая строка </summary>
        NotEmptyString,

        /// <summary> Число больше 0 </summary>
        Greater0,

        /// <summary> Число не 0 </summary>
        NotZero,

        /// <summary> Число не меньше 0 </summary>
        NotNegative,

        /// <summary> Дата позже текущего времени сервера </summary>
        DateTimeFuture,

        /// <summary> Дата позже текущего времени UTC </summary>
        DateTimeUTCFuture,

        NotEmpty = Custom,
        String = Custom,
        Json = Custom,
        JObjectStr = Custom,
        AutoValidation = Custom,
        text = Custom,
        Null = Custom,
        mustBeEnum = Custom,
        Int = Custom,

        mustBeNotEmpty = NotEmptyString,
        NonEmptyText = NotEmptyString,
        Required = NotEmptyString,

        NotEmptyPositive = Greater0,
        PositiveDecimal = Greater0,
        PositiveDigitsOnly = Greater0,
        NotNegativeDecimal = NotNegative,
        NotZeroLong = NotZero,

        Long = None,
        LongValue = None,
        Int32 = None,
        Int64 = None,
        Bigint = None,
        Decimal = None,
        Double = None,
        Date = None,
        DateTime = None,
        StringValue = None,
        Memo = None,
        Optional = None,
        WithoutCast = None,
        Dynamic = None,
        MustHaveValue = None,
        mustbe = None,
        mustbeempty = None,
        mustBeExistsModel = None,
        MoneyFormat = None,
    }
}
