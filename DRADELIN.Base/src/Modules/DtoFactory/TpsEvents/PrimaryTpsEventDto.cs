/*
 * Primary-view TPS event DTO. It adds no members and only fixes DtoObjectViewType.PrimaryView when
 * passing the event and profile to BaseTpsEventDto.
 */
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.TpsEvents;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.TpsEvents
{
    public class PrimaryTpsEventDto : BaseTpsEventDto
    {
        public PrimaryTpsEventDto(TpsEvent item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.PrimaryView, userProfile)
        { }
    }
}
