namespace DRADELIN.Validator.Validation
{
    using System.Collections.Generic;

    /// <summary>
    /// Проверка данных формы операции: поля формы, проверка каждого поля и общая проверка
    /// </summary>
    public interface IValidationProcessor
    {
        /// <summary> Поля формы функции </summary>
        List<FieldValidResult> GetFormFields(string functionName);

        /// <summary> Проверяет значения формы функции </summary>
        ValidationSummary Validate(string functionName, Dictionary<string, string> vals);

        /// <summary> Проверяет поля формы по отдельности </summary>
        void SimpleValidation(List<FieldValidResult> fields, Dictionary<string, string> vals);

        /// <summary> Проверки, связывающие поля между собой </summary>
        void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields);
    }
}
