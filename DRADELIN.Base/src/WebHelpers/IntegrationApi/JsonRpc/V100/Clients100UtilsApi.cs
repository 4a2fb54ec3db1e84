/*
 * Provides checks for the client form over the JSON-RPC integration API. One check recognises a
 * person automatically from name, address and document; the other three search for clients sharing
 * an INN, a passport or a phone. Each check requires a current user and stamps its own
 * OperationCode. It then validates Vals through the ClientUtilsOperations validator that all four
 * codes share, reads the needed fields from the results and calls the matching static
 * ClientUtilsOperations method. The three searches also pass the caller's PersonalDataAccessLevel
 * and the request's ObjectId.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Clients.Processor;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Clients;
using DRADELIN.Validator.Validation;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    public class Clients100UtilsApi
    {
        /// <summary>
        /// This check needs no profile: the result dictionary comes straight from the recognition
        /// routine, which gets the FIO, living place and passport.
        /// </summary>
        public Dictionary<string, string> CheckAutomaticRecognition(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            parameters.OperationCode = "ClientsUtils.CheckAutomaticRecognition";
            var valRes = this.Validate(parameters);
            if (!valRes.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            var ctrlPersonDefaultInfo1_CtrlFio = valRes.Results["ctrlPersonDefaultInfo1_CtrlFio"].DeserializeValue<Fio>();
            var ctrlPersonDefaultInfo1_CtrlLivingPlace = valRes.Results["ctrlPersonDefaultInfo1_CtrlLivingPlace"].DeserializeValue<Address>();
            // DocumentType has to be read before the passport, which is parsed from the raw
            // document string according to it.
            var DocumentType = (PassportType)valRes.Results["DocumentType"].LongValue.Value;
            var ctrlClientDocument_Passport = ClientUtilsOperations.GetPassport(valRes.Results["ctrlClientDocument"].StringValue, DocumentType);

            return ClientUtilsOperations.CheckAutomaticRecognition(ctrlPersonDefaultInfo1_CtrlFio, ctrlPersonDefaultInfo1_CtrlLivingPlace, ctrlClientDocument_Passport);
        }

        /// <summary>
        /// Passes the personal INN, the company INN and KPP and the legal status together. Which of
        /// them the search uses is decided inside CheckSameInnClients.
        /// </summary>
        public SameClientsOutputDto CheckSameInnClients(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            parameters.OperationCode = "ClientsUtils.CheckSameInnClients";
            var valRes = this.Validate(parameters);
            if (!valRes.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            // The profile is loaded only after validation passes, and here it is used only for its
            // PersonalDataAccessLevel.
            var profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
            var ddlLegalStatus = (ClientLegalStatusTypes)valRes.Results["ddlLegalStatus"].LongValue.Value;
            var txtINN = valRes.Results["txtINN"].StringValue;
            var ctrlLegalDefaultInfo2_TxtCompanyInn = valRes.Results["ctrlLegalDefaultInfo2_TxtCompanyInn"].StringValue;
            var ctrlLegalDefaultInfo2_TxtCompanyKpp = valRes.Results["ctrlLegalDefaultInfo2_TxtCompanyKpp"].StringValue;

            return ClientUtilsOperations.CheckSameInnClients(profile.PersonalDataAccessLevel, parameters.ObjectId, ddlLegalStatus, txtINN, ctrlLegalDefaultInfo2_TxtCompanyInn, ctrlLegalDefaultInfo2_TxtCompanyKpp);
        }

        public SameClientsOutputDto CheckSamePassportClients(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            parameters.OperationCode = "ClientsUtils.CheckSamePassportClients";
            var valRes = this.Validate(parameters);
            if (!valRes.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            var profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
            var ddlLegalStatus = (ClientLegalStatusTypes)valRes.Results["ddlLegalStatus"].LongValue.Value;
            // This flag is read with .Value, so a null result throws InvalidOperationException.
            var InsertedExistClientAfterCheckPassport = valRes.Results["InsertedExistClientAfterCheckPassport"].BoolValue.Value;
            var DocumentType = (PassportType)valRes.Results["DocumentType"].LongValue.Value;
            var ctrlClientDocument_Passport = ClientUtilsOperations.GetPassport(valRes.Results["ctrlClientDocument"].StringValue, DocumentType);
            
            return ClientUtilsOperations.CheckSamePassportClients(profile.PersonalDataAccessLevel, parameters.ObjectId, ddlLegalStatus, ctrlClientDocument_Passport, InsertedExistClientAfterCheckPassport);
        }

        public SameClientsOutputDto CheckSamePhoneClients(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            parameters.OperationCode = "ClientsUtils.CheckSamePhoneClients";
            var valRes = this.Validate(parameters);
            if (!valRes.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            var profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
            // The phone is deserialized into the JsonCollection PhoneDto, which is named in full
            // here.
            var Phone = valRes.Results["Phone"].DeserializeValue<DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection.PhoneDto>();

            return ClientUtilsOperations.CheckSamePhoneClients(profile.PersonalDataAccessLevel, parameters.ObjectId, Phone);
        }

        /// <summary>
        /// ObjectId is not added to Vals here; the checks receive it directly as an argument
        /// instead.
        /// </summary>
        public ValidationSummary Validate(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");
            if (parameters.Vals == null)
                throw new ArgumentNullException("Vals", "Входные значения полей не заданы");

            switch (parameters.OperationCode)
            {
                // The four codes share one case, and the OperationCode is still passed on to the
                // validator along with the values.
                case "ClientsUtils.CheckAutomaticRecognition":
                case "ClientsUtils.CheckSameInnClients":
                case "ClientsUtils.CheckSamePassportClients":
                case "ClientsUtils.CheckSamePhoneClients":
                    {
                        // A new validator instance is created for each call.
                        var currencyUtils = new ClientUtilsOperations();
                        return currencyUtils.Validate(parameters.OperationCode, parameters.Vals);
                    }
                default:
                    // Any other OperationCode, including whatever a caller sets when calling
                    // Validate directly, throws NotImplementedException.
                    throw new NotImplementedException("Не найдена реализация для проверки: " + parameters.OperationCode);
            }
        }

        /// <summary>
        /// All four codes map to the same ClientUtilsOperations type, matching the shared switch
        /// case above.
        /// </summary>
        public static List<Tuple<string, string, Type>> GetValidationProcessors()
        {
            var result = new List<Tuple<string, string, Type>>
                {
                    Tuple.Create("ClientsUtils.CheckAutomaticRecognition", "ClientsUtils.CheckAutomaticRecognition", typeof (ClientUtilsOperations)),
                    Tuple.Create("ClientsUtils.CheckSameInnClients", "ClientsUtils.CheckSameInnClients", typeof (ClientUtilsOperations)),
                    Tuple.Create("ClientsUtils.CheckSamePassportClients", "ClientsUtils.CheckSamePassportClients", typeof (ClientUtilsOperations)),
                    Tuple.Create("ClientsUtils.CheckSamePhoneClients", "ClientsUtils.CheckSamePhoneClients", typeof (ClientUtilsOperations))
                };

            return result;
        }

    }
}
