/*
 * Updates an existing request in two steps inside one transaction. The shared AddRequest save runs
 * first with the fields that form handles; then the linked contact's phones and contact persons
 * are merged and saved, and partner states, promo code, responsible users and client location are
 * set on the request before a second save. GetFormFields extends the base form description with
 * the fields only this update accepts. Any failed step throws out of the transaction lambda.
 */
using OBBELOR.Libs;
using LANBEREX.Fields;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.Classes;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Helpers;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.MergeUtils;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Requests.Processor
{
    /// <summary>
    /// Изменение заявки через API: то же, что сохраняет AddRequest для существующей заявки, и
    /// поля, которых нет в форме добавления (состояния у партнёров, телефоны контакта, промокод,
    /// ответственные, местоположение клиента)
    /// </summary>
    public class UpdateRequest : AddRequest
    {
        /// <summary>
        /// Сохраняет изменения заявки со связанными объектами
        /// </summary>
        public static Request Execute(
            bool callFromWin, long requestId, User currentUser,
            NotificationManager notificationManager,
            long clientId, string clientName, long dealTypeId, List<PartnerRequestState> partnerStates,
            RequestWorkingState workingState, string source, long filialId,
            string canceledText, string comment,
            string sourceDetail, bool notClient, long infoContact_Client, string infoContact_ClientName,
            List<PhoneDto> contactResultPhones, List<ContactPersonDto> contactContactPersons,
            List<PhoneDto> resultPhones, List<ContactPersonDto> contactPersons,
            List<FieldGroupDTO> groups, Dictionary<string, MergeItemDto> changes,
            DateTime openeDateTime, string promoCode, List<long> responsibleUsersIds, LocationInfo locationOfClient,
            bool remindersChecked, DateTime remindersDateTime, List<long> remindersUsersIds,
            List<string> remindersRolesIds, IDbTransaction transaction = null)
        {
            // Assigned inside the lambda and read after InTransaction returns.
            Request request = null;
            TransactionHelper.InTransaction(t =>
            {
                // AddRequest.Execute gets the request id and returns the request object that the
                // rest of this method changes; partner states, contact data, promo code,
                // responsibles and location are not among its arguments and are set below.
                request = AddRequest.Execute(callFromWin, requestId, currentUser, notificationManager,
                    clientId, clientName, workingState, source, dealTypeId, filialId, canceledText, comment,
                    sourceDetail, notClient, infoContact_Client, infoContact_ClientName,
                    resultPhones, contactPersons, groups, changes, openeDateTime,
                    remindersChecked, remindersDateTime, remindersUsersIds, remindersRolesIds, t);

                // The contact's own phones and persons come only from the Windows client, as the
                // request's phones do in AddRequest.
                if (notClient && callFromWin && request.ContactId > 0)
                {
                    // The contact is read again in t; a missing contact and a failed update throw
                    // the same message.
                    var contact = new ClientItemsFactory().GetById(request.ContactId, t);
                    if (contact == null)
                        throw new Exception("ошибка создания или обновления контакта");
                    // Incoming phones and the contact's stored phones go through
                    // PhoneHelper.MergePhones, and the result becomes the contact's phone list. A
                    // null contact persons list is merged as an empty one.
                    contact.Phones = PhoneHelper.MergePhones(Phones.FromDto(contactResultPhones), contact.Phones, null);
                    Classes.Utils.MergeContactPersons(contact, (contactContactPersons ?? new List<ContactPersonDto>()).Select(x => ContactPerson.FromDto(x)));
                    if (!contact.Update(t))
                        throw new Exception("ошибка создания или обновления контакта");
                }

                // RequestOtherFields is assigned back so the changed partner states are saved.
                var otherFields = request.RequestOtherFields;
                // A null partnerStates replaces the stored states with an empty list rather than
                // keeping the old ones.
                otherFields.PartnerStates = partnerStates ?? new List<PartnerRequestState>();
                request.RequestOtherFields = otherFields;
                // A null promo code is stored as an empty string.
                request.ProposedPromoCode = promoCode ?? "";
                // Responsible ids are stored as one string, each id wrapped in pipes with
                // duplicates removed: [5, 12, 5] gives |5||12|. A null or empty list gives an
                // empty string, which clears the responsibles.
                request.ResponsibleManagerIds = string.Join("", (responsibleUsersIds ?? new List<long>()).Distinct().Select(x => $"|{x}|"));
                // Location is assigned as given, null included.
                request.LocationInfo = locationOfClient;

                // The second save writes the fields set after AddRequest; a failure throws out of
                // the lambda.
                if (!request.Update(t))
                    throw new Exception("ошибка сохранения изменений заявки");
            },
                transaction);

            return request;
        }

        #region IBaseProcessor
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            // Starts from the AddRequest field list and appends the fields accepted only on
            // update. None of them is required, so leaving them out is valid.
            var fields = base.GetFormFields(functionName);
            fields.AddRange(new List<FieldValidResult>
            {
                new FieldValidResult()
                {
                    // JSON-valued fields are validated by deserializing them to the type Execute
                    // expects, so text that does not deserialize to that type fails validation.
                    FieldCode = "infoPartnerState",
                    FieldTitle = "Состояния заявки у партнёров",
                    FieldType = FieldType.text,
                    ValidationValueType = ValidationValueType.text,
                    Validator = DtoUtils.ValidateDeserializeObject<List<PartnerRequestState>>,
                    IsRequired = false
                },
                new FieldValidResult()
                {
                    FieldCode = "contactsPhones_ResultPhones",
                    FieldTitle = "Телефоны контакта",
                    FieldType = FieldType.text,
                    ValidationValueType = ValidationValueType.text,
                    Validator = DtoUtils.ValidateDeserializeObject<List<PhoneDto>>,
                    IsRequired = false
                },
                new FieldValidResult()
                {
                    FieldCode = "contactsPhones_ContactPersons",
                    FieldTitle = "Контактные лица контакта",
                    FieldType = FieldType.text,
                    ValidationValueType = ValidationValueType.text,
                    Validator = DtoUtils.ValidateDeserializeObject<List<ContactPersonDto>>,
                    IsRequired = false
                },
                new FieldValidResult()
                {
                    FieldCode = "ctrlPromoCode",
                    FieldTitle = "Промокод",
                    FieldType = FieldType.text,
                    IsRequired = false
                },
                new FieldValidResult()
                {
                    FieldCode = "ddlUsers",
                    FieldTitle = "Ответственные",
                    FieldType = FieldType.numeric,
                    IsArray = true,
                    ValidationValueType = ValidationValueType.mustbe,
                    IsRequired = false
                },
                new FieldValidResult()
                {
                    FieldCode = "ctrlLocationOfClient",
                    FieldTitle = "Местоположение клиента",
                    FieldType = FieldType.text,
                    ValidationValueType = ValidationValueType.text,
                    Validator = DtoUtils.ValidateDeserializeObject<LocationInfo>,
                    IsRequired = false
                }
            });
            return fields;
        }
        #endregion
    }
}
