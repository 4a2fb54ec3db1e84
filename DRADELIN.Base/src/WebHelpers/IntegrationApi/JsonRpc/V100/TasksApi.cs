/*
 * Serves JSON-RPC calls about business tasks for the calling user. It counts the tasks a user
 * could take, keeps their ids in the profile's task group, and builds tooltip views of those
 * tasks. It also lets the user claim tasks as executor, drops ids from the group's new-items list,
 * and validates and saves a task. Every public instance method first rejects a request whose
 * CurrentUser is null. SetUserAsExecutorForTask ends by calling GetPotentialUserTasksCount, and
 * SaveTask calls Validate before it reads any field, while the two static lists register operation
 * codes by name.
 */
using OBBELOR.Libs;
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Common.Utils.Json;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    public class TasksApi
    {
                
                /// <summary>
                /// Builds the potential-task filter from the user's id and the profile's role ids,
                /// then runs only a count query. The task list is loaded only when the stored
                /// group's Count differs from that count, so the group is checked by size alone.
                /// </summary>
                public JsonRpc.V100.Dto.Params.Notifications.NotificationGroupCountDto GetPotentialUserTasksCount(SimpleInputDto parameters)
                {
                
                if (parameters.CurrentUser == null)
                    throw new UnauthorizedAccessException("пользователь не авторизован");
                
                    var curUserProfile = DRADELIN.Base.Users.Dto.UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
                    
                    var tasksFactory = new DRADELIN.Base.BusinessTasks.BusinessTaskItemsFactory();
                    var filter = tasksFactory.GetFilterForPotentialUserTasks(parameters.CurrentUser.ID, curUserProfile.RoleIds);
                    var count = tasksFactory.GetCountByFilter(filter);
                    
                    
                    // For example, if the group holds 3 ids and the filter now counts 5, all 5
                    // tasks are loaded and their ids replace the group's objects; if both are 5,
                    // nothing is reloaded.
                    if (curUserProfile.UserAviableTasksGroup.Count != count)
                    {
                        var tasks = tasksFactory.GetByFilter(filter);
                        
                        curUserProfile.UserAviableTasksGroup.SetNewObjects(tasks.Select(x => x.Id).ToList());
                    }
                    
                    return curUserProfile.UserAviableTasksGroup;
                    
                }
        
                /// <summary>
                /// Uses the same potential-task filter, but passes PageSize cast to int as a third
                /// argument, then maps each task to a ToolTip view DTO for the user's profile.
                /// </summary>
                public List<DRADELIN.Base.Modules.DtoFactory.Classes.BaseObjectViewDto> GetPotentialUserTasksToolTips(Dto.Params.Notifications.GetNotificationsObjectsInputParams parameters)
                {
                if (parameters.CurrentUser == null)
                    throw new UnauthorizedAccessException("пользователь не авторизован");
                
                    var curUserProfile = DRADELIN.Base.Users.Dto.UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
                    
                    var tasksFactory = new DRADELIN.Base.BusinessTasks.BusinessTaskItemsFactory();
                    var filter = tasksFactory.GetFilterForPotentialUserTasks(parameters.CurrentUser.ID, curUserProfile.RoleIds, (int)parameters.PageSize);
                    var tasksList = tasksFactory.GetByFilter(filter);
                    
                    var factoryDto = new DRADELIN.Base.Modules.DtoFactory.BusinessTasks.BusinessTaskDtoFactory();
                    
                    // The empty string and null are passed as they stand, and the result keeps the
                    // order the filter query returned.
                    return tasksList.Select(x => factoryDto.GetDtoObject(DRADELIN.Base.Modules.DtoFactory.Classes.DtoObjectViewType.ToolTip, "", null, x, curUserProfile)).ToList();
                    
                }
        
                /// <summary>
                /// Claims the listed tasks for the current user and returns the recomputed group
                /// from GetPotentialUserTasksCount.
                /// </summary>
                public JsonRpc.V100.Dto.Params.Notifications.NotificationGroupCountDto SetUserAsExecutorForTask(SimpleIdsInputDto parameters)
                {
                
                if (parameters.CurrentUser == null)
                    throw new UnauthorizedAccessException("пользователь не авторизован");
                
                
                    var curUserProfile = DRADELIN.Base.Users.Dto.UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
                    
                    var tasksFactory = new DRADELIN.Base.BusinessTasks.BusinessTaskItemsFactory();
                    
                    var potentialFilter = tasksFactory.GetFilterForPotentialUserTasks(parameters.CurrentUser.ID, curUserProfile.RoleIds);
                    // The potential set is read once before the loop and outside any transaction,
                    // so every id is checked against the same snapshot.
                    var potentialTaskIds = new HashSet<long>(tasksFactory.GetByFilter(potentialFilter).Select(x => x.Id));
                    
                    foreach (var id in parameters.LongParamIds)
                    {
                        // Each id gets its own InTransaction call, and an exception thrown for one
                        // id ends the loop at that id.
                        DRADELIN.Base.Common.Transactions.TransactionHelper.InTransaction(t =>
                        {
                           var task = tasksFactory.GetById(id, t);
                           
                           // The executor check runs before the access check, so a task already
                           // held by someone reports its executor even if it is outside the user's
                           // potential set.
                           if (task.ExecutorCode > 0)
                               throw new Exception("испольнителем задачи: " + id + "уже является пользователь " + task.ExecutorName);
                           
                           if (!potentialTaskIds.Contains(id))
                               throw new UnauthorizedAccessException("задача " + id + " недоступна пользователю");
                           
                           task.Executor = parameters.CurrentUser;
                           
                           // The change is saved through the same transaction t that loaded the
                           // task.
                           tasksFactory.ModifyOrAddTaskWithLinkedObject(task, t);
                        });
                    }
                    
                    
                    return GetPotentialUserTasksCount(new SimpleInputDto() { CurrentUser = parameters.CurrentUser });
                    
                }
        
                /// <summary>
                /// Removes the given ids from the group's NewItems and returns the group itself,
                /// without querying tasks again.
                /// </summary>
                public JsonRpc.V100.Dto.Params.Notifications.NotificationGroupCountDto RemovePotentialUserTasksFromNewCount(SimpleIdsInputDto parameters)
                {
                
                if (parameters.CurrentUser == null)
                    throw new UnauthorizedAccessException("пользователь не авторизован");
                
                
                    var curUserProfile = DRADELIN.Base.Users.Dto.UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
                    
                    foreach (var id in parameters.LongParamIds)
                    {
                        // A null NewItems is replaced with an empty list, so the removal below can
                        // run. When LongParamIds is empty the loop never runs, and a null list
                        // stays null.
                        if (curUserProfile.UserAviableTasksGroup.NewItems == null) 
                            curUserProfile.UserAviableTasksGroup.NewItems = new List<long>();
                        
                        // NewCount changes only when an id was actually removed. For example, with
                        // NewItems [4, 7, 9] and ids [7, 8], 7 is removed and NewCount becomes 2,
                        // while 8 is absent and changes nothing.
                        if (curUserProfile.UserAviableTasksGroup.NewItems.Remove(id))
                            curUserProfile.UserAviableTasksGroup.NewCount = curUserProfile.UserAviableTasksGroup.NewItems.Count();
                        
                    }
                    
                    return curUserProfile.UserAviableTasksGroup;
                    
                }
    
      public BaseObjectDto SaveTask(JsonRpc.V100.Dto.Params.ValidateObjectInputParams parameters)
      {
          if (parameters.CurrentUser == null)
              throw new UnauthorizedAccessException("пользователь не авторизован");
          
          // OperationCode is overwritten, so Validate always dispatches to the SaveTask processor,
          // whatever code the caller sent.
          parameters.OperationCode = "Tasks.SaveTask";
          var validateResult = Validate(parameters);
          if (!validateResult.TotalOk)
              throw new Exception("Объект не прошёл валидацию");

          // Validation results are read by control name, such as tbName or ddlTaskTypeCode, so
          // these keys must match what the SaveTask processor produces.
          var dto = new SaveTaskContainerInputParams()
          {
            TaskName = validateResult.Results["tbName"].StringValue,
            TaskTypeCode = validateResult.Results["ddlTaskTypeCode"].StringValue,
            TaskTypeName = validateResult.Results["ddlTaskTypeName"].StringValue
          };

          dto.TaskStatus = (DRADELIN.Base.BusinessTasks.BusinessTaskStatuses)validateResult.Results["TaskStatus"].IntValue.Value;
          dto.ExecutorType = (DRADELIN.Base.BusinessTasks.ExecutorTypes)validateResult.Results["ddlExecutorType"].IntValue.Value;
          dto.PrimaryObject = JsonExtension.Deserialize<BaseObjectDto>(validateResult.Results["PrimaryObject"].StringValue, Config.JsonDateFormatSettings);
          dto.CommonDescription = validateResult.Results["tbTaskDescription"].StringValue;
          // Dates at or before DateTime2.MinSystemDate count as not set and become null. Both
          // dates follow this rule.
          dto.AvaliabilityDateTime = validateResult.Results["dateStart"].DateTimeValue > DateTime2.MinSystemDate ? validateResult.Results["dateStart"].DateTimeValue : null;
          dto.ExpectedСompletionDateTime = validateResult.Results["dateExpectedFinish"].DateTimeValue > DateTime2.MinSystemDate ? validateResult.Results["dateExpectedFinish"].DateTimeValue : null;
          dto.ExistStartDeadline = validateResult.Results["ExistStartDeadline"].BoolValue.Value;
          dto.TargetRoles = validateResult.Results["ctrlDictsRoles"].LstStringValue;
          dto.TargetUserCodes = validateResult.Results["lstUsers"].LstLongValue;
          dto.TargetBranchCodes = validateResult.Results["ddlFilials"].LstLongValue;
          

          // SpecifyKind only relabels the value as UTC and keeps the clock time unchanged; a date
          // of 10:00 stays 10:00.
          if (dto.AvaliabilityDateTime != null)
            dto.AvaliabilityDateTime = DateTime.SpecifyKind(dto.AvaliabilityDateTime.Value, DateTimeKind.Utc);

          if (dto.ExpectedСompletionDateTime != null)
            dto.ExpectedСompletionDateTime = DateTime.SpecifyKind(dto.ExpectedСompletionDateTime.Value, DateTimeKind.Utc);

          // A new or existing task is chosen by parameters.ObjectId. Only four identity fields of
          // the result are copied into the returned DTO.
          var result = DRADELIN.Base.BusinessTasks.Processor.SaveTask.Execute(parameters.ObjectId, parameters.CurrentUser, dto);

          return new BaseObjectDto()
          {
            BaseObjectId = result.BaseObjectId,
            BaseObjectType = result.BaseObjectType,
            BaseObjectName = result.BaseObjectName,
            BaseObjectDate = result.BaseObjectDate
          };
      }

      /// <summary>
      /// Runs after the user and Vals checks. For the one supported code, it creates a SaveTask
      /// processor and returns its ValidationSummary.
      /// </summary>
      public DRADELIN.Validator.Validation.ValidationSummary Validate(JsonRpc.V100.Dto.Params.ValidateObjectInputParams parameters)
      {
          if (parameters.CurrentUser == null)
              throw new UnauthorizedAccessException("пользователь не авторизован");

          if (parameters.Vals == null)
              throw new ArgumentNullException("Vals", "Входные значения полей не заданы");

          // Only operation codes listed here can be validated; any other code throws.
          switch (parameters.OperationCode)
          {
            case "Tasks.SaveTask":
                // A fresh processor instance is made on every call, and it receives both the
                // operation code and the raw field values.
                return new DRADELIN.Base.BusinessTasks.Processor.SaveTask().Validate(parameters.OperationCode, parameters.Vals);

              default:
                  throw new NotImplementedException("Не найдена реализация для проверки: " + parameters.OperationCode);
          }
      }

      /// <summary>
      /// Registers each validated operation as a tuple of two code strings, equal here, and the
      /// processor type. Its single entry matches the only case Validate handles.
      /// </summary>
      public static List<Tuple<string, string, Type>> GetValidationProcessors()
      {
          return new List<Tuple<string, string, Type>>()
          {
            Tuple.Create<string,string,Type>("Tasks.SaveTask","Tasks.SaveTask",typeof(DRADELIN.Base.BusinessTasks.Processor.SaveTask))
          };
      }
      
        /// <summary>
        /// Lists the operation codes of the four notification-style methods above, none of which
        /// has an entry in GetValidationProcessors.
        /// </summary>
        public static List<string> GetVoidValidationProcessors()
        {
            return new List<string>()
            {
                "Tasks.GetPotentialUserTasksCount",
                "Tasks.GetPotentialUserTasksToolTips",
                "Tasks.RemovePotentialUserTasksFromNewCount",
                "Tasks.SetUserAsExecutorForTask",
            };
        }
    }
}
