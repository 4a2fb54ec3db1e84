/*
 * Lite-view contract DTO: the item constructor passes DogovorInfo and profile to BaseContractDto
 * with DtoObjectViewType.LiteView.
 */
using static RennoLio.Dogovor;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Common.Modules.Contracts
{
    public class LiteViewContractDto : BaseContractDto
    {
        /// <summary>
        /// Chains to the base parameterless constructor, so no item or view type is supplied.
        /// </summary>
        public LiteViewContractDto()
        {

        }

        public LiteViewContractDto(DogovorInfo item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.LiteView, userProfile)
        {

        }
    }
}
