/*
 * Common base of the TPS event view DTOs. After the generic base constructor runs, it sets Call to
 * a proxy built from the event's Id, BaseObjectTypes.TpsEvent and BaseObjectName, so item must not
 * be null.
 */
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.TpsEvents;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.TpsEvents
{
    public class BaseTpsEventDto : BaseObjectViewDto
    {
        public BaseObjectProxy Call { get; set; }

        public BaseTpsEventDto(TpsEvent item, DtoObjectViewType viewType, UserProfileDto userProfile)
            : base(item, viewType, userProfile)
        {
            this.Call = new BaseObjectProxy(item.Id, BaseObjectTypes.TpsEvent, item.BaseObjectName);
        }
    }
}
