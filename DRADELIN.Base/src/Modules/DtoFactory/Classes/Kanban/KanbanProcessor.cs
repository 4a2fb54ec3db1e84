/*
 * Serves one kanban board of tasks, both to load it and to run a card's button commands. Loading
 * takes the column template from GetViewTemplateById, reads the filter values, queries the tasks
 * the user executes or may execute, builds one card per task and lets InitKanbanDataForObject
 * choose each card's column and buttons. A command loads one task inside a transaction, changes
 * its executor when the command calls for it, saves, and rebuilds the card through the same
 * InitKanbanDataForObject, so the card matches what a full reload would show. The board code
 * string must match exactly in every dispatcher. No state is kept between calls; each call creates
 * its own factories and template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.BusinessTasks;
using DRADELIN.Base.BusinessTasks.View;
using DRADELIN.Base.Common;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Common.MyTasks;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Common.Utils;
using DRADELIN.Base.Modules.DtoFactory.BusinessTasks;

namespace DRADELIN.Base.Modules.DtoFactory.Classes.Kanban
{
    /// <summary>
    /// Builds kanban boards for tasks and runs card commands; only the
    /// "Kanban.Tasks.GroupByStateAndTime" board is handled, any other code throws.
    /// </summary>
    public class KanbanProcessor
    {
        /// <summary>
        /// Dispatches on an exact, case-sensitive match of the board code, so an unknown board
        /// fails before any task is loaded.
        /// </summary>
        public virtual BaseObjectViewDto ExecuteCommand(string kanbanViewId, string commandCode, long objectId, User currentUser, Users.Dto.UserProfileDto userProfile)
        {
            if (kanbanViewId == "Kanban.Tasks.GroupByStateAndTime")
            {

                // The argument order changes here: user and profile come first, then the command
                // and the object id.
                return ExecuteCommand_TasksGroupByStateAndTime(currentUser, userProfile, commandCode, objectId);

            }
           // Any other code, null included, ends here, since null never equals the board string.
           throw new Exception("обработчик для канбан-доски с кодом " + kanbanViewId + " не найден");
        }

        /// <summary>
        /// Loads the task, applies the command and returns the refreshed card, all inside one
        /// transaction so a failed save leaves nothing half-applied.
        /// </summary>
        public BaseObjectViewDto ExecuteCommand_TasksGroupByStateAndTime(User currentUser, Users.Dto.UserProfileDto userProfile, string commandCode, long objectId)
        {
            // Assigned inside the transaction callback and read after InTransaction returns; the
            // callback sets it only after any needed save has succeeded.
            BaseObjectViewDto result = null;
            DtoObjectViewType viewType = DtoObjectViewType.KanbanCard;
            TransactionHelper.InTransaction(transaction =>
            {
                // Loaded with the same transaction that the later Update uses, so the check and
                // the write run in one unit.
                var bussinessTask = (new BusinessTaskItemsFactory()).GetById(objectId, transaction);
                if (bussinessTask == null)
                {
                    // A null result means no task has this id; nothing has been changed yet at
                    // this point.
                    throw new Exception("не удалось загрузить задачу с кодом: " + objectId);
                }
                // Set only by commands that change the task, so "taskStart" and "taskPause" return
                // the card without writing anything.
                bool bChanges = false;
                switch(commandCode)
                {
                    case "setAsExecutor":
                        {
                            // A task can be claimed only while it has no executor; a positive
                            // ExecutorCode means someone already holds it.
                            if (bussinessTask.ExecutorCode > 0)
                            {
                                // The claim is refused on ExecutorCode alone, whatever the task's
                                // status. A code of zero or below counts as unassigned.
                                throw new Exception("испольнителем задачи: " + objectId + "уже является пользователь " + bussinessTask.ExecutorName);
                            };

                            // Only the executor is replaced here; the status is left as it is.
                            bussinessTask.Executor = currentUser;
                            bChanges = true;
                            break;
                        }
                    case "refuseTask":
                        {
                            // Only the current executor may refuse, and only while the task is
                            // still New.
                            if (bussinessTask.ExecutorCode == currentUser.ID)
                            {
                                // Even the executor cannot refuse once the task has left New, for
                                // example after it has been started.
                                if (bussinessTask.Status != BusinessTaskStatuses.New) {
                                    throw new Exception("отказаться от задачи можно только в статусе Новая. задача:" + objectId + ", статус: " + bussinessTask.Status);
                                }
                                else
                                {
                                    // Clearing the executor returns the task to the pool. If
                                    // ExecutorCode then reads as zero or below, the rebuilt card
                                    // goes to UserPotentialTasks.
                                    bussinessTask.Executor = null;
                                    bChanges = true;
                                }
                            }
                            else
                            {
                                // A task with no executor also ends here, unless currentUser.ID
                                // happens to equal that code.
                                throw new Exception("отказаться от задачи может только исполнитель. задача:" + objectId + ", исполнитель: " + bussinessTask.ExecutorName);
                            }

                            break;
                        }
                    // These commands are accepted but change nothing here; the card is simply
                    // rebuilt.
                    case "taskStart":
                    case "taskPause":
                        {
                            break;
                        }
                    default:
                        {
                            // A null command also lands here, because a string switch matches null
                            // against no case.
                            throw new Exception("команда не поддерживается: " + commandCode );
                        }
                }
                if (bChanges)
                {
                    // A false result from Update is turned into an exception, so the callback
                    // fails instead of returning a card for an unsaved change.
                    if (!bussinessTask.Update(transaction, null))
                    {
                        throw new Exception("не удалось сохранить изменения в задаче с кодом: " + objectId);
                    }
                }
                var factory = new BusinessTaskDtoFactory();
                // The card gets its column and buttons from the same rules the board uses, so
                // after a command it lands where a full reload would put it.
                result = factory.GetDtoObject(viewType, "", null, bussinessTask, userProfile);
                // If the factory returns a DTO that is not a kanban card, it is returned without a
                // column or buttons.
                IKanbanDto dtoKanban = result as IKanbanDto;
                if (dtoKanban != null)
                {
                    InitKanbanDataForObject("Kanban.Tasks.GroupByStateAndTime", bussinessTask, dtoKanban, currentUser);
                }


                // This return leaves only the lambda; the method's result is returned after
                // InTransaction.
                return;
            }, null);
            return result;
        }
        public virtual KanbanViewDto GetObjects(string kanbanViewId, Dictionary<string, string> filterItems, User currentUser, Users.Dto.UserProfileDto userProfile)
        {
            // Roles are read before the board code is checked, so a null userProfile fails even
            // for an unknown board.
            List<string> roles = userProfile.RoleIds;
            if (kanbanViewId == "Kanban.Tasks.GroupByStateAndTime")
            {
                // filterItems is passed through as is and may be null; the builder then uses no
                // text filter and no overdue filter.
                return GetKanbanTasksGroupByStateAndTime(currentUser, userProfile, roles, filterItems);
              
            }
            throw new Exception("обработчик для канбан-доски с кодом " + kanbanViewId + " не найден");
        }
        /// <summary>
        /// Column order here is the board's display order, and column codes must match those set in
        /// InitKanbanDataForObject or loading the board throws.
        /// </summary>
        public virtual KanbanViewDto GetViewTemplateById(string kanbanViewId)
        {
            KanbanViewDto result = null;
            if (kanbanViewId == "Kanban.Tasks.GroupByStateAndTime")
            {

                // A new template is built on every call, so the columns filled by one load are
                // never shared with another.
                result = new KanbanViewDto() {
                    Title = "Группировка по статусу и дате",
                    KanbanViewCode = "Kanban.Tasks.GroupByStateAndTime",
                    Columns = new List<KanbanColumnDto>(),


                }; ;
                // Codes are matched exactly by FirstOrDefault when cards are placed, and also in
                // SetColumnData; the titles are for display only.
                result.Columns.Add(new KanbanColumnDto() { Title = "Задачи для меня", Code = "UserPotentialTasks" });
                result.Columns.Add(new KanbanColumnDto() { Title = "Новый задачи", Code = "UserNewTasks" });

                result.Columns.Add(new KanbanColumnDto() { Title = "Просрочено завершение", Code = "UserOverdueTasks" });

                result.Columns.Add(new KanbanColumnDto() { Title = "Завершить сегодня", Code = "UserTodayTasks" });

                result.Columns.Add(new KanbanColumnDto() { Title = "Завершить завтра", Code = "UserTomorrowTasks" });

                result.Columns.Add(new KanbanColumnDto() { Title = "Завершить позже", Code = "UserAfterTomorrowTasks" });


            } else
                throw new Exception("обработчик для канбан-доски с кодом " + kanbanViewId + " не найден");


            return result;
        }
        /// <summary>
        /// Fetches tasks where the user is executor or potential executor, newest first, and places
        /// each card in its column.
        /// </summary>
        protected KanbanViewDto GetKanbanTasksGroupByStateAndTime(User currentUser, Users.Dto.UserProfileDto userProfile, List<string> userRoles, Dictionary<string, string> filterItems)
        {
            // Starts from an empty template; every column is filled only by the loop below.
            KanbanViewDto result = GetViewTemplateById("Kanban.Tasks.GroupByStateAndTime");
            var dao = new BusinessTaskItemsFactory();
            // An empty string means no text filter when txtSmartFilter is absent.
            string filter = "";
            List<BusinessTaskOverdueStatus?> overdue = null;
            List<long> rawData = null;
            if (filterItems != null)
            {
                // Keys other than the two handled below are ignored.
                foreach(string key in filterItems.Keys)
                {
                    switch (key)
                    {
                        case "txtSmartFilter":
                            {
                                filter = filterItems[key];
                                break;
                            }
                        case "ddlOverdue":
                            {
                                // The overdue filter is applied only if at least one value is
                                // positive; all zero or non-positive values leave it unset,
                                // meaning no overdue filtering.
                                rawData = DtoUtils.RestoreLongCollection(filterItems[key]);
                                // A null from RestoreLongCollection leaves overdue null, so no
                                // overdue filtering is applied.
                                if (rawData != null)
                                {
                                    // Once one value is positive, every value is added. For
                                    // example, [0] adds nothing, while [0, 2] adds both 0 and 2.
                                    if (rawData.Count(x => x > 0) > 0){
                                        overdue = new List<BusinessTaskOverdueStatus?>();
                                        foreach(long d in rawData)
                                        {
                                            // A cast from long to an enum does not check the
                                            // value, so a number with no named member is passed on
                                            // unchanged.
                                            overdue.Add((BusinessTaskOverdueStatus)d);
                                        }
                                    }
                                }



                                break;
                            }
                    }
                }
            }

            // Sorts by CreationDateTimeDt, newest first. It limits results to the Executor and
            // PotentialExecutor states for this user's ID and roles, with the text and overdue
            // filters passed in their positions.
            var bFilter = dao.GetItemsFilter(null, "CreationDateTimeDt", System.Data.SqlClient.SortOrder.Descending, 
                null, null, null, null,null ,
                new List<BusinessTaskSmartStates> { BusinessTaskSmartStates.Executor, 
                    BusinessTaskSmartStates.PotentialExecutor }, null, currentUser.ID,  userRoles, filter, null, overdue,
                null, null, null, null, null, true, false, null, null);
            var results = dao.GetByFilter(bFilter, null);
            var factory = new BusinessTaskDtoFactory();
            DtoObjectViewType viewType = DtoObjectViewType.KanbanCard;
            foreach (var task in results)
            {
                // Same factory call as in ExecuteCommand, so a card from a command and a card from
                // a board load are built alike.
                var baseDto = factory.GetDtoObject(viewType, "", null, task, userProfile);
                IKanbanDto dtoKanban = baseDto as IKanbanDto;
                if (dtoKanban != null)
                {
                    InitKanbanDataForObject("Kanban.Tasks.GroupByStateAndTime", task, dtoKanban, currentUser);
                    // Cards that match no rule keep an empty column code and are left off the
                    // board, though they still count toward TotalCount.
                    if (!string.IsNullOrEmpty(dtoKanban.KanbanColumnCode))
                    {
                     
                        // The column code set by InitKanbanDataForObject must exist in the
                        // template built by GetViewTemplateById.
                        var column = result.Columns.FirstOrDefault(x => x.Code == dtoKanban.KanbanColumnCode);
                        if (column == null)
                        {
                            // One unknown column code makes the whole board load fail instead of
                            // skipping that card.
                            throw new Exception("не найден столбец " + dtoKanban.KanbanColumnCode + " канбан -доски " + result.KanbanViewCode);                        
                        }
                        column.Items.Add(baseDto);
                    }
                }
            }
            // TotalCount is the number of fetched tasks, not the number of cards placed in
            // columns.
            result.TotalCount = results.Count();
            return result;
        }
        /// <summary>
        /// Picks a card's column and buttons by the first matching rule, in this order: unassigned,
        /// new, overdue, due today, tomorrow, later.
        /// </summary>
        protected void InitKanbanDataForObject(string kanbanViewId, IBaseObject obj, IKanbanDto kanban, User currentUser)
        {
            // Only this board has rules; any other code throws, even when the object is a task.
            if (kanbanViewId == "Kanban.Tasks.GroupByStateAndTime")
            {
                // An object that is not a BusinessTask is left untouched, so it gets no column and
                // is not shown.
                var task = obj as BusinessTask;
                if (task != null)
                {
                    // Local calendar date; due dates are converted to local time before comparing,
                    // so the day boundary is local midnight.
                    var now = DateTime.Now.Date;
                    // Checked first, so any unassigned task lands here whatever its status or due
                    // date. A task held by another user matches none of the branches and gets no
                    // column.
                    if (task.ExecutorCode <= 0)
                    {
                        kanban.KanbanColumnCode = "UserPotentialTasks";
                        kanban.KanbanPrimaryCommand = new CommandDto() { Code = "setAsExecutor", Title = "забрать себе" };
                    }
                    else if (task.ExecutorCode == currentUser.ID && task.Status == BusinessTaskStatuses.New)
                    {
                        // Checked before the overdue rule, so a New task that is overdue still
                        // shows here with start and refuse buttons.
                        kanban.KanbanColumnCode = "UserNewTasks";
                        kanban.KanbanPrimaryCommand = new CommandDto() { Code = "taskStart", Title = "старт" };
                        kanban.KanbanSecondaryCommand = new CommandDto() { Code = "refuseTask", Title = "отказаться" };
                    }
                    else if (task.ExecutorCode == currentUser.ID && !string.IsNullOrEmpty(task.DeadlineStatusString))
                    {
                        // A task whose status is neither Paused nor InProgress gets a column here
                        // but no primary button.
                        kanban.KanbanColumnCode = "UserOverdueTasks";
                        if (task.Status == BusinessTaskStatuses.New || task.Status == BusinessTaskStatuses.Paused)
                        {
                            kanban.KanbanPrimaryCommand = new CommandDto() { Code = "taskStart", Title = "старт" };
                        }
                        else if (task.Status == BusinessTaskStatuses.InProgress)
                        {
                            kanban.KanbanPrimaryCommand = new CommandDto() { Code = "taskPause", Title = "пауза" };
                        }
                    }
                    else if (task.ExecutorCode == currentUser.ID && (!task.ExpectedСompletionDateTime.HasValue || task.ExpectedСompletionDateTime.Value.ToLocalTime().Date == now))
                    {
                        // A task with no expected completion date counts as due today. With today
                        // as the 10th: due on the 10th goes here, the 11th goes to tomorrow, the
                        // 12th goes to later, and the 9th without an overdue status matches
                        // nothing.
                        kanban.KanbanColumnCode = "UserTodayTasks";
                        if (task.Status == BusinessTaskStatuses.New || task.Status == BusinessTaskStatuses.Paused)
                        {
                            kanban.KanbanPrimaryCommand = new CommandDto() { Code = "taskStart", Title = "старт" };
                        }
                        else if (task.Status == BusinessTaskStatuses.InProgress)
                        {
                            kanban.KanbanPrimaryCommand = new CommandDto() { Code = "taskPause", Title = "пауза" };
                        }
                    }
                    else if (task.ExecutorCode == currentUser.ID && (task.ExpectedСompletionDateTime.HasValue && task.ExpectedСompletionDateTime.Value.ToLocalTime().Date == now.AddDays(1)))
                    {
                        // Requires a date, because the missing-date case has already been taken by
                        // the today rule.
                        kanban.KanbanColumnCode = "UserTomorrowTasks";
                        if (task.Status == BusinessTaskStatuses.New || task.Status == BusinessTaskStatuses.Paused)
                        {
                            kanban.KanbanPrimaryCommand = new CommandDto() { Code = "taskStart", Title = "старт" };
                        }
                        else if (task.Status == BusinessTaskStatuses.InProgress)
                        {
                            kanban.KanbanPrimaryCommand = new CommandDto() { Code = "taskPause", Title = "пауза" };
                        }
                    }
                    else if (task.ExecutorCode == currentUser.ID && (task.ExpectedСompletionDateTime.HasValue && task.ExpectedСompletionDateTime.Value.ToLocalTime().Date > now.AddDays(1)))
                    {
                        // Any local date after tomorrow goes here, however far ahead it is.
                        kanban.KanbanColumnCode = "UserAfterTomorrowTasks";
                        if (task.Status == BusinessTaskStatuses.New || task.Status == BusinessTaskStatuses.Paused)
                        {
                            kanban.KanbanPrimaryCommand = new CommandDto() { Code = "taskStart", Title = "старт" };
                        }
                        else if (task.Status == BusinessTaskStatuses.InProgress)
                        {
                            kanban.KanbanPrimaryCommand = new CommandDto() { Code = "taskPause", Title = "пауза" };
                        }
                    }
                }
            }
            else
                throw new Exception("обработчик для канбан-доски с кодом " + kanbanViewId + " не найден");
            // The card's fields are set in place; nothing is returned.
            return;

        }
        /// <summary>
        /// Replaces a column's items with only those that are kanban cards, and stamps the column
        /// code onto each of them.
        /// </summary>
        protected void SetColumnData(KanbanViewDto view, string columnCode, List<BaseObjectViewDto> items)
        {
            // Looks up the column by exact code in the given view.
            var column = view.Columns.FirstOrDefault(x => x.Code == columnCode);
            if (column == null)
            {
                // An unknown column code throws before any items are changed.
                throw new Exception("не найден столбец "+columnCode+" канбан -доски " + view.KanbanViewCode);
            }
            // Null items leave the column's current items unchanged; an empty list clears them.
            if (items != null)
            {
                // Items that are not kanban cards are dropped, not placed in the column.
                column.Items = items.Where(x => x is IKanbanDto).ToList();
                // Overwrites any column code that InitKanbanDataForObject may already have set on
                // each card.
                column.Items.ForEach(x => (x as IKanbanDto).KanbanColumnCode = columnCode);
            }

        }
    }
}
