/*
 * Builds the kanban card view of a business task from a BusinessTask and the user's profile. The
 * constructor fills KanbanHeader, a KanbanFields group and StatusField, and tags each with a
 * DataValueTypes color that the view uses for highlighting. Fields go into the group in a fixed
 * order: the primary object (only when linked), the author, the deadline, the overdue text, the
 * availability, start, expected completion and finish dates, and the description. Each date is
 * shown in local time using Config.DefaultTimeMediumFormat, and a date that is null drops its
 * field. The constructor never sets the two command properties, so they stay null unless other
 * code assigns them.
 */
using System;
using DRADELIN.Base.BusinessTasks;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Controls;
using DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView;
using DRADELIN.Base.BusinessTasks.View;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Security;
using DRADELIN.Validator;

namespace DRADELIN.Base.Modules.DtoFactory.BusinessTasks
{
    public class KanbanBusinessTaskDto : BaseBusinessTaskDto, DRADELIN.Base.Modules.DtoFactory.Classes.Kanban.IKanbanDto
    {
        public KanbanBusinessTaskDto(BusinessTask item, UserProfileDto userProfile) : base(item, DtoObjectViewType.KanbanCard, userProfile)
        {
            
            // The header color begins as NoData. Only Accured (which gives OnHold) and Overdued
            // (which gives Error) change it, so NotAccured and any other value keep NoData.
            var headerStatus = DataValueTypes.NoData;

            switch (item.ExpirationStatus)
            {
                case DRADELIN.Base.Contacts.ExpirationStatus.Accured:
                    headerStatus = DataValueTypes.OnHold;
                    break;
                case DRADELIN.Base.Contacts.ExpirationStatus.Overdued:
                    headerStatus = DataValueTypes.Error;
                    break;
                case DRADELIN.Base.Contacts.ExpirationStatus.NotAccured:
                    break;
            }

            // A null or empty task name falls back to a title built from the Id, so Id 42 gives
            // "Задача #42".
            var headerTitle = item.TaskName;
            if (string.IsNullOrEmpty(headerTitle))
                headerTitle = $"Задача #{item.Id}";
            KanbanHeader = new FieldViewDto()
            {
                Code = "KanbanHeader",
                Value = headerTitle,
                SystemColor = headerStatus
            };

            // This one variable is reused for every field, but each Add receives a newly
            // constructed FieldViewDto, so the entries in the group never share an instance.
            FieldViewDto field = null;

            KanbanFields = new GroupViewDto();

            // A code of 0 or less counts as no linked object, and the field is skipped. The
            // field's title comes from the object type's view representation.
            if (item.PrimaryObjectCode > 0)
            {
                var objectProxy = new BaseObjectProxy();
                objectProxy.BaseObjectName = item.PrimaryObjectName;
                objectProxy.BaseObjectId = item.PrimaryObjectCode;
                objectProxy.BaseObjectType = item.PrimaryObjectType;
                field = new FieldViewDto()
                {
                    Title = item.PrimaryObjectType.ToBaseViewRepresentation(),
                    Code = "PrimaryObject",
                    Value = objectProxy,
                    FieldType = ViewFieldTypes.BaseObjectView
                };
                KanbanFields.Fields.Add(field);
            }

            // The author field is always added, even when AuthorName is empty.
            field = new FieldViewDto() { Title = "Автор", Code = "AuthorName", Value = item.AuthorName, FieldType = ViewFieldTypes.SimpleView };
            KanbanFields.Fields.Add(field);

            var s = "";

            // A null deadline yields "", which skips the field. The string is the localized form
            // of the stored value.
            s = item.DeadlineDateTime?.ToLocalTime().ToString(Config.DefaultTimeMediumFormat) ?? "";
            if (!string.IsNullOrEmpty(s))
            {
                field = new FieldViewDto() { Title = "Крайний срок", Code = "DeadlineDateTime", Value = s, FieldType = ViewFieldTypes.SimpleView };
                // The color comes from comparing the raw stored deadline with DateTime.UtcNow, not
                // from the localized text. For example, a deadline one hour before now is shown as
                // Error.
                field.SystemColor = item.DeadlineDateTime != null && item.DeadlineDateTime < DateTime.UtcNow ? DataValueTypes.Error : DataValueTypes.NoStatus;
                KanbanFields.Fields.Add(field);
            }
            
            // With no DeadlineStatusString, tasks that are InProgress, Paused or Finished show
            // "нет". Other statuses show the string itself, and if it is empty the field is
            // skipped.
            s = string.IsNullOrEmpty(item.DeadlineStatusString) && (item.Status == BusinessTaskStatuses.InProgress || item.Status == BusinessTaskStatuses.Paused || item.Status == BusinessTaskStatuses.Finished) ? "нет" : item.DeadlineStatusString;
            if (!string.IsNullOrEmpty(s))
            {
                // For the color, a non-empty status string means Error. Otherwise the three
                // statuses named above get Completed. For example, a Paused task with an empty
                // string shows "нет" in Completed color.
                field = new FieldViewDto()
                {
                    Title = "Просрочено",
                    Code = "DeadlineStatusString",
                    Value = s,
                    FieldType = ViewFieldTypes.SimpleView,
                    SystemColor = !string.IsNullOrEmpty(item.DeadlineStatusString)
                    ? DataValueTypes.Error
                    : (
                    item.Status == BusinessTaskStatuses.InProgress || item.Status == BusinessTaskStatuses.Paused || item.Status == BusinessTaskStatuses.Finished
                    ? DataValueTypes.Completed
                    : DataValueTypes.NoStatus
                    )
                };
                KanbanFields.Fields.Add(field);
            }

            // The red highlight comes from the task's own IsOverdueStart flag and is not computed
            // from the date here.
            s = item.AvaliabilityDateTime?.ToLocalTime().ToString(Config.DefaultTimeMediumFormat) ?? "";
            if (!string.IsNullOrEmpty(s))
            {
                field = new FieldViewDto()
                {
                    Title = "Начать",
                    Code = "AvaliabilityDateTime",
                    Value = s,
                    FieldType = ViewFieldTypes.SimpleView,
                    SystemColor = item.IsOverdueStart ? DataValueTypes.Error : DataValueTypes.NoStatus
                };
                KanbanFields.Fields.Add(field);
            }

            // The actual start and finish dates are informational only and get no status color.
            s = item.StartDateTime?.ToLocalTime().ToString(Config.DefaultTimeMediumFormat) ?? "";
            if (!string.IsNullOrEmpty(s))
            {
                field = new FieldViewDto()
                {
                    Title = "Начата",
                    Code = "StartDateTime",
                    Value = s,
                    FieldType = ViewFieldTypes.SimpleView
                };
                KanbanFields.Fields.Add(field);
            }

            s = item.ExpectedСompletionDateTime?.ToLocalTime().ToString(Config.DefaultTimeMediumFormat) ?? "";
            if (!string.IsNullOrEmpty(s))
            {
                field = new FieldViewDto()
                {
                    Title = "Завершить",
                    Code = "ExpectedСompletionDateTime",
                    Value = s,
                    FieldType = ViewFieldTypes.SimpleView,
                    SystemColor = item.IsOverdueFinish ? DataValueTypes.Error : DataValueTypes.NoStatus
                };
                KanbanFields.Fields.Add(field);
            }

            s = item.FinishDateTime?.ToLocalTime().ToString(Config.DefaultTimeMediumFormat) ?? "";
            if (!string.IsNullOrEmpty(s))
            {
                field = new FieldViewDto()
                {
                    Title = "Завершена",
                    Code = "FinishDateTime",
                    Value = s,
                    FieldType = ViewFieldTypes.SimpleView
                };
                KanbanFields.Fields.Add(field);
            }

            // The description is a Comment-type field with no title, added only when it is
            // non-empty.
            if (!string.IsNullOrEmpty(item.CommonDescription))
            {
                field = new FieldViewDto()
                {
                    Code = "CommonDescription",
                    Value = item.CommonDescription,
                    FieldType = ViewFieldTypes.Comment
                };
                KanbanFields.Fields.Add(field);
            }

            // Build and New map to Planned, InProgress to Completed and Paused to OnHold. Any
            // other status, including Finished, maps to NoStatus, so the NoData start value is
            // always overwritten.
            var dvt = DataValueTypes.NoData;
            switch (item.Status)
            {
                case BusinessTaskStatuses.Build:
                case BusinessTaskStatuses.New:
                    dvt = DataValueTypes.Planned;
                    break;
                case BusinessTaskStatuses.InProgress:
                    dvt = DataValueTypes.Completed;
                    break;
                case BusinessTaskStatuses.Paused:
                    dvt = DataValueTypes.OnHold;
                    break;
                default:
                    dvt = DataValueTypes.NoStatus;
                    break;
            }

            // A null status view string becomes "" so that Value is never null.
            StatusField = new FieldViewDto()
            {
                Code = "Status",
                Value = item.GetStatusViewString() ?? "",
                SystemColor = dvt
            };
            // The raw enum is kept next to its display field, so code that reads the card can
            // compare statuses without parsing text.
            Status = item.Status;
        }

        public BusinessTaskStatuses Status { get; set; }
        public FieldViewDto StatusField { get; set; }
        public GroupViewDto KanbanFields { get; set; }
        public FieldViewDto KanbanHeader { get; set; }
        public CommandDto KanbanPrimaryCommand { get; set; }
        public CommandDto KanbanSecondaryCommand { get; set; }

        /// <summary>
        /// The column code defaults to an empty string. The constructor does not assign it.
        /// </summary>
        public string KanbanColumnCode { get; set; } = "";
    }
}
