/*
 * Builds a contract DTO whose view type is always DtoObjectViewType.ContexView, so callers pass
 * only the item and the user profile.
 */
using static RennoLio.Dogovor;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Common.Modules.Contracts
{
    public class ContextViewContractDto : BaseContractDto
    {
        public ContextViewContractDto() { }

        public ContextViewContractDto(DogovorInfo item, UserProfileDto userProfile) : base(item, DtoObjectViewType.ContexView, userProfile)
        {
        }
    }
}
