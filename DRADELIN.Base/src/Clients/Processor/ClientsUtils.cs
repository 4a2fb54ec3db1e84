/*
 * Provides client-form helpers: photo-value string conversions, detection of manually entered
 * fields that could be recognized automatically, and duplicate-client searches by INN/KPP,
 * passport or phone. ClientUtilsOperations also acts as a validation processor keyed by function
 * name. GetFormFields declares each function's input fields and their per-field validators, and
 * ComplexValidation then applies the rules that span several fields. Each duplicate search first
 * loads the current client inside one transaction, failing if a positive id is not found, so that
 * the client can be kept out of its own matches. Results go through SameClientsUtils.GetDto
 * together with the caller's personal-data access level.
 */
namespace DRADELIN.Base.Clients.Processor
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Tortalor.Aquilon2.Core;
    using static Tortalor.Aquilon2.Core.BaseInfo;
    using Clients;
    using DaData;
    using Validation;
    using Validator.Validation;
    using WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Clients;
    using DRADELIN.Base.Classes;
    using DRADELIN.Base.Common.Utils.Json;
    using DRADELIN.Base.Contacts;
    using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;


    public static class PhotoHelper
    {
        /// <summary>
        /// Null, empty or the literal "empty" become "user" for use in a URL; any other value
        /// passes through unchanged.
        /// </summary>
        public static string GetUrlPart(this string instance)
        {
            if (string.IsNullOrEmpty(instance) || "empty" == instance)
            {
                return "user";
            }

            return instance;
        }

        /// <summary>
        /// Reverse of GetUrlPart: null, empty, "empty" and "user" all mean there is no stored value
        /// and return an empty string.
        /// </summary>
        public static string GetRealValue(this string instance)
        {
            if (string.IsNullOrEmpty(instance) || "empty" == instance || "user" == instance)
            {
                return "";
            }

            return instance;
        }
    }

    /// <summary>
    /// процессор операций актив с клиентом
    /// </summary>
    public class ClientUtilsOperations : Validation.ValidationProcessor
    {
        /// <summary>
        /// Item type and field ids used to build the passport Query in CheckSamePassportClients.
        /// The two casts below are used only for its optional client condition.
        /// </summary>
        private const long PassportTypeId = 15;
        private const long PassportSeriesFieldId = 9;
        private const long PassportNumberFieldId = 10;
        private const DbItemField PassportOwnerClientField = (DbItemField)(-8);
        private const SearchSign PassportOwnerClientSign = (SearchSign)4;

        /// <summary>
        /// Returns a map from form control code to a prompt, with one entry for each value that is
        /// filled in but marked as manually entered; an empty map means there is nothing to offer.
        /// The FIO is flagged only when its dative, genitive and ablative forms are also all empty.
        /// All three arguments and passport.RegisterAddress are dereferenced directly.
        /// </summary>
        public static Dictionary<string, string> CheckAutomaticRecognition(Classes.Fio fio, Classes.Address livingAddress, Classes.IPassport passport)
        {
            var dict = new Dictionary<string, string>();

            if (!String.IsNullOrEmpty(fio.Result) && fio.RecognitionResult == RecognitionResult.Manual
                    && String.IsNullOrEmpty(fio.ResultDative) && String.IsNullOrEmpty(fio.ResultGenitive)
                    && String.IsNullOrEmpty(fio.ResultAblative))
            {
                dict.Add("ctrlPersonDefaultInfo1_CtrlFio", "ФИО не были распознаны, провести распознавание автоматически?");
            }
            if (!String.IsNullOrEmpty(livingAddress.DisplayAddress) && livingAddress.ValidationStatus == DRADELIN.Base.Classes.Address.ValidationTypes.Manual)
            {
                dict.Add("ctrlPersonDefaultInfo1_CtrlLivingPlace", "Адрес проживания не был распознан, провести распознавание автоматически?");
            }
            if (!string.IsNullOrEmpty(passport.RegisterAddress.DisplayAddress) && passport.RegisterAddress.ValidationStatus == DRADELIN.Base.Classes.Address.ValidationTypes.Manual)
            {
                dict.Add("ctrlClientDocument", "Адрес прописки не был распознан, провести распознавание автоматически?");
            }

            return dict;
        }

        /// <summary>
        /// проверка указанного клиента и его настроек
        /// </summary>
        /// <param name="personalDataAccessLevel">уровень доступа к персональным данным у текущего пользователя</param>
        /// <param name="clientId">код проверяемого клиента</param>
        /// <param name="legalStatus">юридический статус проверямого клиента</param>
        /// <param name="inn">юридический статус и инн проверямого клиента</param>
        /// <param name="companyInn">юридический статус и юр инн проверямого клиента</param>
        /// <param name="companyKpp">юридический статус и юр кпп проверямого клиента</param>
        /// <param name="transaction">транзакция</param>
        /// <returns></returns>
        public static SameClientsOutputDto CheckSameInnClients(DRADELIN.Base.UserRoles.RoleModuleSettings.CommonPermitionLevels personalDataAccessLevel, Int64 clientId, ClientLegalStatusTypes legalStatus,
            string inn, string companyInn, string companyKpp, IDbTransaction transaction = null)
        {
            ClientItemsFactory factory = new ClientItemsFactory();
            ClientInfo client = null;
            List<ClientInfo> sameClients = null;

            // The client lookup and the search share one transaction, and the caller's transaction
            // is passed through when one is given.
            DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction(t =>
            {
                // A clientId of 0 or less means there is no saved client, so nothing is excluded
                // and every match is returned.
                if (clientId > 0)
                {
                    client = factory.GetById(clientId, t);
                    if (client == null)
                    {
                        throw new Exception("переданный клиент не найден");
                    }
                }

                switch (legalStatus)
                {
                    case ClientLegalStatusTypes.Person:
                    case ClientLegalStatusTypes.Individual:
                        // Persons and individual entrepreneurs are both searched as Person by INN
                        // alone, with no KPP. A blank INN skips the search and leaves sameClients
                        // null.
                        if (!string.IsNullOrWhiteSpace(inn))
                            sameClients = DRADELIN.Base.Clients.ClientItemsFactory.GetClientsByInnAndKpp(inn.Trim(), null, ClientLegalStatusTypes.Person, t)?.ToList();
                        break;
                    case ClientLegalStatusTypes.Legal:
                        // Legal entities are searched by both INN and KPP. ComplexValidation makes
                        // both fields required for this status.
                        sameClients = DRADELIN.Base.Clients.ClientItemsFactory.GetClientsByInnAndKpp(companyInn.Trim(), companyKpp.Trim(), ClientLegalStatusTypes.Legal, t)?.ToList();
                        break;
                }
                if (sameClients != null)
                {
                    // Removes the client being checked from its own matches. With no loaded client
                    // the comparison uses -1, which serves here as the no-client id.
                    sameClients.RemoveAll(c => c.ID == (client?.ID ?? -1));
                }

            }, transaction);

            // When no search ran, a null list is passed on to GetDto.
            return SameClientsUtils.GetDto(sameClients, personalDataAccessLevel);
        }

        public static SameClientsOutputDto CheckSamePassportClients(DRADELIN.Base.UserRoles.RoleModuleSettings.CommonPermitionLevels personalDataAccessLevel, Int64 clientId, ClientLegalStatusTypes legalStatus, Classes.IPassport passport, bool insertedExistClientAfterCheckPassport, IDbTransaction transaction = null)
        {
            var output = new SameClientsOutputDto();

            ClientItemsFactory factory = new ClientItemsFactory();
            ClientInfo client = null;
            List<ClientInfo> sameClients = null;

            DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction(t =>
            {
                if (clientId > 0)
                {
                    client = factory.GetById(clientId, t);
                    if (client == null)
                    {
                        throw new Exception("переданный клиент не найден");
                    }
                }

                // Only a PassportFull supplies a series and number. Any other passport type leaves
                // both null, so no search is made and the result is built from null.
                var passFull = passport as Classes.PassportFull;
                var passSeria = passFull?.Series;
                var passNumber = passFull?.Number;

                // When the form was just filled from an existing client found by this check, the
                // search is skipped.
                if (!insertedExistClientAfterCheckPassport)
                {
                    if (legalStatus == ClientLegalStatusTypes.Person || legalStatus == ClientLegalStatusTypes.Individual)
                    {
                        if (!string.IsNullOrEmpty(passSeria) && !string.IsNullOrEmpty(passNumber))
                        {
                            Query q = new Query(ConfigSettings.DefaultLanguage, PassportTypeId);
                            q.And();
                            q.Condition(PassportSeriesFieldId, passSeria);
                            q.Condition(PassportNumberFieldId, passNumber);
                            if (client != null) q.Condition(PassportOwnerClientField, PassportOwnerClientSign, client.ID);
                            // Counts first, so the full fetch runs only when the query matches at
                            // least one row. When a client is loaded, the query carries an extra
                            // condition on that client's id.
                            if (factory.GetCountByFilter(q, t) > 0)
                            {
                                sameClients = factory.GetByFilter(q, t).ToList();
                            }
                        }
                    }
                }
            }, transaction);

            return SameClientsUtils.GetDto(sameClients, personalDataAccessLevel);
        }

        public static SameClientsOutputDto CheckSamePhoneClients(DRADELIN.Base.UserRoles.RoleModuleSettings.CommonPermitionLevels personalDataAccessLevel, Int64 clientId, PhoneDto phoneDto, IDbTransaction transaction = null)
        {
            ClientItemsFactory factory = new ClientItemsFactory();
            ClientInfo client = null;
            List<ClientInfo> sameClients = null;

            DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction(t =>
            {
                if (clientId > 0)
                {
                    client = factory.GetById(clientId, t);
                    if (client == null)
                    {
                        throw new Exception("переданный клиент не найден");
                    }
                }

                // The search is skipped when the DisableCheckDuplicatesByClientNumber setting is
                // "1" or the phone is not valid; otherwise clients are looked up by ClearingPhone.
                Classes.PhoneInfo byPassport = Classes.PhoneInfo.FromDto(phoneDto);
                if (Config.DisableCheckDuplicatesByClientNumber != "1" && byPassport.IsValid)
                {
                    sameClients = DRADELIN.Base.Clients.ClientItemsFactory.GetClients(byPassport.ClearingPhone, t).ToList();
                    if (sameClients != null)
                    {
                        sameClients.RemoveAll(c => c.ID == (client?.ID ?? -1));
                    }
                }
            }, transaction);

            return SameClientsUtils.GetDto(sameClients, personalDataAccessLevel);
        }

        /// <summary>
        /// возвращает поля формы из контекста выполнения функции
        /// </summary>
        /// <param name="functionName">имя вызываемой функции</param>
        /// <returns></returns>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            // Function names here must match those handled in ComplexValidation, and an unknown
            // name gets an empty list. Field codes become the keys that ComplexValidation reads
            // with fields[...], so renaming a code in only one place makes that indexer throw.
            switch (functionName)
            {
                case "ClientsUtils.CheckAutomaticRecognition":
                    // ctrlClientDocument carries no validator of its own, because the passport
                    // JSON can only be parsed once DocumentType is known, and ComplexValidation
                    // handles that.
                    return new List<FieldValidResult>()
                    {
                        new FieldValidResult(){FieldCode = "ctrlPersonDefaultInfo1_CtrlFio", FieldTitle = "ФИО", FieldType = FieldType.String, ValidationValueType= ValidationValueType.Json, Validator = DRADELIN.Base.Modules.DtoFactory.DtoUtils.ValidateDeserializeObject<Classes.Fio>},
                        new FieldValidResult(){FieldCode = "ctrlPersonDefaultInfo1_CtrlLivingPlace", FieldTitle = "Адрес фактического места жительства", FieldType = FieldType.String, ValidationValueType= ValidationValueType.Json, Validator = DRADELIN.Base.Modules.DtoFactory.DtoUtils.ValidateDeserializeObject<Classes.Address>},
                        new FieldValidResult(){FieldCode = "ctrlClientDocument", FieldTitle = "Пасспорт", FieldType = FieldType.String},
                        new FieldValidResult(){FieldCode = "DocumentType", FieldTitle = "Тип пасспорта", FieldType = FieldType.Integer, ValidationValueType= ValidationValueType.Json, Validator = DRADELIN.Base.Modules.DtoFactory.DtoUtils.ValidateEnum<Classes.PassportType>}
                    };
                case "ClientsUtils.CheckSameInnClients":
                    return new List<FieldValidResult>()
                    {
                        new FieldValidResult(){FieldCode = "ddlLegalStatus", FieldTitle = "Юридический статус", FieldType = FieldType.Integer, ValidationValueType= ValidationValueType.Json, Validator = DRADELIN.Base.Modules.DtoFactory.DtoUtils.ValidateEnum<ClientLegalStatusTypes>},
                        new FieldValidResult(){FieldCode = "txtINN", FieldTitle = "ИНН", FieldType = FieldType.String, IsRequired = false},
                        new FieldValidResult(){FieldCode = "ctrlLegalDefaultInfo2_TxtCompanyInn", FieldTitle = "ИНН компании", FieldType = FieldType.String, IsRequired = false},
                        new FieldValidResult(){FieldCode = "ctrlLegalDefaultInfo2_TxtCompanyKpp", FieldTitle = "КПП компании", FieldType = FieldType.String, IsRequired = false}
                    };
                case "ClientsUtils.CheckSamePassportClients":
                    return new List<FieldValidResult>()
                    {
                        new FieldValidResult(){FieldCode = "ddlLegalStatus", FieldTitle = "Юридический статус", FieldType = FieldType.Integer, ValidationValueType= ValidationValueType.Json, Validator = DRADELIN.Base.Modules.DtoFactory.DtoUtils.ValidateEnum<ClientLegalStatusTypes>},
                        new FieldValidResult(){FieldCode = "ctrlClientDocument", FieldTitle = "Пасспорт", FieldType = FieldType.String},
                        new FieldValidResult(){FieldCode = "DocumentType", FieldTitle = "Тип пасспорта", FieldType = FieldType.Integer, ValidationValueType= ValidationValueType.Json, Validator = DRADELIN.Base.Modules.DtoFactory.DtoUtils.ValidateEnum<Classes.PassportType>},
                        new FieldValidResult(){FieldCode = "InsertedExistClientAfterCheckPassport", FieldTitle = "Клиент вставлен в форму", FieldType = FieldType.Bool},
                    };
                case "ClientsUtils.CheckSamePhoneClients":
                    return new List<FieldValidResult>()
                    {
                        new FieldValidResult(){FieldCode = "Phone", FieldTitle = "Телефон", FieldType = FieldType.String, ValidationValueType= ValidationValueType.Json, Validator = DRADELIN.Base.Modules.DtoFactory.DtoUtils.ValidateDeserializeObject<PhoneDto>},
                    };
                default:
                    return new List<FieldValidResult>();
            }
        }

        /// <summary>
        /// сложная проверка
        /// </summary>
        /// <param name="functionName">имя вызываемой функции</param>
        /// <param name="fields">проверяемые поля</param>
        public override void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields)
        {
            // Applies the rules that depend on more than one field, using the per-field States and
            // values already set on the entries.
            switch (functionName)
            {
                // Both functions share the passport check, which runs only when the document and
                // its type each have state Ok.
                case "ClientsUtils.CheckAutomaticRecognition":
                case "ClientsUtils.CheckSamePassportClients":
                    {
                        var docType = fields[@"DocumentType"];
                        var doc = fields[@"ctrlClientDocument"];

                        // GetPassport returns null for an unrecognized type, and both fields are
                        // then marked as errors before returning.
                        if ((doc.State == FieldValidStates.Ok) && (docType.State == FieldValidStates.Ok))
                        {
                            // ReSharper disable LocalizableElement
                            if (null == GetPassport(doc.StringValue, (Classes.PassportType)docType.LongValue.Value))
                            {
                                doc.State = FieldValidStates.Error;
                                doc.ErrorCode = ValidErrorCodes.Error;
                                doc.ErrorDesription = "Паспорт не валиден";

                                docType.State = FieldValidStates.Error;
                                docType.ErrorCode = ValidErrorCodes.Error;
                                docType.ErrorDesription = "Паспорт не валиден";
                                return;
                            }

                            break;
                        }
                    }
                    break;
                case "ClientsUtils.CheckSameInnClients":
                    {
                        var legalStatus = fields["ddlLegalStatus"];
                        var individualInn = fields["txtINN"];
                        var companyInn = fields["ctrlLegalDefaultInfo2_TxtCompanyInn"];
                        var companyKpp = fields["ctrlLegalDefaultInfo2_TxtCompanyKpp"];

                        // The required flags are set only once the status parses; which INN fields
                        // become required depends on the status. A status outside the three
                        // handled values is marked as an error.
                        if ((legalStatus.State == FieldValidStates.Ok))
                        {
                            switch ((ClientLegalStatusTypes)legalStatus.LongValue.Value)
                            {
                                case ClientLegalStatusTypes.Person:
                                case ClientLegalStatusTypes.Individual:
                                    individualInn.IsRequired = true;
                                    break;
                                case ClientLegalStatusTypes.Legal:
                                    companyInn.IsRequired = true;
                                    companyKpp.IsRequired = true;
                                    break;
                                default:
                                    legalStatus.State = FieldValidStates.Error;
                                    legalStatus.ErrorCode = ValidErrorCodes.Error;
                                    legalStatus.ErrorDesription = "Неопознан юридический статус клиента";
                                    break;
                            }
                        }
                    }
                    break;
                case "ClientsUtils.CheckSamePhoneClients":
                    {
                        var phone = fields[@"Phone"];

                        // Uses the same PhoneInfo.IsValid test that CheckSamePhoneClients uses to
                        // decide whether to search.
                        if ((phone.State == FieldValidStates.Ok) && !Classes.PhoneInfo.FromDto(phone.DeserializeValue<PhoneDto>()).IsValid)
                        {
                            phone.State = FieldValidStates.Error;
                            phone.ErrorCode = ValidErrorCodes.Error;
                            phone.ErrorDesription = "Данные введены неверно";
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Picks the concrete passport class for the JSON by type, reading dates with the
        /// configured JSON date settings. Unknown types return null, which ComplexValidation
        /// reports as an invalid passport.
        /// </summary>
        public static Classes.IPassport GetPassport(string passportJson, Classes.PassportType passportType)
        {
            switch (passportType)
            {
                case Classes.PassportType.Rf:
                    return passportJson.Deserialize<Classes.PassportFull>(DRADELIN.Base.Config.JsonDateFormatSettings, null);
                case Classes.PassportType.Residence:
                    return passportJson.Deserialize<Classes.PassportResidence>(DRADELIN.Base.Config.JsonDateFormatSettings, null);
                case Classes.PassportType.Foregin:
                    return passportJson.Deserialize<Classes.PassportForegin>(DRADELIN.Base.Config.JsonDateFormatSettings, null);
                default:
                    return null;
            }
        }
    }
}
