/*
 * Context-view DTO for an operations exchange item; it passes the item and user profile to the
 * base DTO and fixes the view type to ContexView.
 */
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.OperationsExchanges
{
    class ContextViewOperationsExchangeDto : BaseOperationsExchangeDto
    {
        public ContextViewOperationsExchangeDto(OperationsExchangeItem item, UserProfileDto userProfile) : base(item, DtoObjectViewType.ContexView, userProfile)
        {
        }
    }
}
