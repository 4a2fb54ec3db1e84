/*
 * Exposes the request API endpoints. Each of the first three endpoints follows the same path:
 * check the current user, set OperationCode, run Validate (which picks a processor by that code),
 * read typed values out of the validation results, build a reminder time, and pass everything
 * positionally to a processor's Execute. Update differs: it validates, then loads the request,
 * applies the sent sales steps and saves it inside one TransactionHelper transaction. Validate and
 * GetValidationProcessors must name the same four operation codes, because the switch does the
 * routing and the list names the same processors.
 */
namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    using System;
    using System.Collections.Generic;

    using DRADELIN.Base.Common.Transactions;
    using DRADELIN.Base.Modules.DtoFactory.Classes.JsonCollection;
    using DRADELIN.Base.Modules.DtoFactory.Requests;
    using DRADELIN.Base.Requests;
    using DRADELIN.Base.Users.Dto;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
    using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Requests;
    using DRADELIN.Validator.Validation;

    /// <summary>
    /// API заявок
    /// </summary>
    public class RequestsApi
    {
        /// <summary>
        /// Добавление заявки
        /// </summary>
        /// <param name="parameters">Входные данные</param>
        public BaseObjectDto AddRequest(ValidateObjectInputParams parameters)
        {
            #region Входные проверки
            // The user check runs before OperationCode is set and before validation. AddRequest
            // has no ObjectId check here, unlike UpdateRequest and UpdateAdditionalData.
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }
            #endregion

            // валидация
            parameters.OperationCode = "Requests.AddRequest";
            // The code set just above routes Validate to the AddRequest processor. Vals is not
            // checked in this method, so a null Vals makes Validate throw.
            ValidationSummary vr = this.Validate(parameters);

            // A failed validation stops the method before any profile lookup or Execute call. The
            // ValidationSummary itself is not passed to the caller; only this message is thrown.
            if (!vr.TotalOk)
            {
                throw new Exception("Объект не прошёл валидацию");
            }

            // The profile is loaded here only so its NotificationManager can be handed to Execute.
            UserProfileDto userProfile = DRADELIN.Base.Users.Dto.UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            // Every key read with .Value must be present and non-null in the validation results,
            // or InvalidOperationException is thrown; the AddRequest validator is expected to
            // always fill them.
            bool callFromWin = vr.Results["callFromWin"].BoolValue.Value;
            // The client id and client name are read separately and passed to Execute as a pair;
            // the id is required, the name may be null.
            var infoClient_Client = vr.Results["infoClient_Client"].LongValue.Value;
            var infoClient_ClientName = vr.Results["infoClient_ClientName"].StringValue;
            // The stored number is cast straight to RequestWorkingState. A C# enum cast does not
            // check that the number matches a defined member.
            var ddlWorkingState = (RequestWorkingState)vr.Results["ddlWorkingState"].LongValue.Value;
            // The source is read as a string, while request type and branch arrive as numeric ids.
            var ddlSource = vr.Results["ddlSource"].StringValue;
            var ddlRequestType = vr.Results["ddlRequestType"].LongValue.Value;
            var ddlFilials = vr.Results["ddlFilials"].LongValue.Value;
            var ddlCanceledText = vr.Results["ddlCanceledText"].StringValue;
            var txtComment = vr.Results["txtComment"].StringValue;
            var txtSourceDetail = vr.Results["txtSourceDetail"].StringValue;
            // chbNotClient is required like the other flags; only the contact client fields below
            // have fallbacks.
            var chbNotClient = vr.Results["chbNotClient"].BoolValue.Value;
            // A missing contact client id is passed on as -1 and a missing contact name as an
            // empty string, so these two fields are optional.
            var infoContact_Client = vr.Results["infoContact_Client"].LongValue.HasValue ? vr.Results["infoContact_Client"].LongValue.Value : -1;
            var infoContact_ClientName = vr.Results["infoContact_ClientName"].StringValue ?? string.Empty;
            // DeserializeValue turns each stored value into the typed collection named in its
            // generic argument. The phone and contact-person lists, step groups and change map go
            // to Execute unchanged.
            var ctrlPhones_ResultPhones = vr.Results["ctrlPhones_ResultPhones"].DeserializeValue<List<PhoneDto>>();
            var ctrlPhones_ContactPersons = vr.Results["ctrlPhones_ContactPersons"].DeserializeValue<List<ContactPersonDto>>();
            var stepsPanel_Groups = vr.Results["stepsPanel_Groups"].DeserializeValue<List<LANBEREX.Fields.FieldGroupDTO>>();
            var changes = vr.Results["Changes"].DeserializeValue<Dictionary<string, DRADELIN.Base.MergeUtils.MergeItemDto>>();
            // The open date is required, so a missing OpeneDateTime throws here even though the
            // reminder dates below may be absent.
            var updParams_OpeneDateTime = vr.Results["OpeneDateTime"].DateTimeValue.Value;
            var ctrlRemindersPanel_Checked = vr.Results["ctrlRemindersPanel_Checked"].BoolValue.Value;
            var ctrlRemindersPanel_IsExactTime = vr.Results["ctrlRemindersPanel_IsExactTime"].BoolValue.Value;
            // The reminder dates stay nullable here; .Value is taken only on the branch that uses
            // them.
            var ctrlRemindersPanel_dtExact = vr.Results["ctrlRemindersPanel_dtExact"].DateTimeValue;
            // The reminder date is used only when reminders are on and exact time is off; in every
            // other case it can be null.
            var ctrlRemindersPanel_dateRemind = vr.Results["ctrlRemindersPanel_dateRemind"].DateTimeValue;
            var ctrlRemindersPanel_ddlTimeRemind = vr.Results["ctrlRemindersPanel_ddlTimeRemind"].StringValue;
            // User ids are read as a list of longs and role ids as a list of strings. Both are
            // passed to Execute as they are, with no null check here.
            var ctrlRemindersPanel_userIds = vr.Results["ctrlRemindersPanel_UsersIds"].LstLongValue;
            var ctrlRemindersPanel_roleIds = vr.Results["ctrlRemindersPanel_RolesIds"].LstStringValue;

            // актуализация времени
            DateTime ts = OBBELOR.Libs.DateTime2.MinSystemDate;
            // With reminders off, ts stays at MinSystemDate and that value is still sent to
            // Execute as the reminder time.
            if (ctrlRemindersPanel_Checked)
            {
                if (ctrlRemindersPanel_IsExactTime)
                {
                    // The exact date and time is taken whole. If the exact flag is on but no exact
                    // date was sent, .Value throws.
                    ts = ctrlRemindersPanel_dtExact.Value;
                }
                else
                {
                    // Only the Hours and Minutes parts of the interval are applied to the midnight
                    // of the chosen date; Days and Seconds are ignored. Example: a date with a
                    // 09:30 interval gives that date at 09:30.
                    TimeSpan timeSpan = Reminder.GetReminderTime(ctrlRemindersPanel_ddlTimeRemind);
                    // An interval of zero hours and zero minutes leaves ts at MinSystemDate, so
                    // midnight cannot be chosen through this option.
                    if (0 < timeSpan.Hours || 0 < timeSpan.Minutes)
                    {
                        // .Date drops the time of day before the interval is added. For example, a
                        // dateRemind of 14:20 on some day with a 10:15 interval gives 10:15 on
                        // that day, not 00:35 on the next.
                        ts = ctrlRemindersPanel_dateRemind.Value.Date;
                        ts = ts.AddHours(timeSpan.Hours);
                        ts = ts.AddMinutes(timeSpan.Minutes);
                    }
                }
            }

            // The object id is passed through unchanged; AddRequest does not check that it is
            // positive, unlike the update methods.
            Base.Requests.Request item = Base.Requests.Processor.AddRequest.Execute(callFromWin,
                parameters.ObjectId,
                parameters.CurrentUser,
                userProfile.NotificationManager,
                infoClient_Client,
                infoClient_ClientName,
                ddlWorkingState,
                ddlSource,
                ddlRequestType,
                ddlFilials,
                ddlCanceledText,
                txtComment,
                txtSourceDetail,
                chbNotClient,
                infoContact_Client,
                infoContact_ClientName,
                ctrlPhones_ResultPhones,
                ctrlPhones_ContactPersons,
                stepsPanel_Groups,
                changes,
                updParams_OpeneDateTime,
                ctrlRemindersPanel_Checked,
                ts,
                ctrlRemindersPanel_userIds,
                ctrlRemindersPanel_roleIds);

            // Only the identifying fields of the created request are returned to the caller.
            return new BaseObjectDto { BaseObjectId = item.BaseObjectId, BaseObjectType = item.BaseObjectType, BaseObjectName = item.BaseObjectName, BaseObjectDate = item.BaseObjectDate };
        }

        /// <summary>
        /// Изменение данных этапов заявки
        /// </summary>
        /// <param name="parameters">Входные данные</param>
        public VoidRequestParams UpdateRequest(ValidateObjectInputParams parameters)
        {
            #region Входные проверки
            // Same authorization guard as in AddRequest, again placed ahead of the id check.
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            // An update needs an existing request id, so zero or negative ids are rejected before
            // validation runs.
            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код заявки должен быть > 0", null);
            }
            #endregion

            // валидация
            parameters.OperationCode = "Requests.UpdateRequest";
            // This code routes Validate to the UpdateRequest processor, whose results must hold
            // every key read below.
            ValidationSummary vr = this.Validate(parameters);

            if (!vr.TotalOk)
            {
                throw new Exception("Объект не прошёл валидацию");
            }

            // As in AddRequest, the profile supplies only its NotificationManager to Execute.
            UserProfileDto userProfile = DRADELIN.Base.Users.Dto.UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);

            var callFromWin = vr.Results["callFromWin"].BoolValue.Value;
            var ddlRequestType = vr.Results["ddlRequestType"].LongValue.Value;
            var infoClient_Client = vr.Results["infoClient_Client"].LongValue.Value;
            var infoClient_ClientName = vr.Results["infoClient_ClientName"].StringValue;
            // Unlike AddRequest, UpdateRequest also reads partner states, the contacts phones,
            // promo code, users and client location, so its validator must provide these keys too.
            var infoPartnerState = vr.Results["infoPartnerState"].DeserializeValue<List<PartnerRequestState>>();
            // The working state gets the same unchecked enum cast as in AddRequest.
            var ddlWorkingState = (RequestWorkingState)vr.Results["ddlWorkingState"].LongValue.Value;
            var ddlSource = vr.Results["ddlSource"].StringValue;
            var ddlFilials = vr.Results["ddlFilials"].LongValue.Value;
            var ddlCanceledText = vr.Results["ddlCanceledText"].StringValue;
            var txtComment = vr.Results["txtComment"].StringValue;
            var txtSourceDetail = vr.Results["txtSourceDetail"].StringValue;
            var chbNotClient = vr.Results["chbNotClient"].BoolValue.Value;
            // Same fallback as in AddRequest: a missing contact client id is sent as -1.
            var infoContact_Client = vr.Results["infoContact_Client"].LongValue.HasValue ? vr.Results["infoContact_Client"].LongValue.Value : -1;
            var infoContact_ClientName = vr.Results["infoContact_ClientName"].StringValue ?? string.Empty;
            // Two separate phone/contact pairs are read, contactsPhones_* and ctrlPhones_*, and
            // both are passed to Execute as distinct arguments.
            var contactsPhones_ResultPhones = vr.Results["contactsPhones_ResultPhones"].DeserializeValue<List<PhoneDto>>();
            var contactsPhones_ContactPersons = vr.Results["contactsPhones_ContactPersons"].DeserializeValue<List<ContactPersonDto>>();
            var ctrlPhones_ResultPhones = vr.Results["ctrlPhones_ResultPhones"].DeserializeValue<List<PhoneDto>>();
            var ctrlPhones_ContactPersons = vr.Results["ctrlPhones_ContactPersons"].DeserializeValue<List<ContactPersonDto>>();
            var stepsPanel_Groups = vr.Results["stepsPanel_Groups"].DeserializeValue<List<LANBEREX.Fields.FieldGroupDTO>>();
            var changes = vr.Results["Changes"].DeserializeValue<Dictionary<string, DRADELIN.Base.MergeUtils.MergeItemDto>>();
            var updParams_OpeneDateTime = vr.Results["OpeneDateTime"].DateTimeValue.Value;
            // The promo code is a plain string and may be null.
            var ctrlPromoCode = vr.Results["ctrlPromoCode"].StringValue;
            var ddlUsers = vr.Results["ddlUsers"].LstLongValue;
            // The client location is deserialized into a LocationInfo object rather than read as a
            // scalar.
            var ctrlLocationOfClient = vr.Results["ctrlLocationOfClient"].DeserializeValue<DRADELIN.Base.Classes.LocationInfo>();
            // The reminder flags are required booleans; only the reminder dates stay nullable.
            var ctrlRemindersPanel_Checked = vr.Results["ctrlRemindersPanel_Checked"].BoolValue.Value;
            var ctrlRemindersPanel_IsExactTime = vr.Results["ctrlRemindersPanel_IsExactTime"].BoolValue.Value;
            var ctrlRemindersPanel_dtExact = vr.Results["ctrlRemindersPanel_dtExact"].DateTimeValue;
            var ctrlRemindersPanel_dateRemind = vr.Results["ctrlRemindersPanel_dateRemind"].DateTimeValue;
            var ctrlRemindersPanel_ddlTimeRemind = vr.Results["ctrlRemindersPanel_ddlTimeRemind"].StringValue;
            var ctrlRemindersPanel_userIds = vr.Results["ctrlRemindersPanel_UsersIds"].LstLongValue;
            var ctrlRemindersPanel_roleIds = vr.Results["ctrlRemindersPanel_RolesIds"].LstStringValue;

            // актуализация времени
            DateTime ts = OBBELOR.Libs.DateTime2.MinSystemDate;
            // The reminder-time rules match AddRequest exactly. ts stays at MinSystemDate unless a
            // positive hour or minute part is found.
            if (ctrlRemindersPanel_Checked)
            {
                if (ctrlRemindersPanel_IsExactTime)
                {
                    ts = ctrlRemindersPanel_dtExact.Value;
                }
                else
                {
                    // The reminder time string is turned into an interval by
                    // Reminder.GetReminderTime; only its Hours and Minutes are used below.
                    TimeSpan timeSpan = Reminder.GetReminderTime(ctrlRemindersPanel_ddlTimeRemind);
                    // Only the Hours and Minutes parts count; an interval of whole days or under a
                    // minute leaves the reminder time unset.
                    if (0 < timeSpan.Hours || 0 < timeSpan.Minutes)
                    {
                        // As in AddRequest, the date part of dateRemind is kept and the interval
                        // is added from midnight; a null date throws here.
                        ts = ctrlRemindersPanel_dateRemind.Value.Date;
                        ts = ts.AddHours(timeSpan.Hours);
                        ts = ts.AddMinutes(timeSpan.Minutes);
                    }
                }
            }
            
            // Arguments are positional and their order differs from AddRequest: request type comes
            // before partner states and working state. Any change must follow the Execute
            // signature exactly.
            DRADELIN.Base.Requests.Processor.UpdateRequest.Execute(callFromWin,
                parameters.ObjectId,
                parameters.CurrentUser,
                userProfile.NotificationManager,
                infoClient_Client,
                infoClient_ClientName,
                ddlRequestType,
                infoPartnerState,
                ddlWorkingState,
                ddlSource,
                ddlFilials,
                ddlCanceledText,
                txtComment,
                txtSourceDetail,
                chbNotClient,
                infoContact_Client,
                infoContact_ClientName,
                contactsPhones_ResultPhones,
                contactsPhones_ContactPersons,
                ctrlPhones_ResultPhones,
                ctrlPhones_ContactPersons,
                stepsPanel_Groups,
                changes,
                updParams_OpeneDateTime,
                ctrlPromoCode,
                ddlUsers,
                ctrlLocationOfClient,
                ctrlRemindersPanel_Checked,
                ts,
                ctrlRemindersPanel_userIds,
                ctrlRemindersPanel_roleIds);

            // The update produces no data for the caller, only an empty VoidRequestParams.
            return new VoidRequestParams();
        }

        /// <summary>
        /// Обновление заявки
        /// </summary>
        /// <param name="parameters">Входные данные</param>
        public VoidRequestParams UpdateAdditionalData(ValidateObjectInputParams parameters)
        {
            #region Входные проверки
            // Same authorization guard as the other endpoints.
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            // The additional data belongs to an existing request, so a positive id is required.
            if (parameters.ObjectId <= 0)
            {
                throw new InteractionApiException(ErrorCodes.ValidationError, "код заявки должен быть > 0", null);
            }
            #endregion

            // валидация
            parameters.OperationCode = "Requests.UpdateAdditionalData";
            // The code routes Validate to the UpdateAdditionalData processor.
            ValidationSummary validation = this.Validate(parameters);

            // Nothing is read from the results unless validation passed.
            if (!validation.TotalOk)
            {
                throw new Exception("Объект не прошёл валидацию");
            }

            // Both values are plain strings and may be null if the validator leaves them empty.
            var friendlySessionId = validation.Results["infoSessionId"].StringValue;
            // Only these two string results are used; any other validated values are ignored.
            var clientInOficeVariant = validation.Results["ddlClientInOficeVariants"].StringValue;

            // Unlike Update, this call is not wrapped in TransactionHelper here; Execute gets the
            // id, the user and the two strings.
            DRADELIN.Base.Requests.Processor.UpdateAdditionalData.Execute(parameters.ObjectId,
                parameters.CurrentUser,
                friendlySessionId,
                clientInOficeVariant);

            return new VoidRequestParams();
        }

        /// <summary>
        /// Изменение данных этапов заявки
        /// </summary>
        /// <param name="parameters">Входные данные</param>
        public VoidRequestParams Update(UpdateRequestInputDto parameters)
        {
            #region Входные проверки
            // Update checks the user, Vals and Steps before validation, so missing input fails
            // before any database work.
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            // This check repeats the one in Validate, with a message that names the expected
            // parameter.
            if (parameters.Vals == null)
            {
                throw new Exception("Входные значения полей не заданы, ожидаются в параметре Vals");
            }

            // Steps is not part of Vals, so the validator never sees it; this null check is what
            // guards its use in the transaction.
            if (parameters.Steps == null)
            {
                throw new Exception("Объект этапов заявки не задан, ожидается в поле Steps");
            }
            #endregion

            // валидация
            parameters.OperationCode = "Requests.Update";
            // The code routes to RequestsValidatonProcessor. Only TotalOk is used afterwards; the
            // results are not read.
            var v = this.Validate(parameters);
            if (!v.TotalOk)
            {
                throw new Exception("Валидация объект неуспешна");
            }

            // All loading and saving below shares transaction t.
            TransactionHelper.InTransaction(t =>
            {
                // One factory instance both loads and saves the request, so the same transaction
                // flows through both calls.
                var factory = new RequestItemsFactory();

                // The request is loaded, modified and saved in one transaction, so a partial step
                // update is never stored.
                Base.Requests.Request item = factory.GetById(parameters.ObjectId, t);
                // The current sales steps are read inside the transaction before any change is
                // made to them.
                var salesSteps = item.GetSalesSteps(t);
                // Steps are applied in list order; a later entry for the same step overwrites an
                // earlier one.
                parameters.Steps.ForEach(x => salesSteps.SetStepsCurrentState(x));
                // The changed steps are written back onto the request object; nothing is stored
                // until Modify.
                item.SetSalesSteps(salesSteps);
                // UpdateBigData runs before Modify so the stored data reflects the new sales
                // steps.
                item.UpdateBigData(t);
                // Modify saves the request within t, so the step change and the big-data update
                // are committed together.
                factory.Modify(item, t);
            });
            return new VoidRequestParams();
        }

        /// <summary>
        /// Валидация входных параметров
        /// </summary>
        /// <param name="parameters">Параметры валидации</param>
        /// <returns>Результат проверки входных параметров</returns>
        /// <exception cref="UnauthorizedAccessException">Пользователь не авторизован</exception>
        public ValidationSummary Validate(ValidateObjectInputParams parameters)
        {
            // Validate repeats the entry checks, so it is also guarded when called directly.
            if (parameters.CurrentUser == null)
            {
                throw new UnauthorizedAccessException("пользователь не авторизован");
            }

            // Validate needs field values for every code, so a null Vals is rejected before the
            // code is checked.
            if (parameters.Vals == null)
            {
                throw new Exception("Параметр Vals не задан или равен NULL");
            }

            // The switch decides which processor validates the input; the codes here must match
            // GetValidationProcessors.
            switch (parameters.OperationCode)
            {
                // Each case creates a new processor and passes it the operation code with the raw
                // Vals.
                case "Requests.AddRequest":
                    return new DRADELIN.Base.Requests.Processor.AddRequest().Validate(parameters.OperationCode, parameters.Vals);

                case "Requests.UpdateRequest":
                    return new DRADELIN.Base.Requests.Processor.UpdateRequest().Validate(parameters.OperationCode, parameters.Vals);

                // Requests.Update is the only code validated by RequestsValidatonProcessor rather
                // than a processor from the Requests.Processor namespace.
                case "Requests.Update":
                    return new RequestsValidatonProcessor().Validate(parameters.OperationCode, parameters.Vals);

                case "Requests.UpdateAdditionalData":
                    return new DRADELIN.Base.Requests.Processor.UpdateAdditionalData().Validate(parameters.OperationCode, parameters.Vals);
            }

            // Any code not listed above, including an empty or null one, ends here.
            throw new NotImplementedException("Не найдена реализация для проверки: " + parameters.OperationCode);
        }

        /// <summary>
        /// Возвращает ссылки на обработчики-валидаторы
        /// </summary>
        /// <returns>Ссылки на обработчики-валидаторы</returns>
        public static List<Tuple<string, string, Type>> GetValidationProcessors()
        {
            // Each tuple holds the operation code twice, then the processor type. The four entries
            // must stay in step with the cases in Validate.
            return new List<Tuple<string, string, Type>>()
            {
                Tuple.Create("Requests.AddRequest", "Requests.AddRequest", typeof(DRADELIN.Base.Requests.Processor.AddRequest)),
                Tuple.Create("Requests.UpdateRequest", "Requests.UpdateRequest", typeof(DRADELIN.Base.Requests.Processor.UpdateRequest)),
                Tuple.Create("Requests.Update", "Requests.Update", typeof(RequestsValidatonProcessor)),
                Tuple.Create("Requests.UpdateAdditionalData", "Requests.UpdateAdditionalData", typeof(DRADELIN.Base.Requests.Processor.UpdateAdditionalData))
            };
        }
    }
}
