/*
 * Primary-view user log DTO. It adds no members and only fixes DtoObjectViewType.PrimaryView when
 * passing the log and profile to BaseUserLogDto.
 */
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.UserLogs
{
    public class PrimaryUserLogDto : BaseUserLogDto
    {
        public PrimaryUserLogDto(UserLog item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.PrimaryView, userProfile)
        { }
    }
}
