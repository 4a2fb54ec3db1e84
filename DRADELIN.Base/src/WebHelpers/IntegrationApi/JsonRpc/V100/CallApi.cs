/*
 * Exposes call operations to the JSON-RPC integration API. UpdateAdditionalData and Save first
 * require a current user and a positive call code. They then stamp their own OperationCode on the
 * parameters and run Validate, which picks a validator by that code and adds ObjectId to Vals.
 * Only a passing summary reaches a telephony processor, which receives the validated results.
 * SendToAnalysis skips validation and forwards the ids with the user's module manager. The two
 * static lists say which operation codes have a validator type and which run without one.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Web;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Telephony.Processor;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Clients;
using DRADELIN.Validator.Validation;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    public class CallApi
    {
        /// <summary>
        /// Applies validated additional data to one call. A successful run returns an empty
        /// VoidRequestParams; every failure surfaces as an exception.
        /// </summary>
        public VoidRequestParams UpdateAdditionalData(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.ObjectId <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код звонка должен быть > 0");

            // This must be set before Validate, which switches on the code, so any OperationCode
            // the caller sent is overwritten.
            parameters.OperationCode = "CallApi.UpdateAdditionalData";
            var valRes = this.Validate(parameters);
            if (!valRes.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            DRADELIN.Base.Telephony.Processor.UpdateAdditionalData.Execute(parameters.ObjectId, valRes.Results, parameters.CurrentUser, null);

            return new VoidRequestParams();
        }

        /// <summary>
        /// Saves a call from validated field values. A validation failure throws, while problems
        /// reported by SaveCall come back as the returned message list rather than as an exception.
        /// </summary>
        public List<string> Save(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            if (parameters.ObjectId <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код звонка должен быть > 0");

            parameters.OperationCode = "CallApi.Save";
            var valRes = this.Validate(parameters);
            if (!valRes.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            // The profile is loaded only after validation passes, so an invalid request never
            // reaches this lookup.
            var profile = Users.Dto.UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            List<string> errorMessages;
            SaveCall.Execute(parameters.ObjectId, valRes.Results, parameters.CurrentUser, profile, out errorMessages);

            return errorMessages;
        }

        /// <summary>
        /// Sends the given Ids to analysis as a group action. There is no Validate step, which
        /// matches its listing in GetVoidValidationProcessors.
        /// </summary>
        public Modules.GroupAction.GroupActionResult SendToAnalysis(Modules.GroupAction.GroupActionInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            var profile = Users.Dto.UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            return GroupActions.SendToAnalysis(parameters.CurrentUser, profile.UserModuleManager, parameters.Ids);
        }

        public ValidationSummary Validate(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");
            if (parameters.Vals == null)
                throw new ArgumentNullException("Vals", "Входные значения полей не заданы");

            // The call code reaches the validator as a string field, e.g. ObjectId 42 becomes the
            // entry "ObjectId" = "42".
            parameters.Vals.Add("ObjectId", parameters.ObjectId.ToString());
            switch (parameters.OperationCode)
            {
                case "CallApi.UpdateAdditionalData":
                    {
                        return new UpdateAdditionalData().Validate(parameters.OperationCode, parameters.Vals);
                    }
                case "CallApi.Save":
                    {
                        return new SaveCall().Validate(parameters.OperationCode, parameters.Vals);
                    }
                // Any code other than the two handled here, including the group-action code, ends
                // in NotImplementedException.
                default:
                    throw new NotImplementedException("Не найдена реализация для проверки: " + parameters.OperationCode);
            }
        }

        /// <summary>
        /// Each tuple repeats the operation code and names the validator type Validate builds for
        /// it, so a new switch case needs a matching tuple here.
        /// </summary>
        public static List<Tuple<string, string, Type>> GetValidationProcessors()
        {
            var result = new List<Tuple<string, string, Type>>
                {
                    Tuple.Create("CallApi.UpdateAdditionalData", "CallApi.UpdateAdditionalData", typeof (UpdateAdditionalData)),
                    Tuple.Create("CallApi.Save", "CallApi.Save", typeof (SaveCall))
                };

            return result;
        }

        /// <summary>
        /// Lists operation codes here that run without a field validator.
        /// </summary>
        public static List<string> GetVoidValidationProcessors()
        {
            return new List<string>
                {
                    "CallApi.GroupAction.SendToAnalysis"
                };
        }
    }
}
