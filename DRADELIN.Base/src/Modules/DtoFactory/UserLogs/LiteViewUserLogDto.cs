/*
 * Lite-view user log DTO. It adds no members and only fixes DtoObjectViewType.LiteView when
 * passing the log and profile to BaseUserLogDto.
 */
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.UserLogs
{
    public class LiteViewUserLogDto : BaseUserLogDto
    {
        public LiteViewUserLogDto(UserLog item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.LiteView, userProfile)
        { }
    }
}
