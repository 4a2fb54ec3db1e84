/*
 * Lite-view SMS DTO that only fixes the view type to LiteView when building BaseSmsDto.
 */
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Smses;

namespace DRADELIN.Base.Modules.DtoFactory.Smses
{
    public class LiteViewSmsDto : BaseSmsDto
    {
        public LiteViewSmsDto(SmsTask item, UserProfileDto userProfile) : base(item, DtoObjectViewType.LiteView, userProfile)
        {}
    }
}
