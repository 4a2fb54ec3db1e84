/*
 * Builds kanban board columns for one deal type. The first column is a red "not started" one,
 * followed by one column for each of the deal type's sales steps, in their listed order. Only
 * accounts receivable and requests are handled; any other type, a non-positive id or a null type
 * yields an empty list. Each card is filled from its object, its filial title comes from the
 * shared filials buffer, and its feedback fields come from the object's latest feedback
 * notification via SetDataItemFeedbackForObject. Cards reach a step column by matching step title,
 * so an object whose step title matches no step appears in no step column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBBELOR.Libs.Services.Tasks;
using Tortalor.Aquilon2.Core;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Filials;
using DRADELIN.Base.Notifications;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Users;
using DRADELIN.Base.Utils;
using DRADELIN.Base.UserRoles;

namespace DRADELIN.Base.Kanban
{
    public class KanbanProcessor
    {
        public List<DataColumn> GetKanbanColumns(long dealTypeId, Type typeKanbanObject, List<long> filialIds = null)
        {
            List<DataColumn> columns = new List<DataColumn>();

            // Invalid input returns an empty list instead of throwing, but an unknown deal type id
            // throws below.
            if (dealTypeId <= 0 || typeKanbanObject == null)
            {
                return columns;
            }

            DealType dealType = new DealTypeFactory().GetById(dealTypeId);
            
            if (dealType == null)
            {
                throw new Exception("Не удалось получить группу этапов процесса");
            }

            // These steps decide the number and order of the columns that follow the not-started
            // column.
            List<LANBEREX.Fields.FieldGroup> dealTypeSteps = dealType.SalesSteps.Steps;

            if (typeKanbanObject == typeof(DRADELIN.Base.AccountsReceivable.AccountsReceivable))
            {
                DRADELIN.Base.AccountsReceivable.AccountsReceivableFactory accountsReceivableFactory = new DRADELIN.Base.AccountsReceivable.AccountsReceivableFactory();

                var filter = accountsReceivableFactory.CreateFilter();
                // Raw SQL-like text: only numeric ids are concatenated into it.
                filter.AdditionalFilter = $"DealTypeId = " + dealType.ItemID.ToString();

                if (filialIds != null && filialIds.Count > 0)
                {
                    // For example, filialIds [3,7] appends " AND FilialId in (3,7)"; a null or
                    // empty list means no filial restriction.
                    filter.AdditionalFilter += " AND FilialId in (" + string.Join(",", filialIds) + ")";
                }
                                
                var finalStatuses = new List<long>() { (int)AccountsReceivable.AccountReceivableStates.Finish, (int)AccountsReceivable.AccountReceivableStates.Transferred};

                // The excluded states are joined as their integer enum values.
                filter.AdditionalFilter += " AND AccountReceivableStatus not in (" + string.Join(",", finalStatuses) + ")";

                var allObjects = accountsReceivableFactory.GetByFilter(filter);

                // Not started means the object is not cancelled and either has no current step or
                // sits on the order-0 step still in New state.
                var notStartedObjects = allObjects.Where(x => 
                                            x.State != TaskStates.Cancelled
                                            && (x.CurrentSalesStep == null
                                                || (x.CurrentSalesStep != null && x.CurrentSalesStep.Order == 0 && x.CurrentSalesStep.State == LANBEREX.Fields.FieldGroupStates.New)));

                // Started means the object has a current step that is past order 0 or past New,
                // and a status other than Finish.
                var otherObjects = allObjects.Where(x => x.CurrentSalesStep != null 
                                                            && (x.CurrentSalesStep.Order > 0 || x.CurrentSalesStep.State > LANBEREX.Fields.FieldGroupStates.New)
                                                            && x.Status != AccountsReceivable.AccountReceivableStates.Finish);


                DataColumn notStartedColumn = new DataColumn();
                notStartedColumn.DataItems = new List<DataItem>();

                foreach (var ar in notStartedObjects)
                {
                    DataItem dataItem = new DataItem
                    {
                        Id = ar.Id,
                        Title = "Делопроизводство, ID: " + ar.AccountsReceivableStringNumber,
                        ClientId = ar.AccountClientId,
                        ClientFio = ar.AccountClientFIO,
                        ExecutorFio = ar.ExecutorUserName,
                        Filial = GetFilialName(ar.FilialId),
                        SumTitle = "Текущая сумма",
                        Sum = ar.SumT,
                        InWork = ar.WorkingTimeStringWithoutMinutes,
                        Created = ar.AccountingDate.ToString(Config.DefaultTimeFormat),
                        LastChanged = ar.LastChangedDate.ToString(Config.DefaultTimeFormat),
                        Comment = ar.ResultComment
                    };
                   
                    // Runs once per card, so each card triggers its own notification lookup.
                    SetDataItemFeedbackForObject(ar, dataItem);

                    notStartedColumn.DataItems.Add(dataItem);
                }

                notStartedColumn.Title = "Неначатые дела";
                // The not-started column has a fixed red color, while step columns take the step's
                // color.
                notStartedColumn.Color = "#EF1A2A";
               
                columns.Add(notStartedColumn);

                foreach (var step in dealTypeSteps)
                {
                    DataColumn column = new DataColumn();
                  
                    column.DataItems = new List<DataItem>();

                    // Cards are matched to a step by title, not by identity, so two steps with the
                    // same title both receive the same objects.
                    foreach (var ar in otherObjects.Where(x => x.CurrentSalesStep.Title == step.Title))
                    {
                        DataItem dataItem = new DataItem
                        {
                            Id = ar.Id,
                            Title = "Делопроизводство, ID: " + ar.AccountsReceivableStringNumber,
                            ClientId = ar.AccountClientId,
                            ClientFio = ar.AccountClientFIO,
                            ExecutorFio = ar.ExecutorUserName,
                            Filial = GetFilialName(ar.FilialId),
                            SumTitle = "Текущая сумма",
                            Sum = ar.SumT,
                            InWork = ar.WorkingTimeStringWithoutMinutes,
                            Created = ar.AccountingDate.ToString(Config.DefaultTimeFormat),
                            LastChanged = ar.LastChangedDate.ToString(Config.DefaultTimeFormat),
                            Comment = ar.ResultComment
                        };
                        
                        SetDataItemFeedbackForObject(ar, dataItem);

                        column.DataItems.Add(dataItem);
                    }


                    column.Title = step.Title;
                    // Falls back to green when the step defines no color code.
                    column.Color = !string.IsNullOrEmpty(step.ColorCode) ? step.ColorCode : "#7BC20E";
                    
                    columns.Add(column);
                }

            }

            else if (typeKanbanObject == typeof(Request))
            {
                RequestItemsFactory requestItemsFactory = new RequestItemsFactory();

                Query query = requestItemsFactory.CreateNewFilter();
                query.Condition("dealTypeId", SearchSign.Equal, dealType.ItemID);

                var finalStatuses = new List<long>() { (int)RequestState.Closed };

                // Closed requests are excluded in the query itself; the New and Process filters
                // below then split what remains.
                query.Condition((int)RequestFields.State, SearchSign.NotIn, finalStatuses);

                var allObjects = requestItemsFactory.GetByFilter(query, null);

                var notStartedObjects = allObjects.Where(x => x.State == RequestState.New);

                // Only requests in Process go to step columns; requests in any other non-closed
                // state appear nowhere.
                var otherObjects = allObjects.Where(x => x.State == RequestState.Process);

                DataColumn notStartedColumn = new DataColumn();
                notStartedColumn.DataItems = new List<DataItem>();

                foreach (var request in notStartedObjects)
                {
                    DataItem dataItem = new DataItem
                    {
                        Id = request.ItemID,
                        Title = "Заявка, ID: " + request.BaseObjectId,
                        ClientId = request.ClientId,
                        ClientFio = request.ClientFIO,
                        Filial = GetFilialName(request.FilialId),
                        Sum = request.DealSum,
                        InWork = request.WorkingTimeStringWithoutMinutes,
                        Created = request.CreationDate.ToString(Config.DefaultTimeFormat),
                        LastChanged = request.LastUserUpdatedTime.ToString(Config.DefaultTimeFormat),
                        Comment = request.ManagerComment
                    };

                    // Prefers the last manager and falls back to the original manager when
                    // LastManagerId is 0 or negative; if the user is not found, ExecutorFio stays
                    // unset.
                    var managerId = request.LastManagerId > 0 ? request.LastManagerId : request.ManagerId;
                    var user = UserItemsFactory.Instance.GetUser(managerId);
                    if (user != null)
                    {
                        dataItem.ExecutorFio = user.FIO;
                    }

                    SetDataItemFeedbackForObject(request, dataItem);

                    notStartedColumn.DataItems.Add(dataItem);
                }

                notStartedColumn.Title = "Неначатые дела";
                notStartedColumn.Color = "#EF1A2A";

                columns.Add(notStartedColumn);

                foreach (var step in dealTypeSteps)
                {
                    DataColumn column = new DataColumn();

                    column.DataItems = new List<DataItem>();

                    foreach (var request in otherObjects.Where(x => x.CurrentSalesStep.Title == step.Title))
                    {
                        DataItem dataItem = new DataItem
                        {
                            Id = request.ItemID,
                            Title = "Заявка, ID: " + request.BaseObjectId,
                            ClientId = request.ClientId,
                            ClientFio = request.ClientFIO,
                            Filial = GetFilialName(request.FilialId),
                            Sum = request.DealSum,
                            InWork = request.WorkingTimeStringWithoutMinutes,
                            Created = request.CreationDate.ToString(Config.DefaultTimeFormat),
                            LastChanged = request.LastUserUpdatedTime.ToString(Config.DefaultTimeFormat),
                            Comment = request.ManagerComment
                        };

                        var managerId = request.LastManagerId > 0 ? request.LastManagerId : request.ManagerId;
                        var user = UserItemsFactory.Instance.GetUser(managerId);
                        if (user != null)
                        {
                            dataItem.ExecutorFio = user.FIO;
                        }

                        SetDataItemFeedbackForObject(request, dataItem);

                        column.DataItems.Add(dataItem);
                    }


                    column.Title = step.Title;
                    column.Color = !string.IsNullOrEmpty(step.ColorCode) ? step.ColorCode : "#7BC20E";

                    columns.Add(column);
                }
            }

            return columns;
        }

        /// <summary>
        /// Fills FeedbackClass, FeedbackTime, FeedbackUser and FeedbackComment from the newest
        /// FeedBack notification for the object; null arguments leave the card untouched.
        /// </summary>
        private void SetDataItemFeedbackForObject(IBaseObject baseObject, DataItem dataItem)
        {
            if (baseObject == null || dataItem == null)
            {
                return;
            }

            var notification = ClientSession.Instance.NotificationManager.GetLastNotificationForObject(baseObject, NotificationEventTypes.FeedBack);

            if (notification != null)
            {
                dataItem.FeedbackClass = string.Empty;

                // A missing NotificationTime becomes "now", which can be no later than the UtcNow
                // read in the next check, so such a notification falls into the overdue branch.
                var notifDateTime = notification.NotificationTime ?? DateTime.UtcNow;

                // The notification time is treated as UTC: it is compared with UtcNow and
                // converted to local time only for display.
                dataItem.FeedbackTime = CommonTools.GetSmartYearTimeString(notifDateTime.ToLocalTime());

                // A time in the future is pending and may get a warning; a time now or in the past
                // is overdue and shown in red.
                if (notifDateTime > DateTime.UtcNow)
                {
                    string interval = (DateTime.UtcNow - notifDateTime).GetTimeIntervalString(true, true, true);

                    TimeSpan difference = notifDateTime - DateTime.UtcNow;
                    
                    // Warns only when less than an hour remains. Example: 45 minutes ahead gives
                    // Days 0, Hours 0, Minutes 45, so the class is "color-warning"; 1 h 10 min
                    // ahead gives Hours 1, so there is no class; 30 s ahead gives Minutes 0, so
                    // there is also no class.
                    if (difference.Days == 0 && difference.Hours == 0 && difference.Minutes > 0 && difference.Minutes < 60)
                    {
                        dataItem.FeedbackClass = "color-warning";
                    }

                    if (!string.IsNullOrEmpty(interval))
                    {
                        dataItem.FeedbackTime = $"{dataItem.FeedbackTime} ({interval})";
                    }

                }
                else
                {
                    dataItem.FeedbackTime = CommonTools.GetSmartYearTimeString(notifDateTime.ToLocalTime());

                    string interval = (notifDateTime - DateTime.UtcNow).GetTimeIntervalString(true, true, true);

                    // FeedbackClass was set to empty above, so it ends up as just "color-danger".
                    dataItem.FeedbackClass += "color-danger";

                    if (!string.IsNullOrEmpty(interval))
                    {
                        dataItem.FeedbackTime = $"{dataItem.FeedbackTime} (- {interval})";
                    }
                }

                if (notification.TargetUserCodesList.Count > 0)
                {
                    // Each target user code is looked up with the extra true argument to GetUser.
                    IEnumerable<User> users = notification.TargetUserCodesList.Select(x => UserItemsFactory.Instance.GetUser(x, true));

                    List<string> names = new List<string>();
                    foreach (var user in users)
                    {
                        // Builds "LastName X." from the first letter of FistName, or just the last
                        // name when FistName is empty.
                        string userNameShortPart = !string.IsNullOrEmpty(user.FistName) ? $" {user.FistName.Substring(0, 1)}." : "";

                        string userShortname = user.LastName + userNameShortPart;
                        names.Add(userShortname);
                    }

                    dataItem.FeedbackUser = string.Join(",", names);
                }


                if (notification.TargetCustomRoles.Count > 0)
                {
                   
                    // When custom roles are present, their names replace the user list set above;
                    // role ids that do not resolve are left out.
                    dataItem.FeedbackUser = string.Join(",", notification.TargetCustomRoles.Select(code => UserRolesCacheManager.Instance.GetById(code)?.RoleName).Where(x => x != null));
                }

                dataItem.FeedbackComment = notification.Comment;
            }
            else
            {
                // With no feedback notification the block is hidden, and the other feedback fields
                // keep their defaults.
                dataItem.FeedbackClass = "div-hidden";
            }
       }

        /// <summary>
        /// Returns "" when the filials buffer is null or does not contain the id.
        /// </summary>
        private string GetFilialName(long filialId)
        {
            string filialName = "";
            
            var filialBuffer = DRADELIN.Base.Filials.Config.FilialsBuffer;
            
            if (filialBuffer != null && filialBuffer.ContainsKey(filialId))
            {
                filialName = filialBuffer[filialId].Title;
            }

            return filialName;
        }
    }
}
