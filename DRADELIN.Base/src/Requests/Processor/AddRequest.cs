/*
 * Creates or updates a request and its client from API form values in one transaction, and checks
 * those form values first. Execute finds the deal type, loads or creates the request, and sets its
 * step states from the submitted groups. It then finds or creates the client, and optionally a
 * separate non-client contact, and saves both. After that it adds call-tracking meta info, saves
 * the request, and sets up reminders, events and notifications. GetFormFields declares each
 * expected field with its type, whether it is required and its own validator. ComplexValidation
 * then applies rules that span several of those fields, keyed by the same field codes, so a
 * renamed code must change in both places.
 */
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using LANBEREX.Fields;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
using DRADELIN.Base.Strategy;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Validation;
using System.Linq;
using System.Data;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Common.Utils.Delegates;
using DRADELIN.Base.FieldSteps;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Modules.Configs.Requests;
using DRADELIN.Base.Helpers;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.MergeUtils;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Telephony.CallTraking;
using DRADELIN.Base.UserLogs;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.Requests.Processor
{
    /// <summary>
    /// Создание заявки через API
    /// </summary>
    public class AddRequest : ValidationProcessor
    {
        /// <summary>
        /// Создает и сохраняет заявку со связанными объектами
        /// </summary>
        public static Request Execute(
            bool callFromWin, long requestId, User currentUser,
            NotificationManager notificationManager,
            long clientId, string clientName, RequestWorkingState workingState, string source, long dealTypeId, long filialId,
            string canceledText, string comment,
            // Поля, отсутствующие в форме добавления, но необходимые для заполнения
            string sourceDetail, bool notClient, long infoContact_Client, string infoContact_ClientName,
            List<PhoneDto> resultPhones,
            List<ContactPersonDto> contactPersons, List<FieldGroupDTO> groups, Dictionary<string, MergeItemDto> changes,
            DateTime openeDateTime, bool remindersChecked, DateTime remindersDateTime, List<long> remindersUsersIds,
            List<string> remindersRolesIds, IDbTransaction transaction = null)
        {
            // Declared outside the transaction lambda so the value assigned inside it is still
            // available to return after InTransaction finishes.
            Request request = null;
            // All factory and Update calls below use the handle t supplied here, with the optional
            // caller transaction passed as the last argument; any thrown Exception stops the
            // remaining steps at that point.
            TransactionHelper.InTransaction(t =>
            {
                // Trim is called without a null check, so a null source throws
                // NullReferenceException before anything else runs.
                source = source.Trim();
                // Stays empty for a new request; for an existing one it keeps the stored
                // SourcePhoneClearingNumber so that value can be written back later, and only if
                // it is non-empty.
                string srcPhoneClNum = "";
                
                // Only deal types whose base type is None or Request qualify, matching the filter
                // in ComplexValidation; if several share the ItemID, LastOrDefault takes the last
                // one in buffer order.
                DealType dealType = Config.DealTypesBuffer.Values.LastOrDefault(x =>
                    (x.DealTypeBaseType == BaseObjectTypes.None || x.DealTypeBaseType == BaseObjectTypes.Request) 
                    && x.ItemID == dealTypeId);
                if (dealType == null)
                    throw new Exception("переданный тип услуги не найден");

                // A requestId of zero or below means a new request; a positive id must name an
                // existing request, or the method throws.
                if (requestId <= 0)
                {
                    request = new RequestItemsFactory().AddRequest(t);
                    request.InitBigDataItem(t);
                    // The deal type's steps replace the request's steps here; the states submitted
                    // in groups are applied on top of them further down.
                    request.SetSalesSteps(dealType.SalesSteps.CloneInfo());
                }
                else
                {
                    request = new RequestItemsFactory().GetById(requestId, t);
                    if (request == null)
                        throw new Exception("переданная заявка не найдена");

                    request.InitBigDataItem(t);
                    // Existing requests also get their steps reset from the deal type, so their
                    // step state afterwards comes only from the submitted groups.
                    request.SetSalesSteps(dealType.SalesSteps.CloneInfo());
                    srcPhoneClNum = request.SourcePhoneClearingNumber;
                }

                request.FilialId = filialId;
                request.AdditionalFilials = "";
                request.DealTypeId = dealTypeId;
                // FromApi is set only while the creation method is still Unknown, so an existing
                // request keeps whatever method it already has.
                if (request.RequestCreationMethod == ObjectCreationMethods.Unknown)
                {
                    request.RequestCreationMethod = ObjectCreationMethods.FromApi;
                }

                request.Source = source;
                request.SourceDetail = sourceDetail;
                // Reads back the steps that were just set, so that GetRealSteps compares the
                // submitted groups against the deal type's steps.
                var sales = request.GetSalesSteps(t);
                // Besides the groups to apply, GetRealSteps returns several values through out
                // parameters. The groups for notifications are used at the end, the field and
                // dictionary changes go into CreateEvents and the result text, and fields goes to
                // the update-strategy hook.
                var realSteps = RequestUtilsOperations.GetRealSteps(currentUser, sales.Steps, groups, out var dbGroupsForNotifications,
                    out var fieldsChanges, out var dictChanges, out var fields);

                // A null or empty result leaves the steps exactly as copied from the deal type.
                if (realSteps != null && realSteps.Count > 0)
                {
                    foreach (var group in realSteps)
                    {
                        sales.SetStepsCurrentState(group);
                    }
                }

                // Writes the modified steps back; until this call the changes exist only in the
                // local sales object.
                request.SetSalesSteps(sales);
                // Restores the clearing number read before the request was reconfigured; an empty
                // stored value is not written back.
                if (!string.IsNullOrEmpty(srcPhoneClNum))
                {
                    request.SourcePhoneClearingNumber = srcPhoneClNum;
                }

                // A negative cast value means no state was given and becomes InProcess. For
                // example, -1 gives InProcess, while 0 or any higher value is stored as passed.
                if ((int)workingState > -1)
                {
                    request.WorkingState = workingState;
                }
                else
                {
                    request.WorkingState = RequestWorkingState.InProcess;
                }

                request.ManagerComment = comment;
                // The current user becomes both the manager and the last manager. The first
                // activity time comes from the caller's openeDateTime, and the last activity time
                // from local DateTime.Now.
                request.ManagerId = currentUser.ID;
                request.LastManagerId = currentUser.ID;
                request.FirstManagerActivityTime = openeDateTime;
                request.LastManagerActivityTime = DateTime.Now;
                request.RefuseState = canceledText;
                request.FixSecurityStateRedundancy();

                // The client is looked up by clientId. A new client is created only when it is
                // missing and notClient is false.
                var client = new ClientItemsFactory().GetById(clientId, t);
                if (client == null && !notClient)
                {
                    if (callFromWin) //дескторианский костыль
                    {
                        var cnpers = contactPersons.Select(x => ContactPerson.FromDto(x));
                        // request.Phones is used as it stands before the phone assignment below,
                        // which is either the stored request's phones or those of a freshly added
                        // one.
                        client = ClientItemsFactory.CreateClientInfo(clientName, request.Phones, "", "", "", "", false, t);

                        Classes.Utils.MergeContactPersons(client, cnpers);
                    }
                    else
                    {
                        client = ClientItemsFactory.CreateClientInfo(clientName, request.Phones, "", "", "", "", false, t);
                    }
                }

                // With notClient true, no client is created here, so clientId must name an
                // existing client or this exception is thrown.
                if (client == null)
                    throw new Exception("ошибка создания или обновления клиента");

                ClientInfo contact = null;
                // A win-client call takes its phones from resultPhones; any other call copies the
                // client's phones onto the request.
                if (callFromWin)                         //дескторианский костыль
                {
                    var ncPhones = Phones.FromDto(resultPhones);
                    request.Phones = ncPhones;
                }
                else
                {
                    request.Phones = client.Phones;
                }

                // In the non-client path the contact is a second client record, found by
                // infoContact_Client or created from infoContact_ClientName. The request links to
                // it through ContactId and ContactFIO, while ClientId still points to client.
                if (notClient)
                {
                    contact = new ClientItemsFactory().GetById(infoContact_Client, t);
                    if (contact == null)
                    {
                        if (callFromWin) //дескторианский костыль
                        {
                            var cnpers = contactPersons.Select(x => ContactPerson.FromDto(x));
                            // Differs from the client creation call only in the name passed and
                            // the true flag, where the client call passes false.
                            contact = ClientItemsFactory.CreateClientInfo(infoContact_ClientName, request.Phones, "", "", "", "", true, t);

                            Classes.Utils.MergeContactPersons(contact, cnpers);
                        }
                        else
                        {
                            contact = ClientItemsFactory.CreateClientInfo(infoContact_ClientName, request.Phones, "", "", "", "", true, t);
                        }
                    }

                    if (contact == null)
                        throw new Exception("ошибка создания или обновления контакта");

                    // Update runs for found contacts as well as newly created ones; a false result
                    // aborts the whole operation.
                    if (!contact.Update(t))
                        throw new Exception("ошибка создания или обновления контакта");

                    request.ContactId = contact.ID;
                    request.ContactFIO = contact.DisplayName;
                }
                else
                {
                    // The request's phones are merged into the client's phones. ContactId -1 and a
                    // null ContactFIO clear any contact link left on an existing request.
                    client.Phones = PhoneHelper.MergePhones(request.Phones, client.Phones, null);
                    request.ContactId = -1;
                    request.ContactFIO = null;
                }

                // changes may be null. Only entries marked Checked are converted with
                // MergeItem<dynamic>.FromDto and applied under "RequestClient", and ApplyChanges
                // is skipped when none are checked.
                if (changes != null)
                {
                    if (
                        changes
                            .Where(x => x.Value.Checked).Count() > 0
                            ) {
                        client.ApplyChanges(
                          changes
                          .Where(x => x.Value.Checked)
                          .ToDictionary(
                                kvp => kvp.Key,
                                kvp => MergeItem<dynamic>.FromDto(kvp.Value)
                                ), "RequestClient");
                    }

                }

                // The client is saved even when nothing changed; if this fails the request is not
                // saved.
                if (!client.Update(t))
                    throw new Exception("ошибка сохранения изменений клиента");

                // The client's ID and display name are copied onto the request only after the
                // client has been saved.
                request.ClientId = client.ID;
                request.ClientFIO = client.DisplayName;
                
                //хук перед сохранением заявки
                StrategyHelper.Instance.RequestUpdateStrategy?.SafeInvoke(request, fields, t);

                //мета-информация из колтрекинга
                if (string.IsNullOrEmpty(request.Utm_source) 
                    && string.IsNullOrEmpty(request.SessionId))
                {
                    // Call tracking is queried only when both Utm_source and SessionId are empty,
                    // so meta info already on the request is never replaced.
                    Exception error = null;
                    var metaFactory = new CallTrakingMetaInfoFactory();
                    // Exceptions from the lookup are caught into error instead of propagating, so
                    // a call-tracking failure does not block saving the request.
                    ExceptionsEater.TryCallDefault(() =>
                    {
                        // Searches by first phone from seven days before CreationDate up to one
                        // second before it. For example, a request created on day D at 12:00:00 is
                        // matched from D-7 at 12:00:00 through D at 11:59:59. FirstOrDefault takes
                        // the first item the factory returns.
                        var metaInfo = metaFactory
                            .GetItemsByClientPhone(request.FirstPhone, request.CreationDate.AddDays(-7), request.CreationDate.AddSeconds(-1), t)
                            .FirstOrDefault();
                        if (metaInfo != null && metaInfo.MetaInfo != null)
                        {
                            // Each of the twelve values falls back to an empty string, so none is
                            // null after a match. The fields also stay empty when the meta info
                            // held nulls, so a later save queries again.
                            request.SessionId = metaInfo.MetaInfo.SessionId ?? "";
                            request.Utm_source = metaInfo.MetaInfo.Utm_source ?? "";
                            request.Utm_campaign = metaInfo.MetaInfo.Utm_campaign ?? "";
                            request.Utm_medium = metaInfo.MetaInfo.Utm_medium ?? "";
                            request.Utm_content = metaInfo.MetaInfo.Utm_content ?? "";
                            request.Utm_term = metaInfo.MetaInfo.Utm_term ?? "";
                            request.Utm_device_type = metaInfo.MetaInfo.Utm_device_type ?? "";
                            request.Utm_position_type = metaInfo.MetaInfo.Utm_position_type ?? "";
                            request.Utm_region_name = metaInfo.MetaInfo.Utm_region_name ?? "";
                            request.RequestOtherFields.RefUrl = metaInfo.MetaInfo.RefUrl ?? "";
                            request.RequestOtherFields.AdvertClientId_1 = metaInfo.MetaInfo.AdvertClientId_1 ?? "";
                            request.RequestOtherFields.AdvertClientId_2 = metaInfo.MetaInfo.AdvertClientId_2 ?? "";
                        }
                    }, out error);
                    if (error != null)
                    {
                        // The failure is logged with the current user, the message and the stack
                        // trace, then processing continues to the save.
                        UserLogManager.Instance.AddLogActionSafe(UserEventTypes.Error,
                            UserActionType.None, "Ошибка добавления мета-информации к заявке из CallTraking", null,
                            "",
                            currentUser.ID, currentUser.FIO, error.Message, "",
                            error.StackTrace?.ToString() ?? "", out _, null, false);
                    }
                }

                // Big-data fields are written before the request itself; a failed Update throws
                // and nothing after it runs.
                request.UpdateBigData(t);
                if (!request.Update(t))
                    throw new Exception("ошибка сохранения изменений заявки");
                // Runs only after the request has been saved, passing both the request and its
                // client.
                RequestUtils.SendObjectToExternalServices(request, client);

                // A reminder is set only when one is requested and its time is later than
                // MinSystemDate. The time is converted to UTC, and the filial list holds only the
                // request's own filial.
                if (remindersChecked && remindersDateTime > DateTime2.MinSystemDate)
                {
                    notificationManager.UpdateEventNotification(null, request, client, comment, remindersUsersIds,
                        new List<long>() { request.FilialId }, remindersRolesIds, remindersDateTime.ToUniversalTime(),
                        NotificationEventTypes.FeedBack, t);
                }
                else
                {
                    // Builds the date from MaxSystemDate's ticks with Kind Utc, which changes only
                    // the kind label and does not shift the time. The request is then saved a
                    // second time.
                    request.FeedBackReminderTime = new DateTime(DateTime2.MaxSystemDate.Ticks, DateTimeKind.Utc);
                    if (!request.Update(t))
                        throw new Exception("ошибка сохранения изменений заявки");
                }

                // Events are built from the field and dictionary changes that GetRealSteps
                // returned earlier.
                RequestUtils.CreateEvents(currentUser.ID, currentUser.FIO, request, comment, null, null, fieldsChanges,
                    dictChanges, t);
                // Clears expired NewItem notifications for this request once it has been saved.
                notificationManager.RemoveAllExpiredObjectAndEventTypeNotifications(request, true,
                    NotificationEventTypes.NewItem, t);

                // Produces text such as "Результат: <state>, Одобрение: <status or Неизвестно>,
                // Этап: <current step title>". A newline follows, then the comment on its own line
                // if one was given, then the dictionary changes as "key:value, key:value".
                var resultStr =
                    "Результат: " + request.GetRequestStateString()
                    + ", Одобрение: " + (string.IsNullOrEmpty(request.AggregatedSecurityStatusString) ? "Неизвестно" : request.AggregatedSecurityStatusString)
                    + ", Этап: " + sales.CurrentStep.Title + "\n";
                if (!string.IsNullOrEmpty(comment)) resultStr += comment + "\n";
                resultStr += string.Join(", ", dictChanges.Select(kvp => kvp.Key + ":" + kvp.Value));
                // Notifications go to the groups GetRealSteps selected, with the summary text
                // built above.
                GroupExtension.CreateNotificationsForBaseObject(request, dbGroupsForNotifications, resultStr, t);
            },
                transaction);

            // Returns the request assigned inside the transaction body.
            return request;
        }

        #region IBaseProcessor
        /// <summary>
        /// functionName is not used, so every call gets the same list. Entries without IsRequired
        /// keep the FieldValidResult default, and ComplexValidation may later set IsRequired on
        /// several of the optional ones.
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName) =>
            new List<FieldValidResult>
            {
                new FieldValidResult()
                {
                    // When this flag is true, ComplexValidation makes ctrlPhones_ResultPhones and
                    // ctrlPhones_ContactPersons required.
                    FieldCode = "callFromWin",
                    FieldTitle = "вызов из win клиента",
                    FieldType = FieldType.logic
                },
                new FieldValidResult()
                {
                    FieldCode = "infoClient_Client",
                    FieldTitle = "id клиента",
                    FieldType = FieldType.numeric
                },
                new FieldValidResult()
                {
                    FieldCode = "infoClient_ClientName",
                    FieldTitle = "Имя клиента",
                    FieldType = FieldType.text
                },
                new FieldValidResult()
                {
                    FieldCode = "ddlWorkingState",
                    FieldTitle = "Текущий результат",
                    FieldType = FieldType.numeric,
                    ValidationValueType = ValidationValueType.text,
                    Validator = DtoUtils.ValidateEnum<RequestWorkingState>
                },
                new FieldValidResult()
                {
                    FieldCode = "ddlSource",
                    FieldTitle = "Источник заявки",
                    FieldType = FieldType.text
                },
                new FieldValidResult()
                {
                    FieldCode = "ddlRequestType",
                    FieldTitle = "Тип услуги",
                    FieldType = FieldType.numeric,
                    ValidationValueType = ValidationValueType.mustbe
                },
                new FieldValidResult()
                {
                    FieldCode = "ddlFilials",
                    FieldTitle = "Филиал",
                    FieldType = FieldType.numeric,
                    ValidationValueType = ValidationValueType.mustbe
                },
                new FieldValidResult()
                {
                    FieldCode = "ddlCanceledText",
                    FieldTitle = "Детализация результата",
                    FieldType = FieldType.text
                },
                new FieldValidResult()
                {
                    FieldCode = "txtComment",
                    FieldTitle = "Комментарий",
                    FieldType = FieldType.text
                },
                new FieldValidResult()
                {
                    FieldCode = "txtSourceDetail",
                    FieldTitle = "Детализация источника",
                    FieldType = FieldType.text
                },
                new FieldValidResult()
                {
                    FieldCode = "chbNotClient",
                    FieldTitle = "Контакт не является клиентом",
                    FieldType = FieldType.logic
                },
                new FieldValidResult()
                {
                    FieldCode = "infoContact_Client",
                    FieldTitle = "id контакта, если не клиент",
                    FieldType = FieldType.numeric,
                    IsRequired = false
                },
                new FieldValidResult()
                {
                    FieldCode = "infoContact_ClientName",
                    FieldTitle = "Имя контакта, если не клиент",
                    FieldType = FieldType.text,
                    IsRequired = false
                },
                new FieldValidResult()
                {
                    FieldCode = "ctrlPhones_ResultPhones",
                    FieldTitle = "Телефоны",
                    FieldType = FieldType.text,
                    ValidationValueType = ValidationValueType.text,
                    Validator = DtoUtils.ValidateDeserializeObject<List<PhoneDto>>,
                    IsRequired = false
                },
                new FieldValidResult()
                {
                    FieldCode = "ctrlPhones_ContactPersons",
                    FieldTitle = "Контакты",
                    FieldType = FieldType.text,
                    ValidationValueType = ValidationValueType.text,
                    Validator = DtoUtils.ValidateDeserializeObject<List<ContactPersonDto>>,
                    IsRequired = false
                },
                new FieldValidResult()
                {
                    FieldCode = "stepsPanel_Groups",
                    FieldTitle = "Этапы заявки",
                    FieldType = FieldType.text,
                    ValidationValueType = ValidationValueType.text,
                    Validator = DtoUtils.ValidateDeserializeObject<List<FieldGroupDTO>>
                },
                new FieldValidResult()
                {
                    FieldCode = "Changes",
                    FieldTitle = "Изменения из формы слияния",
                    FieldType = FieldType.text,
                    ValidationValueType = ValidationValueType.text,
                    Validator = DtoUtils.ValidateDeserializeObject<Dictionary<string, MergeItemDto>>,
                    IsRequired = false
                },
                new FieldValidResult()
                {
                    FieldCode = "OpeneDateTime",
                    FieldTitle = "Дата открытия",
                    FieldType = FieldType.datetime
                },
                //паннелька работы с напоминаниями
                new FieldValidResult()
                {
                    FieldCode = "ctrlRemindersPanel_Checked",
                    FieldTitle = "Связаться с клиентом",
                    FieldType = FieldType.logic
                },
                new FieldValidResult()
                {
                    FieldCode = "ctrlRemindersPanel_IsExactTime",
                    FieldTitle = "Флаг точного время связи",
                    FieldType = FieldType.logic
                },
                new FieldValidResult()
                {
                    FieldCode = "ctrlRemindersPanel_dtExact",
                    FieldTitle = "Точное время связи с клиентом",
                    FieldType = FieldType.datetime,
                    IsRequired = false
                },
                new FieldValidResult()
                {
                    FieldCode = "ctrlRemindersPanel_dateRemind",
                    FieldTitle = "Дата связи с клиентом",
                    FieldType = FieldType.datetime,
                    IsRequired = false
                },
                new FieldValidResult()
                {
                    FieldCode = "ctrlRemindersPanel_ddlTimeRemind",
                    FieldTitle = "Через сколько связаться",
                    FieldType = FieldType.text,
                    ValidationValueType = ValidationValueType.text,
                    Validator = DdlTimeRemind,
                    IsRequired = false
                },
                new FieldValidResult()
                {
                    FieldCode = "ctrlRemindersPanel_UsersIds",
                    FieldTitle = "Получатели уведомления",
                    FieldType = FieldType.numeric,
                    IsArray = true,
                    ValidationValueType = ValidationValueType.mustbe,
                    IsRequired = false
                },
                new FieldValidResult()
                {
                    FieldCode = "ctrlRemindersPanel_RolesIds",
                    FieldTitle = "Роли получателей уведомления",
                    FieldType = FieldType.text,
                    IsArray = true,
                    ValidationValueType = ValidationValueType.mustbeempty,
                    IsRequired = false
                }
            };

        /// <summary>
        /// Calls ToString on val, so a null value throws. A parsed time equal to the hour and
        /// minute of MinSystemDate is rejected with an error message; any other value passes with
        /// an empty message.
        /// </summary>
        private Tuple<bool, string> DdlTimeRemind(object val)
        {
            var result = true;
            var strErr = "";
            var timeMin = DateTime2.MinSystemDate;
            if (Reminder.GetReminderTime(val.ToString()) == new TimeSpan(timeMin.Hour, timeMin.Minute, 0))
            {
                result = false;
                strErr = "Не корректно указано значение";
            }

            return Tuple.Create(result, strErr);
        }

        /// <summary>
        /// Reads each field by key with the indexer, so a missing code throws KeyNotFoundException.
        /// Most rules act only on fields whose State is ok, which leaves errors from basic
        /// validation in place.
        /// </summary>
        public override void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields)
        {
            var cfw = fields["callFromWin"];
            var rp_cw = fields["ctrlRemindersPanel_Checked"];
            var rp_iet = fields["ctrlRemindersPanel_IsExactTime"];
            var rp_dte = fields["ctrlRemindersPanel_dtExact"];
            var rp_drem = fields["ctrlRemindersPanel_dateRemind"];
            var rp_ttr = fields["ctrlRemindersPanel_ddlTimeRemind"];
            var rp_ur = fields["ctrlRemindersPanel_UsersIds"];
            var rp_role = fields["ctrlRemindersPanel_RolesIds"];
            var phones = fields["ctrlPhones_ResultPhones"];
            var cPersons = fields["ctrlPhones_ContactPersons"];
            var filials = fields["ddlFilials"];

            var clId = fields["infoClient_Client"];
            var clName = fields["infoClient_ClientName"];
            var contact = fields["chbNotClient"];
            var contactId = fields["infoContact_Client"];
            var contactName = fields["infoContact_ClientName"];

            var reasons = fields["ddlCanceledText"];

            var state = fields["ddlWorkingState"];
            var source = fields["ddlSource"];

            var requestType = fields["ddlRequestType"];

            // Comparing the nullable bool with true treats a null value the same as false.
            if (cfw.BoolValue == true)
            {
                phones.IsRequired = true;
                cPersons.IsRequired = true;
            }

            // When reminders are checked, recipients and roles become required. The time then
            // comes either from an exact date or from a day plus a time-of-day choice.
            if (rp_cw.State == FieldValidStates.ok && rp_cw.BoolValue == true)
            {
                rp_ur.IsRequired = true;
                rp_role.IsRequired = true;
                if (rp_iet.State == FieldValidStates.ok && rp_iet.BoolValue == true)
                {
                    rp_dte.IsRequired = true;
                    // требуем корректную дату
                    if (rp_dte.State == FieldValidStates.ok && rp_dte.DateTimeValue < DateTime.Now)
                    {
                        rp_dte.State = FieldValidStates.error;
                        rp_dte.ErrorCode = ValidErrorCodes.valid_error;
                        rp_dte.ErrorDesription =
                            "дата напоминания не может быть меньше текущего момента";
                    }
                }
                else
                {
                    rp_drem.IsRequired = true;
                    rp_ttr.IsRequired = true;

                    if (rp_drem.State == FieldValidStates.ok && rp_ttr.State == FieldValidStates.ok)
                    {
                        // dte stays at MinSystemDate unless the chosen time has a positive hour or
                        // minute; otherwise it becomes that day plus that time. For example, day D
                        // with a choice of 14:30 gives D 14:30. A zero time leaves MinSystemDate,
                        // which is before now, so both fields get the error.
                        var dte = DateTime2.MinSystemDate;
                        var time = Reminder.GetReminderTime(rp_ttr.StringValue);
                        if (0 < time.Hours || 0 < time.Minutes)
                        {
                            dte = rp_drem.DateTimeValue.Value.Date;
                            dte = dte.AddHours(time.Hours);
                            dte = dte.AddMinutes(time.Minutes);
                        }

                        if (dte < DateTime.Now)
                        {
                            rp_drem.State = FieldValidStates.error;
                            rp_drem.ErrorCode = ValidErrorCodes.valid_error;
                            rp_drem.ErrorDesription =
                                "дата напоминания не может быть меньше текущего момента";
                            rp_ttr.State = FieldValidStates.error;
                            rp_ttr.ErrorCode = ValidErrorCodes.valid_error;
                            rp_ttr.ErrorDesription =
                                "дата напоминания не может быть меньше текущего момента";
                        }
                    }
                }
            }

            // Phones are checked only when the config disallows requests without phones. An empty
            // list, or one whose entries are all empty, gets the "fill in a phone" error;
            // otherwise an invalid number gets the format error.
            if (!RequestsConfig.Instance.EnableRequestsWithotPhones && phones.State == FieldValidStates.ok)
            {
                var phns = Phones.FromDto(phones.DeserializeValue<List<PhoneDto>>());
                if (phns.IsEmpty || phns.List.All(pi => pi.IsEmpty))
                {
                    phones.State = FieldValidStates.error;
                    phones.ErrorCode = ValidErrorCodes.valid_error;
                    phones.ErrorDesription = "для сохранения информации о клиенте необходимо заполнить телефон";
                }
                else if (!phns.IsValid)
                {
                    phones.State = FieldValidStates.error;
                    phones.ErrorCode = ValidErrorCodes.valid_error;
                    phones.ErrorDesription =
                        "указанный номер телефона имеет неверный формат, проверьте введенные данные и повторите попытку сохранения";
                }
            }

            // The filial id must be a key in FilialsBuffer; a parsed but unknown id becomes an
            // error.
            if (filials.State == FieldValidStates.ok && !Filials.Config.FilialsBuffer.ContainsKey(filials.LongValue.Value))
            {
                filials.State = FieldValidStates.error;
                filials.ErrorCode = ValidErrorCodes.valid_error;
                filials.ErrorDesription = "переданный филиал не найден";
            }

            // Client and contact rules run only when chbNotClient parsed. If it is true, the
            // client id must be zero or more. If it is false, a negative id needs a name, so id -1
            // with an empty name sets the error on the name field.
            if (contact.State == FieldValidStates.ok)
            {
                if (clId.State == FieldValidStates.ok && clName.State == FieldValidStates.ok)
                {
                    if (contact.BoolValue == true)
                    {
                        if (clId.LongValue < 0)
                        {
                            clId.State = FieldValidStates.error;
                            clId.ErrorCode = ValidErrorCodes.valid_error;
                            clId.ErrorDesription = "необходимо указать клиента";
                        }
                    }
                    else
                    {
                        if (clId.LongValue < 0 && string.IsNullOrEmpty(clName.StringValue))
                        {
                            clName.State = FieldValidStates.error;
                            clName.ErrorCode = ValidErrorCodes.valid_error;
                            clName.ErrorDesription = "необходимо указать имя клиента";
                        }
                    }
                }

                // With chbNotClient true, both contact fields become required, and a negative
                // contact id needs a non-empty contact name.
                if (contact.BoolValue == true)
                {
                    contactId.IsRequired = true;
                    contactName.IsRequired = true;

                    if (contactId.State == FieldValidStates.ok && contactName.State == FieldValidStates.ok)
                    {
                        if (contactId.LongValue < 0 && string.IsNullOrEmpty(contactName.StringValue))
                        {
                            contactName.State = FieldValidStates.error;
                            contactName.ErrorCode = ValidErrorCodes.valid_error;
                            contactName.ErrorDesription = "необходимо указать имя контакт";
                        }
                    }
                }
            }

            // The state is cast from its long value through int. An empty reason is an error only
            // for ClientFailure or CompanyFailure.
            if (reasons.State == FieldValidStates.ok && state.State == FieldValidStates.ok)
            {
                RequestWorkingState stt = (RequestWorkingState)(int)state.LongValue.Value;
                if (string.IsNullOrEmpty(reasons.StringValue))
                {
                    if (stt == RequestWorkingState.ClientFailure || stt == RequestWorkingState.CompanyFailure)
                    {
                        reasons.State = FieldValidStates.error;
                        reasons.ErrorCode = ValidErrorCodes.valid_error; 
                        reasons.ErrorDesription = "статус отказа не задан";
                    }
                }
            }

            // Checked only when the config requires a source. The value is trimmed first, so a
            // source of only spaces counts as empty.
            if (source.State == FieldValidStates.ok && 
                RequestsConfig.Instance.RequestSourceIsRequared &&
                string.IsNullOrEmpty(source.StringValue.Trim()))
            {
                source.State = FieldValidStates.error;
                source.ErrorCode = ValidErrorCodes.valid_error;
                source.ErrorDesription = "необходимо указать источник заявки";
            }

            // Uses the same base-type filter as Execute. A parsed id with no matching deal type is
            // reported here rather than as the "not found" exception in Execute.
            if (requestType.State == FieldValidStates.ok && 
                Config.DealTypesBuffer.Values
                .Where(x => x.DealTypeBaseType ==  BaseObjectTypes.None || x.DealTypeBaseType == BaseObjectTypes.Request)
                .Count(x => x.ItemID == requestType.LongValue) == 0)
            {
                requestType.State = FieldValidStates.error;
                requestType.ErrorCode = ValidErrorCodes.valid_error;
                requestType.ErrorDesription = "для продолжения операции необходимо указать корректный тип услуги";
            }
        }
        #endregion
    }
}
