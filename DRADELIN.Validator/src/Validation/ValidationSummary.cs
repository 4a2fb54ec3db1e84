namespace DRADELIN.Validator.Validation
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Итог проверки всех полей формы
    /// </summary>
    public class ValidationSummary
    {
        public ValidationSummary()
        {
        }

        /// <summary> Собирает итог по полям; поля с одинаковым кодом дают последнее из них </summary>
        public ValidationSummary(IEnumerable<FieldValidResult> fields)
        {
            foreach (var field in fields ?? Enumerable.Empty<FieldValidResult>())
            {
                this.Results[field.FieldCode] = field;
            }
        }

        /// <summary> Поля по их кодам </summary>
        public Dictionary<string, FieldValidResult> Results { get; set; } = new Dictionary<string, FieldValidResult>();

        /// <summary>
        /// Форма прошла проверку: каждое обязательное поле прошло её (необязательное поле с ошибкой
        /// итог не портит)
        /// </summary>
        public bool TotalOk => this.Results.Values.All(f => f == null || !f.IsRequired || f.IsValid);
    }
}
