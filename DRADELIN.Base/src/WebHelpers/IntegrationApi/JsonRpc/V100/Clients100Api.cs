/*
 * Serves client operations to the JSON-RPC integration API. The read operations (phones,
 * autocomplete) load the caller's profile and mask personal data when its PersonalDataAccessLevel
 * is below 30000. The write operations follow a fixed order: check the current user, stamp a fixed
 * OperationCode, and run Validate, which dispatches by that code to a validator. They then read
 * typed values out of the validation results by field name and hand them to a client processor's
 * Execute. The static lists map each validated code to its validator type and name the operations
 * that run with no validator.
 */
using OBBELOR.Libs;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Web;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Clients.Processor;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Modules;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Clients;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Clients.Processor;
using DRADELIN.Base.Contacts;
using DRADELIN.Base.Flags;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Clients;
using DRADELIN.Validator.Validation;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    public class Clients100Api
    {
        /// <summary>
        /// Expects the client id in LongParamValue. A client with no phone container or no list
        /// yields an empty list rather than an error.
        /// </summary>
        public List<string> GetClientPhones(SimpleInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            var profile = Users.Dto.UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
            // The level is compared as an int, e.g. 20000 gives masked numbers, while 30000 or
            // more gives formatted ones.
            var displayMasked = (int)profile.PersonalDataAccessLevel < 30000;

            // Zero or negative ids are rejected before any client lookup.
            if (parameters.LongParamValue <= 0)
                throw new Exception("код клиента не указан, ожидается в параметре LongParamValue");

            var client = new ClientItemsFactory().GetById(parameters.LongParamValue, null);

            var list = new List<string>();
            if (client.Phones != null && client.Phones.List != null)
            {
                // The phones keep the order of client.Phones.List, and each entry becomes exactly
                // one string.
                list = displayMasked
                            ? (from x in (client.Phones != null ? client.Phones.List : new List<PhoneInfo>()) select x.MaskedPhone).ToList()
                            : (from x in (client.Phones != null ? client.Phones.List : new List<PhoneInfo>()) select x.FormattedPhone).ToList();
            }

            return list;
        }

        /// <summary>
        /// Only the SaveClient path adds ObjectId to Vals; the UpdateAdditionalData validator
        /// receives Vals unchanged. Any other code throws NotImplementedException.
        /// </summary>
        public ValidationSummary Validate(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");
            if (parameters.Vals == null)
                throw new ArgumentNullException("Vals", "Входные значения полей не заданы");

            switch (parameters.OperationCode)
            {
                case "Clients.SaveClient":
                    {
                        // The client code is added as a string field, e.g. ObjectId 15 becomes
                        // "ObjectId" = "15".
                        parameters.Vals.Add("ObjectId", parameters.ObjectId.ToString());
                        return new SaveClient().Validate(parameters.OperationCode, parameters.Vals);
                    }
                case "Clients.UpdateAdditionalData":
                    {
                        return new UpdateAdditionalData().Validate(parameters.OperationCode, parameters.Vals);
                    }
                default:
                    throw new NotImplementedException("Не найдена реализация для проверки: " + parameters.OperationCode);
            }
        }

        /// <summary>
        /// Each tuple repeats the operation code and names the validator type Validate constructs
        /// for it. A new case in the switch therefore needs a tuple here too.
        /// </summary>
        public static List<Tuple<string, string, Type>> GetValidationProcessors()
        {
            var result = new List<Tuple<string, string, Type>>
                {
                    Tuple.Create("Clients.SaveClient", "Clients.SaveClient", typeof (SaveClient)),
                    Tuple.Create("Clients.UpdateAdditionalData", "Clients.UpdateAdditionalData", typeof (UpdateAdditionalData))    
                };

            return result;
        }

        /// <summary>
        /// These codes name the three methods in this class that never call Validate. The strings,
        /// including the spelling GetAutoComlite, match those method names.
        /// </summary>
        public static List<string> GetVoidValidationProcessors()
        {
            return new List<string>() { "Clients.GetAutoComliteList", "Clients.GetClientPhones", "Clients.GetFormFields" };
        }

        /// <summary>
        /// Returns the field descriptions of the client save validator for the caller's
        /// OperationCode. Vals and ObjectId are not read.
        /// </summary>
        public List<FieldValidResult> GetFormFields(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            return new SaveClient().GetFormFields(parameters.OperationCode);
        }

        /// <summary>
        /// Updates only the client comment: after validation, txtComment is the single value handed
        /// to the processor.
        /// </summary>
        public VoidRequestParams UpdateAdditionalData(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // Zero or negative client codes fail with ValidationError before any validation runs.
            if (parameters.ObjectId <= 0)
                throw new InteractionApiException(ErrorCodes.ValidationError, "код клиента должен быть > 0");

            parameters.OperationCode = "Clients.UpdateAdditionalData";
            var valRes = this.Validate(parameters);
            if (!valRes.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            var txtComment = valRes.Results["txtComment"].StringValue;

            DRADELIN.Base.Clients.Processor.UpdateAdditionalData.Execute(parameters.ObjectId, parameters.CurrentUser, txtComment, null);

            return new VoidRequestParams();
        }

        /// <summary>
        /// Saves a client from the full client form and returns a short reference built from the
        /// object SaveClient.Execute returns. ObjectId is not range-checked here; it reaches the
        /// validator through Vals and reaches Execute as given.
        /// </summary>
        public BaseObjectDto SaveClient(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            parameters.OperationCode = "Clients.SaveClient";
            var valRes = Validate(parameters);
            if (!valRes.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            // The profile supplies the module manager passed to Execute.
            var profile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            // Each value is read by its form control name from the validation results, so renaming
            // a field in the validator means renaming the key here as well.
            var txtComment = valRes.Results["txtComment"].StringValue;
            // Nullable reads ending in .Value throw InvalidOperationException if the result is
            // null, while reads with ?? fall back to a default.
            var chbBan = valRes.Results["chbBan"].BoolValue.Value;
            var ddlLegalStatus = (ClientLegalStatusTypes)valRes.Results["ddlLegalStatus"].LongValue.Value;
            var ddlClientsGroup = valRes.Results["ddlClientsGroup"].LstStringValue;
            var ctrlPersonDefaultInfo1_CtrlFio = valRes.Results["ctrlPersonDefaultInfo1_CtrlFio"].DeserializeValue<Fio>();
            // A missing birthday becomes DateTime2.MinSystemDate instead of null.
            var ctrlPersonDefaultInfo1_DateBirthday = valRes.Results["ctrlPersonDefaultInfo1_DateBirthday"].DateTimeValue ?? DateTime2.MinSystemDate;
            var ctrlPersonDefaultInfo1_CtrlLivingPlace = valRes.Results["ctrlPersonDefaultInfo1_CtrlLivingPlace"].DeserializeValue<Address>();
            var txtIPDateReg = valRes.Results["txtIPDateReg"].DateTimeValue;
            var DocumentType = (PassportType)valRes.Results["DocumentType"].LongValue.Value;
            // The passport is rebuilt from the raw document string using the DocumentType read
            // just above, so DocumentType must be read first.
            var ctrlClientDocument_Passport = DRADELIN.Base.Clients.Processor.SaveClient.GetPassport(valRes.Results["ctrlClientDocument"].StringValue, DocumentType);
            var txtINN = valRes.Results["txtINN"].StringValue;
            var txtSnils = valRes.Results["txtSnils"].StringValue;
            var infoAnketa = valRes.Results["infoAnketa"].DeserializeValue<ClientAnketa>();
            var txtOgrnIp = valRes.Results["txtOgrnIp"].StringValue;
            var infoBankPerson = valRes.Results["infoBankPerson"].DeserializeValue<BankInfo>();
            var infoDriverLicence = valRes.Results["infoDriverLicence"].DeserializeValue<DriverLicence>();
            var ctrlJobPlace = valRes.Results["ctrlJobPlace"].DeserializeValue<JobPlace>();
            var clientPhotoId = valRes.Results["ctrlPersonDefaultInfo1_NewClientPhotoId"].StringValue;
            // Discount, bonus, credit rating and the initial bonus, account and profit amounts all
            // default to 0 when left empty.
            var discount = valRes.Results["txtDiscount"].DoubleValue ?? 0;
            var bonus = valRes.Results["txtBonus"].DoubleValue ?? 0;
            var enabledBonuses = valRes.Results["chbEnabledBonuses"].BoolValue.Value;
            var creditRaiting = valRes.Results["txtCreditRaiting"].LongValue ?? 0;
            var codeWord = valRes.Results["txtCodeWord"].StringValue;
            var singleContractTitle = valRes.Results["txtSingleContractTitle"].StringValue;
            var singleContractNumber = valRes.Results["txtSingleContractNumber"].StringValue;
            var singleContractDate = valRes.Results["txtSingleContractDate"].DateTimeValue;
            var ddlCategory = valRes.Results["ddlCategory"].StringValue;
            var ddlDeliveryType = valRes.Results["ddlDeliveryType"].StringValue;
            var ctrlContactPersons_Contacts = valRes.Results["ctrlContactPersons_Contacts"].DeserializeValue<List<ContactPersonDto>>();
            var txtMail = valRes.Results["txtMail"].StringValue;
            var chbAgreeReklamaMessages = valRes.Results["chbAgreeReklamaMessages"].BoolValue.Value;
            var chbAgreeDogovorMessages = valRes.Results["chbAgreeDogovorMessages"].BoolValue.Value;
            var ctrlLegalDefaultInfo2_CtrlCeoFio = valRes.Results["ctrlLegalDefaultInfo2_CtrlCeoFio"].DeserializeValue<Fio>();
            var ctrlLegalDefaultInfo2_TxtCompanyName = valRes.Results["ctrlLegalDefaultInfo2_TxtCompanyName"].StringValue;
            var ctrlLegalDefaultInfo2_DdlLegalType = valRes.Results["ctrlLegalDefaultInfo2_DdlLegalType"].StringValue;
            var ctrlLegalDefaultInfo2_DdlCeoPosition = valRes.Results["ctrlLegalDefaultInfo2_DdlCeoPosition"].StringValue;
            var ctrlLegalDefaultInfo2_TxtCompanyInn = valRes.Results["ctrlLegalDefaultInfo2_TxtCompanyInn"].StringValue;
            var ctrlLegalDefaultInfo2_TxtCompanyKpp = valRes.Results["ctrlLegalDefaultInfo2_TxtCompanyKpp"].StringValue;
            var ctrlLegalDefaultInfo2_TxtCompanyOgrn = valRes.Results["ctrlLegalDefaultInfo2_TxtCompanyOgrn"].StringValue;
            var ctrlLegalDefaultInfo2_TxtCompanyOkpo = valRes.Results["ctrlLegalDefaultInfo2_TxtCompanyOkpo"].StringValue;
            var ctrlLegalDefaultInfo2_TxtCompanyDateRegistration = valRes.Results["ctrlLegalDefaultInfo2_TxtCompanyDateRegistration"].DateTimeValue;
            var ctrlLegalDefaultInfo2_CtrlCompanyAddress = valRes.Results["ctrlLegalDefaultInfo2_CtrlCompanyAddress"].DeserializeValue<Address>();
            var ctrlCompanyBank = valRes.Results["ctrlCompanyBank"].DeserializeValue<BankInfo>();
            var ctrlCompanyActualAddress = valRes.Results["ctrlCompanyActualAddress"].DeserializeValue<Address>();
            var ctrlCompanyAccountantName = valRes.Results["ctrlCompanyAccountantName"].DeserializeValue<Fio>();
            var txtOkved = valRes.Results["txtOkved"].StringValue;
            var txtCompanyMainActivity = valRes.Results["txtCompanyMainActivity"].StringValue;
            var txtCompanyPlaceOKSMCode = valRes.Results["txtCompanyPlaceOKSMCode"].StringValue;
            var ctrlCompanyDefaultSignerName = valRes.Results["ctrlCompanyDefaultSignerName"].DeserializeValue<Fio>();
            var txtCompanyDefaultSignerPosition = valRes.Results["txtCompanyDefaultSignerPosition"].StringValue;
            var txtCompanyDefaultSignerLawBase = valRes.Results["txtCompanyDefaultSignerLawBase"].StringValue;
            var NonRequiredPhone = valRes.Results["NonRequiredPhone"].BoolValue.Value;
            var ctrlPhonesTable = valRes.Results["ctrlPhonesTable"].DeserializeValue<List<PhoneDto>>();
            var clientImages = valRes.Results["clientImages"].DeserializeValue<DRADELIN.Images.Dom.XImagesContainer>();
            var lstCards = valRes.Results["lstCards"].DeserializeValue<List<BankCardDto>>();
            var txtCode1 = valRes.Results["txtCode1"].StringValue;
            var txtCode2 = valRes.Results["txtCode2"].StringValue;
            var chbApiDisabled = valRes.Results["chbApiDisabled"].BoolValue.Value;
            var chbMobileAppExists = valRes.Results["chbMobileAppExists"].BoolValue.Value;
            var txtInitialBonuses = valRes.Results["txtInitialBonuses"].DecimalValue ?? 0;
            var infoBonusCard = valRes.Results["infoBonusCard"].DeserializeValue<BonusCard>();
            var txtInitialPersonalAccount = valRes.Results["txtInitialPersonalAccount"].DecimalValue ?? 0;
            var txtInitialProfit = valRes.Results["txtInitialProfit"].DecimalValue ?? 0;

            // ctrlCategory is read as a number with .Value, apart from the string ddlCategory read
            // earlier.
            var ctrlCategory = valRes.Results["ctrlCategory"].LongValue.Value;
            var ctrlSubCat = valRes.Results["ctrlSubCat"].StringValue;
            var ExternalFlags = valRes.Results["ExternalFlags"].DeserializeValue<List<FlagInfo>>();

            // All values are passed by position, so their order must match the parameter order of
            // SaveClient.Execute exactly. A swap between two fields of the same type would still
            // compile and would store data in the wrong fields.
            var client = DRADELIN.Base.Clients.Processor.SaveClient.Execute(
                parameters.ObjectId, 
                parameters.CurrentUser, 
                profile.UserModuleManager,
                txtComment,
                chbBan,
                ddlLegalStatus,
                ddlClientsGroup,
                ctrlPersonDefaultInfo1_CtrlFio,
                ctrlPersonDefaultInfo1_DateBirthday,
                ctrlPersonDefaultInfo1_CtrlLivingPlace,
                txtIPDateReg,
                ctrlClientDocument_Passport,
                txtINN,
                txtSnils,
                infoAnketa,
                txtOgrnIp,
                infoBankPerson,
                infoDriverLicence,
                ctrlJobPlace,
                clientPhotoId,
                discount,
                bonus,
                enabledBonuses,
                creditRaiting,
                codeWord,
                singleContractTitle,
                singleContractNumber,
                singleContractDate,
                ddlCategory,
                ddlDeliveryType,
                ctrlContactPersons_Contacts,
                txtMail,
                chbAgreeReklamaMessages,
                chbAgreeDogovorMessages,
                ctrlLegalDefaultInfo2_CtrlCeoFio,
                ctrlLegalDefaultInfo2_TxtCompanyName,
                ctrlLegalDefaultInfo2_DdlLegalType,
                ctrlLegalDefaultInfo2_DdlCeoPosition,
                ctrlLegalDefaultInfo2_TxtCompanyInn,
                ctrlLegalDefaultInfo2_TxtCompanyKpp,
                ctrlLegalDefaultInfo2_TxtCompanyOgrn,
                ctrlLegalDefaultInfo2_TxtCompanyOkpo,
                ctrlLegalDefaultInfo2_TxtCompanyDateRegistration,
                ctrlLegalDefaultInfo2_CtrlCompanyAddress,
                ctrlCompanyBank,
                ctrlCompanyActualAddress,
                ctrlCompanyAccountantName,
                txtOkved,
                txtCompanyMainActivity,
                txtCompanyPlaceOKSMCode,
                ctrlCompanyDefaultSignerName,
                txtCompanyDefaultSignerPosition,
                txtCompanyDefaultSignerLawBase,
                NonRequiredPhone,
                ctrlPhonesTable,
                clientImages,
                lstCards,
                txtCode1,
                txtCode2,
                chbApiDisabled,
                chbMobileAppExists,
                txtInitialBonuses, 
                infoBonusCard,
                txtInitialPersonalAccount,
                txtInitialProfit,
                ctrlCategory,
                ctrlSubCat,
                ExternalFlags
                );

            // Only the four base identity fields of the saved client are copied into the response.
            var result = new BaseObjectDto()
            {
                BaseObjectId = client.BaseObjectId,
                BaseObjectType = client.BaseObjectType,
                BaseObjectName = client.BaseObjectName,
                BaseObjectDate = client.BaseObjectDate
            };

            return result;
        }

        /// <summary>
        /// Searches clients for an autocomplete box and returns each match's id with a display
        /// name.
        /// </summary>
        public List<BaseObjectDto> GetAutoComliteList(GetAutoComliteListInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            var profile = Users.Dto.UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            // Null and whitespace-only patterns both end up empty and return an empty list before
            // any search runs, e.g. "  " trims to "".
            var pattern = parameters.Pattern;
            if (string.IsNullOrEmpty(pattern))
                pattern = "";
            pattern = pattern.Trim();
            if (string.IsNullOrEmpty(pattern))
                return new List<BaseObjectDto>();

            // A null exclusion list is treated as empty, so the filter below can call Contains
            // without a null check.
            var excludedClientIds = parameters.ExcludedClientIds;
            if (excludedClientIds == null)
                excludedClientIds = new List<long>();

            // The requested ClientGroupCodes are passed to the name, company name and code search
            // together with the trimmed pattern.
            var clients = ClientItemsFactory.GetClientsByFioCompanyNameOrCodes(pattern, parameters.ClientGroupCodes);
            // When the phone parser, called with 4 as its second argument, finds anything in the
            // pattern, the whole trimmed pattern becomes searchPhone. Otherwise searchPhone stays
            // empty.
            var phones = Classes.Utils.GetPhonesFromSearchString(pattern, 4).ToList();

            var searchPhone = "";
            if (phones.Count() > 0)
                searchPhone = pattern;

            // This uses the same threshold as GetClientPhones: levels below 30000 produce masked
            // data in the display name.
            var displayMasked = (int)profile.PersonalDataAccessLevel < 30000;

            // Exclusion compares against c.ID, while the returned BaseObjectId is c.ItemID, so
            // callers must give ExcludedClientIds in the c.ID form.
            var clientItems =
                (from c in clients
                 where !excludedClientIds.Contains(c.ID)
                 select new BaseObjectDto()
                 {
                     BaseObjectId = c.ItemID,
                     BaseObjectName = c.GetAutoComliteDisplayName(searchPhone, displayMasked)
                 }).ToList();

            return clientItems;
        }
    }
}
