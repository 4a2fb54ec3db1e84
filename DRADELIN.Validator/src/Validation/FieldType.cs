namespace DRADELIN.Validator.Validation
{
    /// <summary>
    /// Тип, к которому приводится строковое значение поля: строка, логическое, число (хранится как
    /// decimal) или дата. Остальные имена - те же четыре типа под именами, которыми их называют
    /// отдельные обработчики форм (числовые - Long, флажки - Bool, даты - DateTime, поля ввода,
    /// списки и объекты JSON - String).
    /// </summary>
    public enum FieldType
    {
        String = 0,
        Bool = 1,
        Long = 2,
        DateTime = 3,

        text = String,
        Text = String,
        TextBox = String,
        StrVal = String,
        Standart = String,
        Editable = String,
        ComboBox = String,
        Dropdown = String,
        HiddenTag = String,
        Field = String,
        Object = String,
        Unknown = String,

        Boolean = Bool,
        BoolVal = Bool,
        logic = Bool,
        Check = Bool,

        Int = Long,
        Integer = Long,
        LngVal = Long,
        Number = Long,
        numeric = Long,
        Numeric = Long,
        Decimal = Long,
        BigInteger = Long,
        CodeValue = Long,
        DbField = Long,

        Date = DateTime,
        Datetime = DateTime,
        datetime = DateTime,
        DatePicker = DateTime,
    }
}
