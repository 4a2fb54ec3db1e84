/*
 * Context-view TPS event DTO. It adds no members and only fixes DtoObjectViewType.ContexView when
 * passing the event and profile to BaseTpsEventDto.
 */
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.TpsEvents;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.TpsEvents
{
    public class ContextViewTpsEventDto : BaseTpsEventDto
    {
        public ContextViewTpsEventDto(TpsEvent item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.ContexView, userProfile)
        { }
    }
}
