/*
 * Context-view phone call DTO that adds no fields and only passes ContexView as the view type to
 * BaseTelephonyDto.
 */
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Telephony;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Modules.DtoFactory.Telephony
{
    public class ContextViewTelephonyDto : BaseTelephonyDto
    {
        public ContextViewTelephonyDto(PhoneCall item, UserProfileDto userProfile) : base(item, DtoObjectViewType.ContexView, userProfile)
        {}
    }
}
