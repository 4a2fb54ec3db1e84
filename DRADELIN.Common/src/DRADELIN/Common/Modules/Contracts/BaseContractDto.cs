/*
 * Wraps a DogovorInfo record as a view DTO: the base class fills the shared view data, and
 * Contract carries a module DTO converted from the same item.
 */
using static RennoLio.Dogovor;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Common.IntegrationApi.V100.Dto;
using DRADELIN.Common.IntegrationApi.V100.Dto.Helpers;

namespace DRADELIN.Common.Modules.Contracts
{
    public class BaseContractDto : BaseObjectViewDto
    {
        /// <summary>
        /// Leaves Contract null until it is set through the property.
        /// </summary>
        public BaseContractDto()
        {
        }

        public BaseContractDto(DogovorInfo item, DtoObjectViewType viewType, UserProfileDto userProfile) : base(item, viewType, userProfile)
        {
            Contract = XLContractModuleHelper.ToModuleDto(item);
        }

        public XLContractModuleDto Contract { get; set; }
    }
}
