/*
 * Serves notification requests of a JSON-RPC integration API for the signed-in user: it counts
 * unfinished notifications per group, lists them paged or for one object, marks them seen or
 * finished, and creates one from validated form fields. Every public method first rejects a
 * request with no current user, then loads that user's profile from UserProfileFactory. The
 * profile's NotificationsGroups hold per-group counters that several methods change and return.
 * GetNotificationsCount refreshes those counters from the unfinished notifications, while
 * RemoveNotificationsFromNewCount and FinishNotifications remove IDs from the same counters.
 * SetNotification runs Validate on the request before building the container it hands to the
 * processor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRADELIN.Base.Common;

using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.BusinessTasks;


using DRADELIN.Base.Notifications.Processor;

using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.GetDtoObjects;
using DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100.Dto.Params.Notifications;
using DRADELIN.Validator.Validation;

namespace DRADELIN.Base.WebHelpers.IntegrationApi.JsonRpc.V100
{
    public class NotificationsApi
    {
        /// <summary>
        /// Finds the profile's counter for one group type and hands it the IDs of the given
        /// notifications. If the profile has no counter of that type, the list is dropped and
        /// nothing changes. If two counters share a type, only the first one found by
        /// FirstOrDefault is updated.
        /// </summary>
        protected void SetNotificationsToGroup(UserProfileDto profile, Notifications.NotificationGroupTypes notificationGroupType, List<Notifications.Notification> notifications)
        {
            var groupCounter = profile.NotificationsGroups.FirstOrDefault(x => x.GroupType == notificationGroupType);
            if (groupCounter == null) return;
            var currentObjects = notifications.Select(x => x.Id).ToList();
            groupCounter.SetNewObjects(currentObjects);
        }

        public List<NotificationGroupCountDto> RemoveNotificationsFromNewCount(SimpleIdsInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");
            var userProfile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
            // Each ID is removed from the new-item list of at most one group, because the inner
            // loop stops at the first group that held it. CurrentObjectsIds is not touched, so
            // only NewCount drops. For example, a group with NewItems [5, 7] and ID 7 ends with
            // NewItems [5] and NewCount 1.
            foreach (var notId in parameters.LongParamIds)
            {
                foreach (var g in userProfile.NotificationsGroups)
                {
                    // A group whose new-item list was never set gets an empty one, so Remove never
                    // sees null and later calls find a list.
                    if (g.NewItems == null)
                        g.NewItems = new List<long>();
                    if (g.NewItems.Remove(notId))
                    {
                        g.NewCount = g.NewItems.Count;
                        break;
                    }
                }
            }
            // The filter is on Count, not NewCount. A group with no new items but open
            // notifications is still returned, and a group with Count zero is left out even if its
            // NewCount is not zero.
            return userProfile.NotificationsGroups.Where(x => x.Count > 0).ToList();
        }

        public List<NotificationGroupCountDto> FinishNotifications(SimpleIdsInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");
            var userProfile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
            foreach (var notId in parameters.LongParamIds)
            {
                // The notification is finished through the profile's manager before any counter
                // changes. If that call throws, no group counter for this ID or any later ID is
                // touched.
                userProfile.NotificationManager.FinishNotification(notId, null);

                // The ID is taken out of the new-item list of every group that holds it, until
                // some group also drops it from CurrentObjectsIds, and the loop stops there. A
                // group that has the ID only in NewItems keeps the search going to the next group.
                foreach (var g in userProfile.NotificationsGroups)
                {
                    if (g.NewItems == null)
                        g.NewItems = new List<long>();
                    if (g.NewItems.Remove(notId))
                        g.NewCount = g.NewItems.Count;
                    if (g.CurrentObjectsIds.Remove(notId))
                    {
                        g.Count = g.CurrentObjectsIds.Count;
                        break;
                    }
                }
            }
            return userProfile.NotificationsGroups.Where(x => x.Count > 0).ToList();
        }

        public TableResultOutputDto GetNotificationsRows(GetNotificationsObjectsInputParams parameters)
        {
            var result = new TableResultOutputDto();
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");
            var userProfile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
            var factory = new Notifications.NotificationsFactory();
            // Null means no type restriction, and it stays null when Types is null or empty. Each
            // requested group type is widened to its event types, which is the reverse of the
            // bucketing in GetNotificationsCount, so the two must be kept in step. For example,
            // Types [FeedBack, Monitoring] gives [ClientRecall, FeedBack, TpsEvent]. A group type
            // with no case adds nothing, so if no requested type matches, the list is empty rather
            // than null.
            List<Notifications.NotificationEventTypes> evTypes = null;
            if (parameters.Types != null && parameters.Types.Count > 0)
            {
                evTypes = new List<Notifications.NotificationEventTypes>();
                foreach (var t in parameters.Types)
                {
                    switch (t)
                    {
                        case Notifications.NotificationGroupTypes.MissedCall:
                            evTypes.Add(Notifications.NotificationEventTypes.MissedCall);
                            break;
                        case Notifications.NotificationGroupTypes.FeedBack:
                            evTypes.Add(Notifications.NotificationEventTypes.ClientRecall);
                            evTypes.Add(Notifications.NotificationEventTypes.FeedBack);
                            break;
                        case Notifications.NotificationGroupTypes.NewItem:
                            evTypes.Add(Notifications.NotificationEventTypes.NewItem);
                            break;
                        case Notifications.NotificationGroupTypes.Monitoring:
                            evTypes.Add(Notifications.NotificationEventTypes.TpsEvent);
                            break;
                        case Notifications.NotificationGroupTypes.OtherEvets:
                            evTypes.Add(Notifications.NotificationEventTypes.Common);
                            evTypes.Add(Notifications.NotificationEventTypes.TaskStarted);
                            evTypes.Add(Notifications.NotificationEventTypes.TaskFinished);
                            evTypes.Add(Notifications.NotificationEventTypes.System);
                            evTypes.Add(Notifications.NotificationEventTypes.ItemChange);
                            evTypes.Add(Notifications.NotificationEventTypes.Unknown);
                            break;
                    }
                }
            }
            // One filter carries the user, roles, filials, paging, text, overdue flag and event
            // types, and the same filter object is passed to both the page query and the count
            // query.
            var filter = factory.BuildFilterForUnfinishedForUser(userProfile.CurrentUserId, userProfile.RoleIds, userProfile.AviableFilialsIds, parameters.PageNumber, parameters.PageSize, parameters.TextFilter, parameters.OnlyOverdue, evTypes);
            // Both queries run inside a single InTransaction call. The result object is filled
            // from inside the lambda and returned after it.
            TransactionHelper.InTransaction(
                t =>
                {
                    var notifications = factory.GetByFilter(filter, null);
                    result.Rows = notifications.Select(x => x.ConvertToTableRowDto()).ToList();
                    result.TotalCount = factory.GetCountByFilter(filter, null);
                }
            );
            return result;
        }

        public GetNotificationsObjectsOutputDto GetNotificationsForObject(GetNotificationsForObjectParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");
            // A zero or negative object ID is rejected before the profile is loaded.
            if (parameters.ObjectId <= 0)
                throw new UnauthorizedAccessException("неверно указан ID объекта");
            var result = new GetNotificationsObjectsOutputDto();
            var userProfile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
            var factory = new Notifications.NotificationsFactory();

            TransactionHelper.InTransaction(
                t =>
                {
                    var notifications = factory.GetUnfinishedForObjectAndSession(null, parameters.ObjectType, parameters.ObjectId, false, null, t);
                    // Only the caller's reminders; future reminders stay in the list.
                    result.Items = notifications.Where(x => x.IsAddressedTo(userProfile.CurrentUserId, userProfile.RoleIds, userProfile.AviableFilialsIds))
                        .Select(x => x.ConvertToDto()).ToList();
                    // TotalCount is the number of items left after the addressee filter, not the
                    // number of all unfinished notifications on the object.
                    result.TotalCount = result.Items.Count;
                }
            );
            return result;
        }


        /// <summary>
        /// Builds the filter and runs the queries the same way as GetNotificationsRows, but
        /// converts each notification with ConvertToDto into Items rather than into table rows. Any
        /// change to the mapping from group type to event types has to be made in both methods.
        /// </summary>
        public GetNotificationsObjectsOutputDto GetNotificationsObjects(GetNotificationsObjectsInputParams parameters)
        {
            var result = new GetNotificationsObjectsOutputDto();
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");
            var userProfile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
            var factory = new Notifications.NotificationsFactory();
            List<Notifications.NotificationEventTypes> evTypes = null;
            if (parameters.Types != null && parameters.Types.Count > 0)
            {
                evTypes = new List<Notifications.NotificationEventTypes>();
                foreach (var t in parameters.Types)
                {
                    switch (t)
                    {
                        case Notifications.NotificationGroupTypes.MissedCall:
                            evTypes.Add(Notifications.NotificationEventTypes.MissedCall);
                            break;
                        case Notifications.NotificationGroupTypes.FeedBack:
                            evTypes.Add(Notifications.NotificationEventTypes.ClientRecall);
                            evTypes.Add(Notifications.NotificationEventTypes.FeedBack);
                            break;
                        case Notifications.NotificationGroupTypes.NewItem:
                            evTypes.Add(Notifications.NotificationEventTypes.NewItem);
                            break;
                        case Notifications.NotificationGroupTypes.Monitoring:
                            evTypes.Add(Notifications.NotificationEventTypes.TpsEvent);
                            break;
                        case Notifications.NotificationGroupTypes.OtherEvets:
                            evTypes.Add(Notifications.NotificationEventTypes.Common);
                            evTypes.Add(Notifications.NotificationEventTypes.TaskStarted);
                            evTypes.Add(Notifications.NotificationEventTypes.TaskFinished);
                            evTypes.Add(Notifications.NotificationEventTypes.System);
                            evTypes.Add(Notifications.NotificationEventTypes.ItemChange);
                            evTypes.Add(Notifications.NotificationEventTypes.Unknown);
                            break;
                    }
                }
            }
            var filter = factory.BuildFilterForUnfinishedForUser(userProfile.CurrentUserId, userProfile.RoleIds, userProfile.AviableFilialsIds, parameters.PageNumber, parameters.PageSize, parameters.TextFilter, parameters.OnlyOverdue, evTypes);
            TransactionHelper.InTransaction(
                t =>
                {
                    var notifications = factory.GetByFilter(filter, null);
                    result.Items = notifications.Select(x => x.ConvertToDto()).ToList();
                    result.TotalCount = factory.GetCountByFilter(filter, null);
                }
            );
            return result;
        }

        public List<NotificationGroupCountDto> GetNotificationsCount(SimpleInputDto parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");
            var userProfile = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
            var factory = new Notifications.NotificationsFactory();
            // Called outside a transaction with -1 for both paging values, an empty text filter,
            // no overdue restriction and no type list. Every notification it returns is sorted
            // into exactly one of the five buckets below.
            var list = factory.GetUnfinishedForUser(userProfile.CurrentUserId, userProfile.RoleIds, userProfile.AviableFilialsIds, -1, -1, "", false, null);
            var missedCalls = new List<Notifications.Notification>();
            var newItems = new List<Notifications.Notification>();
            var feedBacks = new List<Notifications.Notification>();
            var tpsEvenets = new List<Notifications.Notification>();
            var others = new List<Notifications.Notification>();

            foreach (var n in list)
            {
                // A notification goes to the OtherEvets bucket if it has no event type, has one of
                // the event types listed under others, or has an event type not named in this
                // switch.
                if (!n.NotificationEventType.HasValue)
                    others.Add(n);
                else
                {
                    switch (n.NotificationEventType.Value)
                    {
                        case Notifications.NotificationEventTypes.NewItem:
                            newItems.Add(n);
                            break;
                        case Notifications.NotificationEventTypes.MissedCall:
                            missedCalls.Add(n);
                            break;
                        case Notifications.NotificationEventTypes.TpsEvent:
                            tpsEvenets.Add(n);
                            break;

                        case Notifications.NotificationEventTypes.FeedBack:
                        case Notifications.NotificationEventTypes.ClientRecall:
                            feedBacks.Add(n);
                            break;
                        case Notifications.NotificationEventTypes.System:
                        case Notifications.NotificationEventTypes.TaskStarted:
                        case Notifications.NotificationEventTypes.TaskFinished:
                        case Notifications.NotificationEventTypes.ItemChange:
                        case Notifications.NotificationEventTypes.Unknown:
                        case Notifications.NotificationEventTypes.Common:
                            others.Add(n);
                            break;
                        default:
                            others.Add(n);
                            break;
                    }
                }
            }
            // Each bucket is passed to its group counter. A group type the profile lacks is
            // skipped inside SetNotificationsToGroup.
            SetNotificationsToGroup(userProfile, Notifications.NotificationGroupTypes.MissedCall, missedCalls);
            SetNotificationsToGroup(userProfile, Notifications.NotificationGroupTypes.FeedBack, feedBacks);
            SetNotificationsToGroup(userProfile, Notifications.NotificationGroupTypes.NewItem, newItems);
            SetNotificationsToGroup(userProfile, Notifications.NotificationGroupTypes.Monitoring, tpsEvenets);
            SetNotificationsToGroup(userProfile, Notifications.NotificationGroupTypes.OtherEvets, others);
            // Returns only the groups whose Count is above zero after the refresh.
            return userProfile.NotificationsGroups.Where(x => x.Count > 0).ToList();
        }

        public VoidRequestParams SetNotification(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");

            // The operation code is overwritten here, so Validate always dispatches to the
            // SetNotification validator whatever code the caller sent.
            parameters.OperationCode = "Notifications.SetNotification";
            var validation = Validate(parameters);
            // If any field fails, the whole request throws and no container is built.
            if (!validation.TotalOk)
                throw new Exception("Объект не прошёл валидацию");

            // Fields are read by their form control keys. The date, object ID, object type,
            // executor type and event type use .Value on nullable results, so a missing one throws
            // InvalidOperationException. A missing list falls back to an empty list, and a missing
            // client falls back to -1.
            var processor = new SetNotificationContainer
            {
                Comment = validation.Results["txtComment"].StringValue,
                Date = validation.Results["dateNotification"].DateTimeValue.Value,
                BaseObjectId = validation.Results["BaseObjectId"].LongValue.Value,
                BaseObjectType = (Common.BaseObjects.BaseObjectTypes)validation.Results["BaseObjectType"].IntValue.Value,
                ExecutorType = (ExecutorTypes)validation.Results["ddlExecutorType"].IntValue.Value,
                RoleIds = validation.Results["ctrlDictsRoles"].LstStringValue ?? new List<string>(),
                UserCodes = validation.Results["lstUsers"].LstLongValue ?? new List<long>(),
                EventType = (Notifications.NotificationEventTypes)validation.Results["ddlNotificationType"].IntValue.Value,
                ClientId = validation.Results["ctrlClientInfoPanel"].LongValue ?? -1L,
                FilialIds = validation.Results["ddlFilials"].LstLongValue ?? new List<long>()
            };
            // SpecifyKind only relabels the kind and does not shift the time: 10:00 with
            // unspecified kind stays 10:00, now marked UTC.
            processor.Date = DateTime.SpecifyKind(processor.Date, DateTimeKind.Utc);
            var user = UserProfileFactory.Instance.GetUserProfile(parameters.CurrentUser, true);
            // The processor receives both the raw current user and the loaded profile, plus the
            // request's ObjectId, which is separate from the BaseObjectId read from the fields.
            Notifications.Processor.SetNotification.Execute(parameters.CurrentUser, user, parameters.ObjectId, processor);
            return new VoidRequestParams();

        }

        public ValidationSummary Validate(ValidateObjectInputParams parameters)
        {
            if (parameters.CurrentUser == null)
                throw new UnauthorizedAccessException("пользователь не авторизован");
            if (parameters.Vals == null)
                throw new ArgumentNullException("Vals", "Входные значения полей не заданы");
            // Dispatch is by exact operation code string. Any code other than the single case
            // throws NotImplementedException, including every name returned by
            // GetVoidValidationProcessors.
            switch (parameters.OperationCode)
            {
                case "Notifications.SetNotification":
                    // A new validator instance is created for each call.
                    return new SetNotification().Validate(parameters.OperationCode, parameters.Vals);

                default:
                    throw new NotImplementedException("Не найдена реализация для проверки: " + parameters.OperationCode);
            }
        }

        /// <summary>
        /// Each tuple gives the operation code twice, followed by the validator type. The code must
        /// equal the case string in Validate for Validate to accept it.
        /// </summary>
        public static List<Tuple<string, string, Type>> GetValidationProcessors()
        {
            return new List<Tuple<string, string, Type>>
            {
                Tuple.Create<string, string, Type>("Notifications.SetNotification", "Notifications.SetNotification", typeof(SetNotification)),
            };

        }

        /// <summary>
        /// Lists the other public operations of this class in the same operation-code form. None of
        /// them has a case in Validate.
        /// </summary>
        public static List<string> GetVoidValidationProcessors()
        {
            return new List<string>
            {
                "Notifications.GetNotificationsCount",
                "Notifications.GetNotificationsObjects",
                "Notifications.GetNotificationsRows",
                "Notifications.RemoveNotificationsFromNewCount",
                "Notifications.FinishNotifications",
                "Notifications.GetNotificationsForObject"
            };

        }
    }
}
