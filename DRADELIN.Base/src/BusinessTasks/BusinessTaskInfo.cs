/*
 * Flattens a business task into a snapshot seen from one side, primary or secondary. The full
 * constructor copies the task's id, name, status and dates, takes the color and code from that
 * side's dictionary value, and reads ids from the related objects. The parameterless constructor
 * leaves text fields empty and ids at 0.
 */
using System;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Strategy;

namespace DRADELIN.Base.BusinessTasks
{
    public class BusinessTaskInfo
    {
        public string ColorCode { get; set; } = "";

        public string Title { get; set; } = "";
        public string TaskItemCode { get; set; } = "";

        public BusinessTaskInfo()
        {

        }

        public long BusinessTaskId { get; set; }

        public BusinessTaskStatuses Status { get; set; }

        public DateTime? AvaliabilityDateTime { get; set; }

        public DateTime? ExpectedСompletionDateTime { get; set; }

        public DateTime? StartDateTime { get; set; }

        public DateTime? FinishDateTime { get; set; }

        public DateTime? MinDeadline { get; set; }

        public string CustomString { get; set; }

        public long PrimaryId { get; set; }

        public long SecondaryId { get; set; }

        public BusinessTaskInfo(BusinessTask task, bool isPrimary, IBusinessTask primaryObject, IBusinessTask secondaryObject)
        {
            BusinessTaskId = task.Id;

            Title = task.TaskName;

            // isPrimary picks which dictionary value supplies both color and code; a missing value
            // yields "" rather than null.
            ColorCode = isPrimary
                ? task.PrimaryDictValue?.ColorCode ?? ""
                : task.SecondaryDictValue?.ColorCode ?? "";

            TaskItemCode = isPrimary
                ? task.PrimaryDictValue?.Code ?? ""
                : task.SecondaryDictValue?.Code ?? "";

            Status = task.Status;

            // The availability time is kept only when the task has a start deadline, otherwise it
            // is null.
            AvaliabilityDateTime = task.ExistStartDeadline ? task.AvaliabilityDateTime : (DateTime?)null;

            ExpectedСompletionDateTime = task.ExpectedСompletionDateTime;

            StartDateTime = task.StartDateTime;

            FinishDateTime = task.FinishDateTime;

            MinDeadline = task.DeadlineDateTime;

            // Built from the task plus both related objects through the shared StrategyHelper
            // instance.
            CustomString = StrategyHelper.Instance.InitCustomStringFromTask(task, primaryObject, secondaryObject);

            // Each id stays 0 when its object is null or is not an IBaseObject.
            if (primaryObject != null && primaryObject is IBaseObject primaryBaseObject) PrimaryId = primaryBaseObject.BaseObjectId;

            if (secondaryObject != null && secondaryObject is IBaseObject secondaryBaseObject) SecondaryId = secondaryBaseObject.BaseObjectId;
        }
    }        
}
