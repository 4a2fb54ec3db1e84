/*
 * Holds the validation rules for the request "update" form, using the same field codes that
 * EditRequestDto gives its comboboxes. GetFormFields declares the working-state dropdown as
 * required and the detail field as optional. ComplexValidation then makes the detail required when
 * the chosen state is a client or company failure. Any other function name gets no fields and no
 * cross-field check.
 */
using System.Collections.Generic;
using DRADELIN.Base.Users;
using DRADELIN.Validator;
using DRADELIN.Validator.Validation;
using DRADELIN.Base.Validation;
using Newtonsoft.Json.Linq;
using DRADELIN.Base.Services;
using DRADELIN.Base.Security;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Requests;

namespace DRADELIN.Base.Modules.DtoFactory.Requests
{
    public class RequestsValidatonProcessor : ValidationProcessor
    {
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            List<FieldValidResult> Fields = new List<FieldValidResult>();
            
                if (functionName == "update")
                {
                    Fields.Add(new FieldValidResult() { FieldCode = "ddlWorkingState", FieldTitle = "Результат обработки", FieldType = FieldType.Dropdown, ValidationValueType = ValidationValueType.Required });
                    // Optional by default; ComplexValidation turns IsRequired on for the failure
                    // states.
                    Fields.Add(new FieldValidResult() { FieldCode = "ddlCanceledText", FieldTitle = "Детализация результата", FieldType = FieldType.Text, ValidationValueType = ValidationValueType.Optional, IsRequired = false });
                                        
                }
                
            
            return Fields;
        }

        public override void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields)
        {
            if (functionName == "update")
            {
                // Both codes are read with the indexer, so a dictionary without either one throws
                // KeyNotFoundException.
                var state = fields["ddlWorkingState"];
                if (state.State == FieldValidStates.Ok)
                {
                    // LongValue is narrowed to int and cast to the enum, which reverses the
                    // numeric Value strings written by EditRequestDto.
                    RequestWorkingState wState = (RequestWorkingState)(int)state.LongValue;
                    if (wState == RequestWorkingState.ClientFailure || wState == RequestWorkingState.CompanyFailure)
                    {
                        fields["ddlCanceledText"].IsRequired = true;
                    }
                }

            }
        }
    }
}
