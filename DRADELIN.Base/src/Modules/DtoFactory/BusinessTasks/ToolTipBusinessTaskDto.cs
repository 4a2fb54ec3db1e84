/*
 * Builds the tooltip view of a business task by copying its name, author, description, expiration
 * status, optional primary object and two planned dates into flat properties. A single header
 * string "name: start - finish" is composed from the same data. The header is colored by
 * expiration status with the same mapping the kanban card uses. A missing date is stored in the
 * properties as DateTime2.MinSystemDate, but it appears in the header as "_".
 */
using System;
using DRADELIN.Base.BusinessTasks;
using DRADELIN.Base.Contacts;
using DRADELIN.Controls;
using DRADELIN.Base.Utils;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.BusinessTasks.View;

namespace DRADELIN.Base.Modules.DtoFactory.BusinessTasks
{
    public class ToolTipBusinessTaskDto : BaseBusinessTaskDto
    {
        public FieldViewDto ToolTipHeader { get; set; }
        public string AuthorName { get; set; } = "";
        /// <summary>
        /// The default of -1 is replaced by the constructor with the task's author code.
        /// </summary>
        public long AutorCode { get; set; } = -1;
        public string CommonDescription { get; set; } = "";
        /// <summary>
        /// MinSystemDate means "no date". The constructor keeps it when the task's value is null.
        /// </summary>
        public DateTime AvaliabilityDateTime { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
        public DateTime ExpectedСompletionDateTime { get; set; } = OBBELOR.Libs.DateTime2.MinSystemDate;
        public string TaskName { get; set; } = "";
        public BaseObjectProxy PrimaryObject { get; set; }
        public ExpirationStatus ExpirationStatus { get; set; }
        public ToolTipBusinessTaskDto(BusinessTask item, UserProfileDto userProfile) : base(item, DtoObjectViewType.ToolTip, userProfile)
        {
            TaskName = item.TaskName;
            ExpirationStatus = item.ExpirationStatus;
            AutorCode = item.AuthorCode;
            AuthorName = item.AuthorName;
            CommonDescription = item.CommonDescription;
            // PrimaryObject stays null when the code is 0 or less, so readers must handle null.
            if (item.PrimaryObjectCode > 0)
            {
                PrimaryObject = new BaseObjectProxy();
                PrimaryObject.BaseObjectName = item.PrimaryObjectName;
                PrimaryObject.BaseObjectId = item.PrimaryObjectCode;
                PrimaryObject.BaseObjectType = item.PrimaryObjectType;
            }
            // The dates are stored as they come from the task, without local-time conversion,
            // unlike the header text below.
            AvaliabilityDateTime = item.AvaliabilityDateTime.HasValue ? item.AvaliabilityDateTime.Value : OBBELOR.Libs.DateTime2.MinSystemDate;
            ExpectedСompletionDateTime = item.ExpectedСompletionDateTime.HasValue ? item.ExpectedСompletionDateTime.Value : OBBELOR.Libs.DateTime2.MinSystemDate;

            var taskName = TaskName;
            var taskTime = "";
            // If only one date exists, the missing side prints "_". For example, a start date with
            // no completion gives "<start> - _". When both are null, the text "без срока
            // исполнения" is used instead.
            if (item.AvaliabilityDateTime != null || item.ExpectedСompletionDateTime != null)
            {
                var startText = item.AvaliabilityDateTime == null ? "_" : CommonTools.GetSmartTimeString(item.AvaliabilityDateTime.Value.ToLocalTime());
                var finishText = item.ExpectedСompletionDateTime == null ? "_" : CommonTools.GetSmartTimeString(item.ExpectedСompletionDateTime.Value.ToLocalTime());
                taskTime = startText + " - " + finishText;
            }
            else
            {
                taskTime = $"без срока исполнения";
            }
            // NotAccured and unlisted values keep NoData, Accured gives OnHold and Overdued gives
            // Error.
            var headerStatus = DataValueTypes.NoData;
            switch (item.ExpirationStatus)
            {
                case ExpirationStatus.Accured:
                    headerStatus = DataValueTypes.OnHold;
                    break;
                case ExpirationStatus.Overdued:
                    headerStatus = DataValueTypes.Error;
                    break;
                case ExpirationStatus.NotAccured:
                    break;
            }
            // String concatenation treats a null task name as empty, so the header still reads ":
            // <time text>" in that case.
            ToolTipHeader = new FieldViewDto()
            {
                Code = "ToolTipHeader",
                Value = taskName + ": " + taskTime,
                SystemColor = headerStatus
            };

        }


    }
}
