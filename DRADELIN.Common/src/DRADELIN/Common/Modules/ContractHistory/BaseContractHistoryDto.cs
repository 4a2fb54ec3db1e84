/*
 * Wraps a contract history entry as a view DTO. The base receives the entry as IBaseObject, while
 * the typed entry stays reachable through HistoryItem.
 */
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Common.Contracts.ContractsHistory;

namespace DRADELIN.Common.Modules.ContractHistory
{
    public class BaseContractHistoryDto : BaseObjectViewDto
    {
        public BaseContractHistoryDto(HistoryItem item, DtoObjectViewType viewType, UserProfileDto userProfile)
         : base((IBaseObject)item, viewType, userProfile)
        {
            // The base only sees the IBaseObject view, so the typed entry is kept here.
            this.HistoryItem = item;
        }

        public HistoryItem HistoryItem { get; set; }

    }
}
