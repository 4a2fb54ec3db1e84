/*
 * Builds the context view of a request as four groups of display fields, appended to
 * ContextBlockGroups in order. Each group is created, added to the list and then filled through
 * the shared group variable, so new fields land in whichever group was added last. The first group
 * holds the service, the processing result with a color chosen from the working state, the result
 * detail and the current step. The second holds timing, approval status and the manager comment,
 * the third holds client, phones and a notification slot, and the fourth copies the request's
 * summary fields.
 */
using System.Collections.Generic;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.FieldsView;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Requests.View;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;
using DRADELIN.Controls;

namespace DRADELIN.Base.Modules.DtoFactory.Requests
{
    public class ContextViewRequestDto : BaseRequestDto
    {
        /// <summary>
        /// Groups appear here in the order the constructor adds them.
        /// </summary>
        public List<GroupViewDto> ContextBlockGroups { get; set; } = new List<GroupViewDto>();

        /// <summary>
        /// Leaves ContextBlockGroups as the empty list from its initializer.
        /// </summary>
        public ContextViewRequestDto()
        {
        }

        public ContextViewRequestDto(Request item, UserProfileDto userProfile) : base(item, DtoObjectViewType.ContexView, userProfile)
        {
            ContextBlockGroups = new List<GroupViewDto>();
            GroupViewDto group = null;
            FieldViewDto field = null;

            group = new GroupViewDto();
            ContextBlockGroups.Add(group);
            field = new FieldViewDto
            {
                Code = "RequestTypeTitle",
                Title = "Услуга",
                Value = item.DealTypeObject.Title
            };
            group.Fields.Add(field);
            // The cast of -1 marks that no color was chosen; any working state the switch does not
            // list keeps this value.
            DataValueTypes systemColor = (DataValueTypes) (-1);
            switch (item.WorkingState)
            {
                case RequestWorkingState.ClientFailure:
                    systemColor = DataValueTypes.Alarm;
                    break;
                case RequestWorkingState.ClientLoss:
                    systemColor = DataValueTypes.Info;
                    break;
                case RequestWorkingState.CompanyFailure:
                    systemColor = DataValueTypes.Danger;
                    break;
                case RequestWorkingState.New:
                case RequestWorkingState.InProcess:
                    systemColor = DataValueTypes.Working;
                    break;
                case RequestWorkingState.ProcessingCancel:
                case RequestWorkingState.Complete:
                    systemColor = DataValueTypes.Complete;
                    break;
                case RequestWorkingState.Success:
                    systemColor = DataValueTypes.Success;
                    break;
            }
            field = new FieldViewDto
            {
                Code = "WorkingStateTitle",
                Title = "Результат обработки",
                Value = item.WorkingStateTitle,
                SystemColor = systemColor
            };
            group.Fields.Add(field);
            field = new FieldViewDto
            {
                Code = "RefuseState",
                Title = "Детализация результата",
                Value = item.RefuseState
            };
            group.Fields.Add(field);
            field = new FieldViewDto
            {
                Code = "CurrentStepTitle",
                Title = "Текущий этап",
                Value = item.CurrentSalesStep?.Title ?? ""
            };
            group.Fields.Add(field);
            group = new GroupViewDto();
            ContextBlockGroups.Add(group);
            field = new FieldViewDto
            {
                Code = "WorkingTimeString",
                Title = "Время в работе",
                Value = item.WorkingTimeString
            };
            group.Fields.Add(field);
            // This reset stops the working-state color chosen above from carrying over to the
            // reaction-time field.
            systemColor = (DataValueTypes) (-1);
            // Alarm needs a nonzero delay of more than 60 minutes on a request created in hours 9
            // through 19. For example, a request created at 10:30 with a 75-minute delay gets
            // Alarm, while one created at 20:05 with the same delay keeps -1 because hour 20 is
            // not below 20. A delay of exactly 60 minutes is not flagged.
            if ((item.DelayBeforeProcessing != System.TimeSpan.Zero) && (item.DelayBeforeProcessing.TotalMinutes > 60) &&
                (item.CreationDate.Hour > 8) && (item.CreationDate.Hour < 20))
            {
                systemColor = DataValueTypes.Alarm;
            }
            field = new FieldViewDto
            {
                Code = "DelayBeforeProcessingString",
                Title = "Время реакции",
                Value = item.DelayBeforeProcessing != System.TimeSpan.Zero ? item.DelayBeforeProcessingString : "",
                SystemColor = systemColor
            };
            group.Fields.Add(field);
            field = new FieldViewDto
            {
                Code = "AggregatedSecurityStatusString",
                Title = "Статус одобрения",
                Value = item.AggregatedSecurityStatusString,
                CustomColor = ColorUtils.ConvertColorToHex(item.AggregatedSecurityStatusString.ToSBStateColor())
            };
            group.Fields.Add(field);
            field = new FieldViewDto
            {
                Code = "ManagerComment",
                Title = "Комментарий менеджера",
                Value = item.ManagerComment,
                FieldType = ViewFieldTypes.Comment
            };
            group.Fields.Add(field);
            group = new GroupViewDto();
            ContextBlockGroups.Add(group);
            field = new FieldViewDto
            {
                Code = "Client",
                Value = Client,
                FieldType = ViewFieldTypes.ClientView
            };
            group.Fields.Add(field);
            field = new FieldViewDto
            {
                Code = "Phones",
                Value = Phones,
                FieldType = ViewFieldTypes.CallBackBlock
            };
            group.Fields.Add(field);
            field = new FieldViewDto
            {
                Code = "LastNotification",
                Value = null,
                FieldType = ViewFieldTypes.Notification
            };
            group.Fields.Add(field);
            // This group is added before the summary-field check, so it stays in the list, empty,
            // when the request has no summary fields.
            group = new GroupViewDto();
            ContextBlockGroups.Add(group);
            if ((item.SummaryFields != null) && (item.SummaryFields.Count > 0))
            {
                foreach (LANBEREX.Fields.Field curField in item.SummaryFields)
                {
                    field = new FieldViewDto();
                    field.Title = curField.Title;
                    field.Value = curField.Value;
                    field.Code = curField.Code;
                    // A summary field with a null or empty code uses its title as the code; for
                    // example, code "" with title "Total" gives code "Total".
                    if (string.IsNullOrEmpty(field.Code))
                    {
                        field.Code = field.Title;
                    }
                    group.Fields.Add(field);
                }
            }
        }
    }
}
