/*
 * Exposes calculation operations over JSON-RPC. Each write method first rejects a missing current
 * user, then stamps a fixed operation code onto the parameters and runs Validate with it. Only
 * when the summary is TotalOk does it pass the validated field results to the matching processor
 * and copy the returned object into a fresh BaseObjectDto. Validate dispatches on that code to the
 * SaveCalculation, AddDiscount or AddFine validators, the same three pairs GetValidationProcessors
 * lists. RemoveCalculation has no validator and checks only the id, which is why it sits in
 * GetVoidValidationProcessors.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Calculations.Processor;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    public class CalculationsApi
    {
        public BaseObjectDto SaveCalculation(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // The code is overwritten rather than read from the client, so Validate always picks
            // the SaveCalculation validator whatever OperationCode arrived.
            parameters.OperationCode = "Calculation.SaveCalculation";
            var validationResult = Validate(parameters);
            // A failed summary throws a plain Exception, not the InteractionApiException the id
            // checks use, and nothing is saved.
            if (!validationResult.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            // The type name is qualified because inside this class the bare name SaveCalculation
            // in an expression binds to this method, not to the processor type.
            var baseObject = DRADELIN.Base.Calculations.Processor.SaveCalculation.Execute(parameters.ObjectId, parameters.CurrentUser, validationResult.Results);

            // The response carries only the id, type, name and date of the object the processor
            // returned.
            return new BaseObjectDto()
            {
                BaseObjectId = baseObject.BaseObjectId,
                BaseObjectType = baseObject.BaseObjectType,
                BaseObjectName = baseObject.BaseObjectName,
                BaseObjectDate = baseObject.BaseObjectDate,
            };
        }

        public VoidRequestParams RemoveCalculation(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // Zero and negative ids are refused before the processor runs; removal has no
            // validation pass, so this and the user check are its only input checks.
            if (parameters.ObjectId <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код начисления должен быть > 0");
            
            DRADELIN.Base.Calculations.Processor.RemoveCalculation.Execute(parameters.ObjectId, parameters.CurrentUser);

            return new VoidRequestParams();
        }

        public BaseObjectDto AddDiscount(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            parameters.OperationCode = "Calculation.AddDiscount";
            var validationResult = Validate(parameters);
            if (!validationResult.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            var valsResults = validationResult.Results;

            // These keys come from the AddDiscount validator: baseObject holds a JSON string
            // deserialized with Config.JsonDateFormatSettings, txtSumm holds the amount and
            // txtComment the note.
            var baseObjectWork = valsResults["baseObject"].StringValue.Deserialize<BaseObjectDto>(Config.JsonDateFormatSettings);
            double summ = valsResults["txtSumm"].DoubleValue.Value;
            string comment = valsResults["txtComment"].StringValue;

            // The calculation id comes from parameters and the target id from the deserialized
            // object, and the whole result dictionary is passed along with the extracted values.
            var baseObject = DRADELIN.Base.Calculations.Processor.AddDiscount.Execute(parameters.ObjectId, baseObjectWork.BaseObjectId, summ, comment, parameters.CurrentUser, valsResults);

            return new BaseObjectDto()
            {
                BaseObjectId = baseObject.BaseObjectId,
                BaseObjectType = baseObject.BaseObjectType,
                BaseObjectName = baseObject.BaseObjectName,
                BaseObjectDate = baseObject.BaseObjectDate,
            };
        }

        public BaseObjectDto AddFine(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            parameters.OperationCode = "Calculation.AddFine";
            var validationResult = Validate(parameters);
            if (!validationResult.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            var valsResults = validationResult.Results;

            // Same field keys and extraction as AddDiscount; only the processor called differs.
            var baseObjectWork = valsResults["baseObject"].StringValue.Deserialize<BaseObjectDto>(Config.JsonDateFormatSettings);
            double summ = valsResults["txtSumm"].DoubleValue.Value;
            string comment = valsResults["txtComment"].StringValue;

            var baseObject = DRADELIN.Base.Calculations.Processor.AddFine.Execute(parameters.ObjectId, baseObjectWork.BaseObjectId, summ, comment, parameters.CurrentUser, valsResults);

            return new BaseObjectDto()
            {
                BaseObjectId = baseObject.BaseObjectId,
                BaseObjectType = baseObject.BaseObjectType,
                BaseObjectName = baseObject.BaseObjectName,
                BaseObjectDate = baseObject.BaseObjectDate,
            };
        }

        /// <summary>
        /// Being public, this can also be called directly, and then OperationCode is taken exactly
        /// as the caller sent it; each call builds a fresh validator instance.
        /// </summary>
        public ValidationSummary Validate(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.Vals == null)
                throw new ArgumentNullException(nameof(parameters.Vals), "Входные значения полей не заданы");

            switch (parameters.OperationCode)
            {
                case "Calculation.SaveCalculation": return new SaveCalculation().Validate(parameters.OperationCode, parameters.Vals);
                case "Calculation.AddDiscount": return new AddDiscount().Validate(parameters.OperationCode, parameters.Vals);
                case "Calculation.AddFine": return new AddFine().Validate(parameters.OperationCode, parameters.Vals);
            }

            // An unknown code ends here, including Calculation.RemoveCalculation, which has no
            // case.
            throw new NotImplementedException("Не найдена реализация для проверки: " + parameters.OperationCode);
        }

        /// <summary>
        /// Each tuple pairs an operation code, repeated in the first two items, with the validator
        /// type Validate instantiates for it; keep this list in step with the switch above.
        /// </summary>
        public static List<Tuple<string, string, Type>> GetValidationProcessors()
        {
            return new List<Tuple<string, string, Type>>()
            {
                Tuple.Create("Calculation.SaveCalculation", "Calculation.SaveCalculation", typeof(SaveCalculation)),
                Tuple.Create("Calculation.AddDiscount", "Calculation.AddDiscount", typeof(AddDiscount)),
                Tuple.Create("Calculation.AddFine", "Calculation.AddFine", typeof(AddFine)),
            };
        }

        /// <summary>
        /// Lists Calculation.RemoveCalculation, the operation that has no case in Validate.
        /// </summary>
        public static List<string> GetVoidValidationProcessors()
        {
            return new List<string>()
                    {
                        "Calculation.RemoveCalculation",
                    };
        }
    }
}
