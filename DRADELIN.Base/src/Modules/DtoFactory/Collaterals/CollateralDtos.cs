/*
 * Builds the view DTOs of a collateral. BaseCollateralDto passes the item, a view type and the
 * user's profile to BaseObjectViewDto, then adds a proxy reference to the collateral. Each
 * subclass fixes one view type (context, lite or primary), so callers choose the view by the class
 * they construct.
 */
using DRADELIN.Base.Collaterals;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.Collaterals
{
    class BaseCollateralDto : BaseObjectViewDto
    {
        /// <summary>
        /// Set once in the constructor from the item's Id and BaseObjectName, though its setter
        /// stays public.
        /// </summary>
        public BaseObjectProxy Collateral { get; set; }

        public BaseCollateralDto(CollateralBase item, DtoObjectViewType viewType, UserProfileDto userProfile) : base(item, viewType, userProfile)
        {
            // The proxy is typed as Collateral, so whatever opens it will handle it
            // as a collateral.
            Collateral = new BaseObjectProxy(item.Id, BaseObjectTypes.Collateral, item.BaseObjectName);
        }
    }

    class ContextViewCollateralDto : BaseCollateralDto
    {
        public ContextViewCollateralDto(CollateralBase item, UserProfileDto userProfile) : base(item, DtoObjectViewType.ContexView, userProfile)
        {
        }
    }

    class LiteViewCollateralDto : BaseCollateralDto
    {
        public LiteViewCollateralDto(CollateralBase item, UserProfileDto userProfile) : base(item, DtoObjectViewType.LiteView, userProfile)
        {
        }
    }

    class PrimaryCollateralDto : BaseCollateralDto
    {
        public PrimaryCollateralDto(CollateralBase item, UserProfileDto userProfile) : base(item, DtoObjectViewType.PrimaryView, userProfile)
        {
        }
    }
}
