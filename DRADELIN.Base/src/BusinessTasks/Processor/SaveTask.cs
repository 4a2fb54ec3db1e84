/*
 * Validates and saves a business task entered through a form. GetFormFields declares each input
 * field with its type and its per-field checks. ComplexValidation then applies the cross-field
 * rule that depends on the chosen executor type. Execute copies the parsed parameters onto a new
 * or existing task and writes it inside one transactional callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortalor.Aquilon2.Core;
using static Tortalor.Aquilon2.Core.Dictionaries;
using DRADELIN.Base.BusinessTasks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Dictionaries;
using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Validator.Validation;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Validation;

namespace DRADELIN.Base.BusinessTasks.Processor
{
    public class SaveTask : ValidationProcessor
    {
        /// <summary>
        /// Field codes must match the keys that ComplexValidation reads from its dictionary, such
        /// as "ddlExecutorType", "ctrlDictsRoles" and "lstUsers". The two enum fields are checked
        /// with DtoUtils.ValidateEnum against BusinessTaskStatuses and ExecutorTypes.
        /// </summary>
        public override List<FieldValidResult> GetFormFields(string functionName)
        {
            // Among the array fields, ddlFilials is the only one not marked IsRequired = false.
            // ctrlDictsRoles and lstUsers start out optional and are made required later by
            // ComplexValidation.
            return new List<FieldValidResult>
            {
                new FieldValidResult
                {
                    FieldCode = "tbName",
                    FieldTitle = "Название",
                    FieldType = FieldType.String,
                    ValidationValueType = ValidationValueType.None
                },
                new FieldValidResult
                {
                    FieldCode = "ddlTaskTypeCode",
                    FieldTitle = "Тип задачи",
                    FieldType = FieldType.String
                },
                new FieldValidResult
                {
                    FieldCode = "ddlTaskTypeName",
                    FieldTitle = "Название типа задачи",
                    FieldType = FieldType.String,
                    ValidationValueType =  ValidationValueType.None
                },
                new FieldValidResult
                {
                    FieldCode = "TaskStatus",
                    FieldTitle = "Статус задачи",
                    FieldType = FieldType.Integer,
                    ValidationValueType = ValidationValueType.Int,
                    Validator = DtoUtils.ValidateEnum<BusinessTaskStatuses>
                },
                new FieldValidResult
                {
                    FieldCode = "tbTaskDescription",
                    FieldTitle = "Описание задачи",
                    FieldType = FieldType.String
                },
                new FieldValidResult
                {
                    FieldCode = "dateStart",
                    FieldTitle = "Дата начала задачи",
                    FieldType = FieldType.Datetime,
                    IsRequired = false
                },
                new FieldValidResult
                {
                    FieldCode = "dateExpectedFinish",
                    FieldTitle = "Ожидаемая дата завершения задачи",
                    FieldType = FieldType.Datetime,
                    IsRequired = false
                },
                new FieldValidResult
                {
                    FieldCode = "PrimaryObject",
                    FieldTitle = "Связана с объектом",
                    FieldType = FieldType.String,
                    IsRequired = false
                },
                new FieldValidResult
                {
                    FieldCode = "ExistStartDeadline",
                    FieldTitle = "Начать не позднее",
                    FieldType = FieldType.Boolean
                },
                new FieldValidResult
                {
                    FieldCode = "ddlExecutorType",
                    FieldTitle = "Тип исполнителя",
                    FieldType = FieldType.Integer,
                    ValidationValueType =  ValidationValueType.Int,
                    Validator = DtoUtils.ValidateEnum<ExecutorTypes>
                },
                new FieldValidResult
                {
                    FieldCode = "ctrlDictsRoles",
                    FieldTitle = "Роли исполнителей",
                    FieldType = FieldType.String,
                    IsArray = true,
                    IsRequired = false
                },
                new FieldValidResult
                {
                    FieldCode = "lstUsers",
                    FieldTitle = "Коды пользователей",
                    FieldType = FieldType.Integer,
                    ValidationValueType =  ValidationValueType.Long,
                    IsArray = true,
                    IsRequired = false
                },
                new FieldValidResult
                {
                    FieldCode = "ddlFilials",
                    FieldTitle = "Коды филиалов",
                    FieldType = FieldType.Integer,
                    ValidationValueType = ValidationValueType.Long,
                    IsArray = true
                }
            };
        }

        public override void ComplexValidation(string functionName, Dictionary<string, FieldValidResult> fields)
        {
            // The dictionary indexer throws KeyNotFoundException if the field code is absent, so
            // the keys here depend on GetFormFields.
            var executorType = fields["ddlExecutorType"];
            // The rule runs only when the executor type has parsed and passed its enum check.
            // Otherwise that field already carries its own error.
            if (executorType.State == FieldValidStates.Ok)
            {
                var val = (ExecutorTypes)executorType.IntValue.Value;
                if (val == ExecutorTypes.WithRole)
                {
                    FieldValidResult controlDictsRoles = fields["ctrlDictsRoles"];
                    // Roles become required for the WithRole type, although GetFormFields declared
                    // them optional.
                    controlDictsRoles.IsRequired = true;
                    // For example, executor type WithRole with no roles selected fails this field
                    // with NotFilled and a message asking for the roles of possible executors.
                    if (controlDictsRoles.LstStringValue.Count() == 0)
                    {
                        controlDictsRoles.State = FieldValidStates.Fail;
                        controlDictsRoles.ErrorCode = ValidErrorCodes.NotFilled;
                        controlDictsRoles.ErrorDesription = "Необходимо задать роли возможных исполнителей";
                    }
                }
                else
                {
                    FieldValidResult lstUsers = fields["lstUsers"];
                    lstUsers.IsRequired = true;
                    // Users become required for every other type, but an empty list fails only
                    // when the type is not Any. Specific with no users fails, while Any with no
                    // users passes.
                    if (lstUsers.LstLongValue.Count == 0 && val != ExecutorTypes.Any)
                    {
                        lstUsers.State = FieldValidStates.Fail;
                        lstUsers.ErrorCode = ValidErrorCodes.NotFilled;
                        lstUsers.ErrorDesription = "Необходимо задать возможных исполнителей задачи";
                    }
                }
            }
        }

        /// <summary>
        /// A taskId below zero makes the factory create a new task; otherwise the existing task is
        /// loaded through the transaction t. All parameters are copied onto it and it is saved with
        /// ModifyOrAddTaskWithLinkedObject. The caller's transaction, which may be null, is handed
        /// to TransactionHelper.InTransaction. The saved task is returned.
        /// </summary>
        public static BusinessTask Execute(Int64 taskId, User currentUser, SaveTaskContainerInputParams parms, System.Data.IDbTransaction transaction = null)
        {
            var result = (BusinessTask)null;
            TransactionHelper.InTransaction(t =>
            {
                var tf = new BusinessTaskItemsFactory();
                if (taskId < 0)
                {
                    result = tf.Create();
                }
                else
                {
                    result = tf.GetById(taskId, t);
                }

                result.TaskName = parms.TaskName;
                result.TaskTypeCode = parms.TaskTypeCode;
                result.TaskTypeName = parms.TaskTypeName;
                result.PrimaryObject = parms.PrimaryObject;
                result.CommonDescription = parms.CommonDescription;
                // The task-type dictionary depends on the type of the linked primary object. If
                // there is no object, or no dictionary exists for its type, the dictionary for
                // BaseObjectTypes.None is used.
                var dictType = Dictionaries.Config.GetTaskDictOnTheObjectCode(parms.PrimaryObject?.BaseObjectType ?? BaseObjectTypes.None);
                if (dictType == null)
                    dictType = Dictionaries.Config.GetTaskDictOnTheObjectCode(BaseObjectTypes.None);
                // PrimaryDictValue is the StaticValue of the dictionary item whose Code equals the
                // chosen task type code, or null when no item matches.
                result.PrimaryDictValue = dictType.Items.FirstOrDefault(i => i.Code == parms.TaskTypeCode)?.StaticValue;
                result.Author = currentUser;
                // Both dates must have DateTimeKind.Utc. A Local or Unspecified value throws
                // before the task is saved.
                if (parms.AvaliabilityDateTime != null && parms.AvaliabilityDateTime.Value.Kind != System.DateTimeKind.Utc) throw new Exception("дата должна быть в UTC");
                if (parms.ExpectedСompletionDateTime != null && parms.ExpectedСompletionDateTime.Value.Kind != System.DateTimeKind.Utc) throw new Exception("дата должна быть в UTC");
                result.AvaliabilityDateTime = parms.AvaliabilityDateTime;
                result.ExpectedСompletionDateTime = parms.ExpectedСompletionDateTime;
                // The secondary object and its dictionary value are always cleared on save.
                result.SecondaryObject = null;
                result.SecondaryDictValue = null;
                result.ExistStartDeadline = parms.ExistStartDeadline;
                // Roles and user codes are mutually exclusive. The list the chosen executor type
                // does not use is replaced with an empty one, so changing the type drops the old
                // targets.
                if (parms.ExecutorType == ExecutorTypes.WithRole)
                {
                    result.TargetRoles = parms.TargetRoles;
                    result.TargetUserCodes = new List<Int64>();
                }
                else
                {
                    result.TargetRoles = new List<String>();
                    result.TargetUserCodes = parms.TargetUserCodes;
                }
                result.TargetBranchCodes = parms.TargetBranchCodes;
                result.Status = parms.TaskStatus;

                // A new task whose only target user is its author, where the author is also the
                // current user, is assigned to that user at once. For example, AuthorCode 42,
                // current user 42 and TargetUserCodes [42] set Executor to the current user.
                if (result.Status == BusinessTaskStatuses.New && result.TargetUserCodes.Count == 1 && result.TargetUserCodes[0] == result.AuthorCode && result.AuthorCode == currentUser.ID)
                    result.Executor = currentUser;
                tf.ModifyOrAddTaskWithLinkedObject(result, t);
            }, transaction);

            return result;
        }
    }
}
