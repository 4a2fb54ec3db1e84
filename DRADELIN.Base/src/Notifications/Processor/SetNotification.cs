/*
 * Validates and applies a request to create or edit a notification. GetFormFields declares the
 * form fields along with their value types and per-field validators, and ComplexValidation then
 * adds cross-field rules: roles or users become required depending on the executor type, and a
 * client becomes required for certain event types. Execute, inside a single transaction, loads the
 * existing notification when an id is given, loads the linked base object and the optional client,
 * and passes everything to the profile's NotificationManager. SetNotificationContainer carries the
 * values filled in on the client side.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Validator.Validation;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.BusinessTasks;
using DRADELIN.Base.Clients;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Modules.DtoFactory;

namespace DRADELIN.Base.Notifications.Processor
{
    /// <summary>
    /// Declares the fields this form expects and the cross-field rules that apply to them.
    /// </summary>
    public class SetNotification : DRADELIN.Base.Validation.ValidationProcessor
    {
        /// <summary>
        /// A notificationId of 0 or less means a new notification, so null is passed on. A positive
        /// id must exist, otherwise an exception naming that id is thrown before any update takes
        /// place.
        /// </summary>
        public static void Execute(Tortalor.Aquilon2.Core.User user, Users.Dto.UserProfileDto profile, long notificationId, SetNotificationContainer parms, System.Data.IDbTransaction transaction = null)
        {
            DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction(delegate (System.Data.IDbTransaction t)
            {
                //Идентификация для редактирования
                Notification notification = null;
                if (notificationId > 0)
                {
                    // The lookup uses the transaction t opened by InTransaction, so it sees work
                    // done earlier in the same transaction.
                    notification = new NotificationsFactory().GetById(notificationId, t);
                    if (notification == null)
                    {
                        throw new Exception(String.Format("Ошибка получения объекта напоминание ID:{0}", notificationId));
                    }
                }

                //Объект, что связан с напоминанием
                IBaseObject linkedObject = new BaseObjectsFactory().GetById(parms.BaseObjectType, parms.BaseObjectId, t);

                //Клиент, что связан с напоминанием
                ClientInfo linkedClient = parms.ClientId > 0 ? new ClientItemsFactory().GetById(parms.ClientId, t) : null;

                //Для работы алгоритмов выставлений напоминаний необходимо обновить события, что отвечают за оповещение менеджеров
                profile.NotificationManager.UpdateEventNotification(
                    notification,
                    linkedObject,
                    linkedClient,

                    parms.Comment,

                    parms.UserCodes,
                    parms.FilialIds,
                    parms.RoleIds,

                    parms.Date,
                    parms.EventType,

                    transaction: t);
            }, transaction);
        }

        /// <summary>
        /// functionName is not used, so every function gets the same list. The FieldCode values are
        /// the dictionary keys that ComplexValidation looks up.
        /// </summary>
        public override System.Collections.Generic.List<DRADELIN.Validator.Validation.FieldValidResult> GetFormFields(string functionName)
        {
            return new List<FieldValidResult>()
            {
                new FieldValidResult()
                {
                    FieldCode = "txtComment",
                    FieldTitle = "Комментарий",
                    FieldType = FieldType.Field,
                    ValidationValueType = ValidationValueType.WithoutCast,
                },
                new FieldValidResult()
                {
                    FieldCode = "dateNotification",
                    FieldTitle = "Время напоминания",
                    FieldType = FieldType.Unknown,
                    ValidationValueType = ValidationValueType.DateTime,
                },
                new FieldValidResult()
                {
                    FieldCode = "BaseObjectId",
                    FieldTitle = "Код базового объекта",
                    FieldType = FieldType.DbField,
                    ValidationValueType = ValidationValueType.Long,
                },
                new FieldValidResult()
                {
                    FieldCode = "BaseObjectType",
                    FieldTitle = "Тип базового объекта",
                    FieldType = FieldType.DbField,
                    ValidationValueType = ValidationValueType.Int,
                    Validator = delegate (Object objectValue)
                        {
                            // The raw value passes only if DtoUtils.ValidateEnum accepts it as a
                            // BaseObjectTypes value.
                            return DtoUtils.ValidateEnum<BaseObjectTypes>(objectValue);
                        },
                },
                new FieldValidResult()
                {
                    FieldCode = "ddlExecutorType",
                    FieldTitle = "Цель напоминания",
                    FieldType = FieldType.DbField,
                    ValidationValueType = ValidationValueType.Int,
                    Validator = DtoUtils.ValidateEnum<ExecutorTypes>,
                },
                new FieldValidResult()
                {
                    FieldCode = "ctrlDictsRoles",
                    FieldTitle = "Пользовательские роли",
                    IsArray = true,
                    FieldType = FieldType.Field,
                    ValidationValueType = ValidationValueType.WithoutCast,
                    IsRequired = false,
                },
                new FieldValidResult()
                {
                    FieldCode = "ddlNotificationType",
                    FieldTitle = "Тип события",
                    FieldType = FieldType.DbField,
                    ValidationValueType = ValidationValueType.Int,
                    Validator = delegate (Object objectValue)
                        {
                            return DtoUtils.ValidateEnum<NotificationEventTypes>(objectValue);
                        },
                },

                new FieldValidResult()
                {
                    FieldCode = "ctrlClientInfoPanel",
                    FieldTitle = "Клиент",
                    FieldType = FieldType.DbField,
                    ValidationValueType = ValidationValueType.Long,
                    IsRequired = false,
                },

                new FieldValidResult()
                {
                    FieldCode = "lstUsers",
                    FieldTitle = "Пользователи",
                    IsArray = true,
                    FieldType = FieldType.DbField,
                    ValidationValueType = ValidationValueType.Long,
                    IsRequired = false,
                },

                new FieldValidResult()
                {
                    FieldCode = "ddlFilials",
                    FieldTitle = "Филиал",
                    IsArray = true,
                    FieldType = FieldType.DbField,
                    ValidationValueType = ValidationValueType.Long,
                    IsRequired = false,
                },
            };
        }

        /// <summary>
        /// The dictionary indexer throws if any of the looked-up field codes is missing, so the
        /// keys must match those declared in GetFormFields.
        /// </summary>
        public override void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields)
        {
            var execType = fields["ddlExecutorType"];
            // Cross-field rules run only when the executor type has itself passed validation.
            if (execType.State == FieldValidStates.VALID)
            {
                // A value of 1 adds no requirement, 2 requires roles, and any other value requires
                // users; executor type 3, for example, makes lstUsers required.
                switch (execType.IntValue.Value)
                {
                    case 1:
                        break;

                    case 2://Выставление напоминания по ролям
                        var roles = fields["ctrlDictsRoles"];
                        // The field is flagged as required and, when its list is empty, marked
                        // NOT_VALID with EmptyIn and a message telling the user to fill it in.
                        roles.IsRequired = true;

                        if (roles.LstStringValue.Count == 0)
                        {
                            roles.State = FieldValidStates.NOT_VALID;
                            roles.ErrorCode = ValidErrorCodes.EmptyIn;
                            roles.ErrorDesription = "необходимо заполнить поле";
                        }
                        break;

                    default://Выставление напоминания пользователю, значет обязательные поля - Пользователи
                        var user = fields["lstUsers"];
                        user.IsRequired = true;

                        if (user.LstLongValue.Count == 0)
                        {
                            user.State = FieldValidStates.NOT_VALID;
                            user.ErrorCode = ValidErrorCodes.EmptyIn;
                            user.ErrorDesription = "необходимо заполнить поле";
                        }
                        break;
                }
            }

            //По типу события выставляем обязательность клиента
            var notificationType = fields["ddlNotificationType"];
            if (notificationType.State == FieldValidStates.VALID)
            {
                var type = (NotificationEventTypes)notificationType.IntValue.Value;

                // ClientRecall and FeedBack only get the client field flagged as required; its
                // state is not changed here.
                if (type == NotificationEventTypes.ClientRecall ||
                    type == NotificationEventTypes.FeedBack)
                    fields["ctrlClientInfoPanel"].IsRequired = true;
            }
        }
    }

    //Класс параметров, что заполняются на клиенте
    public class SetNotificationContainer
    {
        public string Comment;
        /// <summary>
        /// Passed as-is to UpdateEventNotification as the notification time.
        /// </summary>
        public DateTime Date;

        /// <summary>
        /// Together with BaseObjectType, this identifies the object that Execute loads as the
        /// linked object.
        /// </summary>
        public long BaseObjectId;
        public BaseObjectTypes BaseObjectType;

        public ExecutorTypes ExecutorType;

        public List<string> RoleIds;//Используются при выставлении напоминания пользователям по ролям
        public List<long> UserCodes;//Используются при выставлении напоминания пользователям
        public NotificationEventTypes EventType;
        /// <summary>
        /// 0 or less leaves the notification without a linked client.
        /// </summary>
        public long ClientId;
        public List<long> FilialIds;
    }
}
