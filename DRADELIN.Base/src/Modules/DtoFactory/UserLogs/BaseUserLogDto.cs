/*
 * Common base of the user log view DTOs. After the generic base constructor runs, it sets UserLog
 * to a proxy built from the log's Id, BaseObjectTypes.UserLog and BaseObjectName, so item must not
 * be null.
 */
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.UserLogs;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.UserLogs
{
    public class BaseUserLogDto : BaseObjectViewDto
    {
        public BaseObjectProxy UserLog { get; set; }

        public BaseUserLogDto(UserLog item, DtoObjectViewType viewType, UserProfileDto userProfile)
            : base(item, viewType, userProfile)
        {
            this.UserLog = new BaseObjectProxy(item.Id, BaseObjectTypes.UserLog, item.BaseObjectName);
        }
    }
}
