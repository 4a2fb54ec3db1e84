/*
 * Defines view DTOs for a CommonCheck. A base class stores, beyond what BaseObjectViewDto records,
 * a proxy carrying the check's id, the CommonCheck object type and its name. Three subclasses each
 * only fix the view type (context, lite or primary) passed to the base constructor.
 */
using DRADELIN.Base.CommonChecks;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Users.Dto;

namespace DRADELIN.Base.Modules.DtoFactory.CommonChecks
{
    class BaseCommonCheckDto : BaseObjectViewDto
    {
        public BaseObjectProxy CommonCheck { get; set; }

        public BaseCommonCheckDto(CommonCheck item, DtoObjectViewType viewType, UserProfileDto userProfile) :
            base(item, viewType, userProfile)
        {
            // The proxy is built after the base constructor has run and reads item.Id and
            // BaseObjectName, so item must not be null.
            CommonCheck = new BaseObjectProxy(item.Id, BaseObjectTypes.CommonCheck, item.BaseObjectName);
        }
    }

    class ContextViewCommonCheckDto : BaseCommonCheckDto
    {
        public ContextViewCommonCheckDto(CommonCheck item, UserProfileDto userProfile) :
            base(item, DtoObjectViewType.ContexView, userProfile)
        {
        }
    }

    class LiteViewCommonCheckDto : BaseCommonCheckDto
    {
        public LiteViewCommonCheckDto(CommonCheck item, UserProfileDto userProfile) :
            base(item, DtoObjectViewType.LiteView, userProfile)
        {
        }
    }

    class PrimaryCommonCheckDto : BaseCommonCheckDto
    {
        public PrimaryCommonCheckDto(CommonCheck item, UserProfileDto userProfile) :
            base(item, DtoObjectViewType.PrimaryView, userProfile)
        {
        }
    }

}
