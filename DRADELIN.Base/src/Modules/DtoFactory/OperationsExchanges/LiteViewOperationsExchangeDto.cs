/*
 * Lite-view DTO for an operations exchange item; it only forwards the item and user profile to the
 * base DTO with LiteView as the view type.
 */
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.OperationsExchange;

namespace DRADELIN.Base.Modules.DtoFactory.OperationsExchanges
{
    class LiteViewOperationsExchangeDto : BaseOperationsExchangeDto
    {
        public LiteViewOperationsExchangeDto(OperationsExchangeItem item, UserProfileDto userProfile) : base(item, DtoObjectViewType.LiteView, userProfile)
        {
        }
    }
}
