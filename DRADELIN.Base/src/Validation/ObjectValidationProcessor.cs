/*
 * Defines the "addFlag" form: a flag-type id that must be above zero and an optional comment.
 * After the base class's simple checks, it looks up the chosen flag in the flag configuration
 * cache. ComplexValidation works on the same field objects that the base class puts into its
 * summary, so changes made here are reported.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Validation
{
    public class ObjectValidationProcessor : ValidationProcessor
    {
        /// <summary>
        /// Any other function name yields an empty list, so Validate then reports no fields.
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            var res = new List<FieldValidResult>();
            if (functionName == "addFlag")
            {
                res.Add(new FieldValidResult
                {
                    FieldCode = "ddlFlags",
                    FieldTitle = "Тип флага",
                    FieldType = FieldType.Long,
                    ValidationValueType = ValidationValueType.Greater0
                });
                
                res.Add(new FieldValidResult
                {
                    FieldCode = "txtDescription",
                    FieldTitle = "Комментарий",
                    FieldType = FieldType.String,
                    ValidationValueType = ValidationValueType.NotEmptyString,
                    IsRequired = false,
                    ErrorDesription = "при добавлении флага необходимо заполнить комментарий"
                });
            }
            
            return res;
        }
        public override void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields)
        {
            if (functionName == "addFlag")
            {
                var flag = fields["ddlFlags"];

                // The lookup runs only if simple validation passed, so the id has been converted
                // and is above zero.
                if (flag.State == FieldValidStates.Valid)
                {
                    // An id that is missing from the cache, or that maps to null, marks the flag
                    // field invalid with a custom message and ends the check.
                    if (!Flags.Config.FlagsCache.TryGetValue(flag.LongValue.Value, out var template) || template == null)
                    {
                        flag.ErrorCode = ValidErrorCodes.Custom;
                        flag.ErrorDesription = $"флаг с кодом {flag.LongValue} не найден в конфигурации";
                        flag.State = FieldValidStates.Invalid;
                        return;
                    }

                    // IsRequired is raised here, after the comment's own simple check has run, so
                    // that check is not repeated. Only the stored requirement changes.
                    if (template.RequiredComment)
                    {
                        fields["txtDescription"].IsRequired = true;
                    }
                }
            }
        }
    }
}
