/*
 * Builds a view DTO for a business task by passing the task, view type and profile unchanged to
 * the shared object-view base.
 */
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.BusinessTasks
{
    public class BaseBusinessTaskDto : BaseObjectViewDto
    {
        /// <summary>
        /// Adds no state of its own; the base constructor does all the work.
        /// </summary>
        public BaseBusinessTaskDto(DRADELIN.Base.BusinessTasks.BusinessTask item, DtoObjectViewType viewType,
            UserProfileDto userProfile) : base(item, viewType, userProfile)
        {
        }
    }
}
