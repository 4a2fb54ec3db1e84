/*
 * Primary-view DTO for an operations exchange item; it adds nothing beyond passing PrimaryView as
 * the view type to the base DTO.
 */
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.OperationsExchange;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.OperationsExchanges
{
    class PrimaryOperationsExchangeDto : BaseOperationsExchangeDto
    {
        public PrimaryOperationsExchangeDto(OperationsExchangeItem item, UserProfileDto userProfile) : base(item, DtoObjectViewType.PrimaryView, userProfile)
        {
        }
    }
}
