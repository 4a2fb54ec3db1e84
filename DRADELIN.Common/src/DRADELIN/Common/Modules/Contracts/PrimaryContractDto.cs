/*
 * Primary-view contract DTO: the item constructor passes DogovorInfo and profile to
 * BaseContractDto with DtoObjectViewType.PrimaryView.
 */
using static RennoLio.Dogovor;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Common.Modules.Contracts
{
    public class PrimaryContractDto : BaseContractDto
	{
        /// <summary>
        /// Chains to the base parameterless constructor, so no item or view type is supplied.
        /// </summary>
        public PrimaryContractDto()
        {

        }

        public PrimaryContractDto(DogovorInfo item, UserProfileDto userProfile)
            : base(item, DtoObjectViewType.PrimaryView, userProfile)
        {

        }
    }
}
