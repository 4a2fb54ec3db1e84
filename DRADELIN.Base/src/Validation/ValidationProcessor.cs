/*
 * Base for form validators: a subclass lists the fields of each form function, and Validate checks
 * the submitted string values against them in a fixed order. The field list comes first.
 * SimpleValidation then copies each raw value into its FieldValidResult, converts it to the
 * field's type and applies the declared rule. Last, ComplexValidation lets the subclass make
 * cross-field checks. The FieldValidResult objects are changed in place and shared by the list and
 * the dictionary, so every change reaches the returned ValidationSummary. A rule that does not fit
 * the field's type throws instead of marking the field invalid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Validation
{
    /// <summary>
    /// /Методы валидируют по заданным функциям. В каждой функции содержится список полей которые нужно учитывать
    /// после этого согласно FieldValidResult производится валидация однотипных частей (например необходимо ли указывать login/email и т.д.)
    /// И в самом конце происходит специфичное для данного типа поля валидирование (Например внутри функции addFlag - одна функция обработает флаги актива, другая - по клиента и т.д.)
    /// </summary>
    public abstract class ValidationProcessor : IValidationProcessor
    {
        public abstract List<FieldValidResult> GetFormFields(string functionName);
        /// <summary>
        /// ToDictionary keys the fields by FieldCode and throws if two fields share a code. The
        /// complex step runs even when simple validation marked fields invalid, so overrides check
        /// State before using a value.
        /// </summary>
        public virtual ValidationSummary Validate(string functionName, Dictionary<string, string> vals)
        {
            List<FieldValidResult> fieldsResult = GetFormFields(functionName);
            SimpleValidation(fieldsResult, vals);
            ComplexValidation(functionName, fieldsResult.ToDictionary(f => f.FieldCode));
            return new ValidationSummary(fieldsResult);
        }
        /// <summary>
        /// A field with no entry in vals is marked invalid with EmptyRequiredValue, whatever its
        /// IsRequired flag. A preset ErrorDesription replaces the default message, here and in
        /// every later error branch.
        /// </summary>
        public virtual void SimpleValidation(List<FieldValidResult> fields, Dictionary<string, string> vals)
        {
            foreach (FieldValidResult field in fields)
            {
                string strValue;
                if (vals.TryGetValue(field.FieldCode, out strValue))
                {
                    field.Value = strValue;
                    FieldValidation(field);
                }
                else
                {
                    field.State = FieldValidStates.Invalid;
                    field.ErrorCode = ValidErrorCodes.EmptyRequiredValue;
                    field.ErrorDesription = string.IsNullOrEmpty(field.ErrorDesription) ? "необходимо заполнить поле" : field.ErrorDesription;
                }
                // Any supplied non-empty value marks the field required, even one that has just
                // failed validation.
                if (!string.IsNullOrEmpty(field.Value))
                {
                    field.IsRequired = true;
                }
            }
        }
        /// <summary>
        /// Функцию необходимо переопределить если необходимо добавить дополнительную валидацию. В "field" находится значение для валидации 
        /// </summary>
        public virtual void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields) { }
        
        /// <summary>
        /// Marks the field invalid first, so every early return leaves it Invalid and only a full
        /// pass reaches Valid. A null value stops before conversion.
        /// </summary>
        private void FieldValidation(FieldValidResult field)
        {
            field.State = FieldValidStates.Invalid;
            if (field.Value == null)
            {
                field.ErrorCode = ValidErrorCodes.NullValue;
                field.ErrorDesription = string.IsNullOrEmpty(field.ErrorDesription) ? "необходимо заполнить поле НЕ как null" : field.ErrorDesription;
                return;
            }
            // IsArray decides whether the string is parsed as a collection or as a single value.
            // The result is written straight into field.ObjectValue through the out argument, and
            // a failed parse gives TypeConversationError.
            bool convSucc = field.IsArray ? TryConvertCollection(field.Value, field.FieldType, out field.ObjectValue) : TryConvert(field.Value, field.FieldType, out field.ObjectValue);
            if (!convSucc)
            {
                field.ErrorCode = ValidErrorCodes.TypeConversationError;
                field.ErrorDesription = string.IsNullOrEmpty(field.ErrorDesription) ? "ошибка конвертации типа" : field.ErrorDesription;
                return;
            }
            
            bool validationSucc = true;
            ValidErrorCodes errorCode = ValidErrorCodes.NONE;
            string errorDesciption = "";
            if (!field.IsArray)
            {
                validationSucc = FieldValueValidation(field.ObjectValue, field.FieldType, field.ValidationValueType, field.Validator, out errorCode, out errorDesciption);
            }
            else
            {
                // The converted list is repacked as objects so each element goes through the same
                // single-value check. Long fields hold List<decimal>, as TryConvertCollection
                // produces. Checking stops at the first failing element, whose error is reported,
                // and an empty list passes.
                List<object> collection = new List<object>();
                switch (field.FieldType)
                {
                    case FieldType.String:
                        collection = (field.ObjectValue as List<string>).OfType<object>().ToList();
                        break;
                    case FieldType.Bool:
                        collection= (field.ObjectValue as List<bool>).OfType<object>().ToList();
                        break;
                    case FieldType.Long:
                        collection = (field.ObjectValue as List<decimal>).OfType<object>().ToList();
                        break;
                    case FieldType.DateTime:
                        collection = (field.ObjectValue as List<DateTime>).OfType<object>().ToList();
                        break;
                }

                foreach (object o in collection)
                {
                    validationSucc = FieldValueValidation(o, field.FieldType, field.ValidationValueType, field.Validator, out errorCode, out errorDesciption);
                    if (!validationSucc)
                    {
                        break;
                    }
                }
            }
            
            if (!validationSucc)
            {
                field.ErrorCode = errorCode;
                field.ErrorDesription = string.IsNullOrEmpty(field.ErrorDesription) ? errorDesciption : field.ErrorDesription;
                return;
            }
            
            field.State = FieldValidStates.Valid;
        }
        /// <summary>
        /// Long values are parsed as decimal, not long, and FieldValueValidation casts them back to
        /// decimal, so changing one means changing the other. An unlisted FieldType throws
        /// NotImplementedException.
        /// </summary>
        private bool TryConvert(string val, FieldType type, out object objectValue)
        {
            bool convSucc = false;
            switch (type)
            {
                case FieldType.String:
                    convSucc = DtoUtils.Unbox<string>(val, out string s);
                    objectValue = s;
                    break;
                case FieldType.Bool:
                    convSucc = DtoUtils.Unbox<bool>(val, out bool b);
                    objectValue = b;
                    break;
                case FieldType.Long:
                    convSucc = DtoUtils.Unbox<decimal>(val, out decimal d);
                    objectValue = d;
                    break;
                case FieldType.DateTime:
                    convSucc = DtoUtils.Unbox<DateTime>(val, out DateTime dt);
                    objectValue = dt;
                    break;
                default: throw new NotImplementedException($"Нет реализации конвертации типа: {type}");
            }
            return convSucc;
        }
        /// <summary>
        /// Collection counterpart of TryConvert with the same type mapping. The list element types
        /// must match the casts in FieldValidation.
        /// </summary>
        private bool TryConvertCollection(string val, FieldType type, out object objectValue)
        {
            bool convSucc = false;
            switch (type)
            {
                case FieldType.String:
                    convSucc = DtoUtils.UnboxCollection<string>(val, out List<string> ls);
                    objectValue = ls;
                    break;
                case FieldType.Bool:
                    convSucc = DtoUtils.UnboxCollection<bool>(val, out List<bool> lb);
                    objectValue = lb;
                    break;
                case FieldType.Long:
                    convSucc = DtoUtils.UnboxCollection<decimal>(val, out List<decimal> ld);
                    objectValue = ld;
                    break;
                case FieldType.DateTime:
                    convSucc = DtoUtils.UnboxCollection<DateTime>(val, out List<DateTime> ldt);
                    objectValue = ldt;
                    break;
                default: throw new NotImplementedException($"Нет реализации конвертации типа: {type}");
            }
            return convSucc;
        }
        /// <summary>
        /// Returns true when the value passes. On failure it sets errorCode to Custom along with a
        /// message. A rule that does not fit the field type throws ArgumentOutOfRangeException, so
        /// misconfiguration shows up as an exception rather than as an invalid field.
        /// </summary>
        private bool FieldValueValidation(object objectValue, FieldType fieldType, ValidationValueType validationValueType, Func<object, Tuple<bool, string>> validator, out ValidErrorCodes errorCode, out string errorDesription)
        {
            errorCode = ValidErrorCodes.NONE;
            errorDesription = "";
            // With None, no check is made for any type, including Bool, unless the field brings
            // its own Validator (the form processors pair None with one): that one then runs.
            if (validationValueType == ValidationValueType.None && validator == null) return true;
            // Custom always needs a Validator and throws without one. The validator returns (ok,
            // message), and the message becomes the error text.
            if (validationValueType == ValidationValueType.Custom || validationValueType == ValidationValueType.None)
            {
                if (validator == null)
                {
                    throw new Exception("для типа валидации Custom не задана функция Validator");
                }
                Tuple<bool, string> validRes = validator.Invoke(objectValue);
                if (validRes.Item1)
                {
                    return true;
                }
                errorCode = ValidErrorCodes.Custom;
                errorDesription = validRes.Item2;
                return false;
            }
            switch (fieldType)
            {
                case FieldType.String:
                    if (validationValueType == ValidationValueType.NotEmptyString)
                    {
                        if (string.IsNullOrEmpty((string) objectValue))
                        {
                            errorCode = ValidErrorCodes.Custom;
                            errorDesription = "строка не может быть пустой";
                            return false;
                        }
                    }
                    else throw new ArgumentOutOfRangeException(nameof(validationValueType), validationValueType, $"Данный тип проверки не подходит для заданного типа: {fieldType}");
                    break;
                case FieldType.Bool:
                    // Bool has no built-in rule, so any rule other than None or Custom throws.
                    throw new ArgumentOutOfRangeException(nameof(validationValueType), validationValueType, $"Данный тип проверки не подходит для заданного типа: {fieldType}");

                case FieldType.Long:
                    switch (validationValueType)
                    {
                        // Example for a Long value of 0: Greater0 and NotZero fail and NotNegative
                        // passes. For -5, all three fail.
                        case ValidationValueType.Greater0:
                            if ((decimal) objectValue <= 0)
                            {
                                errorCode = ValidErrorCodes.Custom;
                                errorDesription = "значение должно быть больше 0";
                                return false;
                            }

                            break;
                        case ValidationValueType.NotZero:
                            if ((decimal) objectValue == 0)
                            {
                                errorCode = ValidErrorCodes.Custom;
                                errorDesription = "значение НЕ должно быть 0";
                                return false;
                            }

                            break;
                        case ValidationValueType.NotNegative:
                            if ((decimal) objectValue < 0)
                            {
                                errorCode = ValidErrorCodes.Custom;
                                errorDesription = "значение должно быть больше или равно 0";
                                return false;
                            }

                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(validationValueType), validationValueType, $"Данный тип проверки не подходит для заданного типа: {fieldType}");
                    }

                    break;
                case FieldType.DateTime:
                    switch (validationValueType)
                    {
                        case ValidationValueType.DateTimeFuture:
                            // DateTimeFuture compares with local time and DateTimeUTCFuture with
                            // UTC. A value equal to the current time fails both.
                            if ((DateTime) objectValue <= DateTime.Now)
                            {
                                errorCode = ValidErrorCodes.Custom;
                                errorDesription = "должно быть в будущем";
                                return false;
                            }
                            break;
                        case ValidationValueType.DateTimeUTCFuture:
                            if ((DateTime) objectValue <= DateTime.UtcNow)
                            {
                                errorCode = ValidErrorCodes.Custom;
                                errorDesription = "должно быть в будущем";
                                return false;
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(validationValueType), validationValueType, $"Данный тип проверки не подходит для заданного типа: {fieldType}");
                    }

                    break;
            }
            // Field types not handled above pass without a check.
            return true;
        }
    }
}
