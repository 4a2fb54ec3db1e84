/*
 * Base DTO for calculation views. The constructor passes the CalculationInfo, view type and
 * profile to BaseObjectViewDto, then exposes the calculation as a BaseObjectProxy.
 */
using DRADELIN.Base.Calculations;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Common.BaseObjects.Contracts;
using DRADELIN.Base.Modules.DtoFactory.Classes;
using DRADELIN.Base.Modules.DtoFactory.Classes.Filters;
using DRADELIN.Base.Users.Dto;
using DRADELIN.Base.Utils;

namespace DRADELIN.Base.Modules.DtoFactory.Calculations
{
    public class BaseCalculationDto : BaseObjectViewDto
    {
        public BaseObjectProxy Calculation { get; set; }

        public BaseCalculationDto(CalculationInfo item, DtoObjectViewType viewType, UserProfileDto userProfile) : base(item, viewType, userProfile)
        {
            // The proxy is built from the item's Id and BaseObjectName, so item must be non-null.
            Calculation = new BaseObjectProxy(item.Id, BaseObjectTypes.Calculation, item.BaseObjectName);
        }
    }
}
