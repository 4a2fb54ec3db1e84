/*
 * Builds the context-view contract history DTO by fixing the view type to
 * DtoObjectViewType.ContexView. Everything else comes from BaseContractHistoryDto.
 */
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Common.Contracts.ContractsHistory;

namespace DRADELIN.Common.Modules.ContractHistory
{
    public class ContextViewContractHistoryDto : BaseContractHistoryDto
    {
        public ContextViewContractHistoryDto(HistoryItem item, UserProfileDto userProfile)
         : base(item, DtoObjectViewType.ContexView, userProfile)
        {
        }
    }
}
