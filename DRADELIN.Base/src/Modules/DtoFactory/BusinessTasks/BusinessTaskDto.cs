/*
 * Three DTO variants of a business task that differ only in the DtoObjectViewType they pass,
 * together with the task and user profile, to the BaseBusinessTaskDto constructor, so choosing a
 * class chooses the view.
 */
using DRADELIN.Base.BusinessTasks;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.BusinessTasks
{
	public class ContextViewBusinessTaskDto : BaseBusinessTaskDto
	{
		public ContextViewBusinessTaskDto(BusinessTask item, UserProfileDto userProfile)
			: base(item, DtoObjectViewType.ContexView, userProfile)
		{ }
	}

	public class LiteViewBusinessTaskDto : BaseBusinessTaskDto
	{
		public LiteViewBusinessTaskDto(BusinessTask item, UserProfileDto userProfile)
			: base(item, DtoObjectViewType.LiteView, userProfile)
		{ }
	}

	public class PrimaryBusinessTaskDto : BaseBusinessTaskDto
	{
		public PrimaryBusinessTaskDto(BusinessTask item, UserProfileDto userProfile)
			: base(item, DtoObjectViewType.PrimaryView, userProfile)
		{ }
	}
}
