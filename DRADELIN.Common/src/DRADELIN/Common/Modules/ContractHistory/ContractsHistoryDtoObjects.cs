using DRADELIN.Base.Modules.DtoFactory;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Common.Contracts.ContractsHistory;

namespace DRADELIN.Common.Modules.ContractHistory
{
    /// <summary>
    /// Lite view of a history entry; the only difference from PrimaryContractHistoryDto is the view
    /// type handed to the base, so both carry the same item and user profile.
    /// </summary>
    public class LiteViewContractHistoryDto : BaseContractHistoryDto
    {
        /// <summary>
        ///     Создает DTO маленькой записи в составе истории. 
        /// </summary>
        /// <param name="item">Запись.</param>
        /// <param name="userProfile"></param>
        public LiteViewContractHistoryDto(HistoryItem item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.LiteView, userProfile)
        {
        }

    }

    /// <summary>
    /// Представляет DTO для своего подспискового объекта.
    /// </summary>
    public class PrimaryContractHistoryDto : BaseContractHistoryDto
    {
        /// <summary>
        ///     Создает DTO маленькой записи в составе истории. 
        /// </summary>
        /// <param name="item">Запись.</param>
        /// <param name="userProfile"></param>
        public PrimaryContractHistoryDto(HistoryItem item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.PrimaryView, userProfile)
        {
        }
    }
}
