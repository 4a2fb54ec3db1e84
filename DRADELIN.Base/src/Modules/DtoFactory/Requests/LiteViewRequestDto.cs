/*
 * Creates the lite view of a request by passing the request and user profile to the base
 * constructor with LiteView and adding nothing more here.
 */
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Requests;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.Requests
{
    public class LiteViewRequestDto : BaseRequestDto
    {
        public LiteViewRequestDto()
        {
            
        }

        public LiteViewRequestDto(Request item, UserProfileDto userProfile) : base(item, DtoObjectViewType.LiteView, userProfile)
        {
        }
    }
}
