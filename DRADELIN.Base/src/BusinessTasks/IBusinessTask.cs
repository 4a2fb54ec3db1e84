/*
 * Contract for objects that expose a settable business-task info collection.
 */
using System.Collections.Generic;

namespace DRADELIN.Base.BusinessTasks
{
    public interface IBusinessTask
    {
        IEnumerable<BusinessTaskInfo> TasksInfo { get; set; }
    }
}
